using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Data.Utilities.CaKeyFileHelper;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad.Helper;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands
{
	class CpxConfigFile
	{
		private List<byte> _terminalData;
		private List<byte> _ridData;
		private List<byte> _aidData;

		#region Parsing RIDs - start with raw data, create Dictionary

		private class RidDataFields
		{
			public byte[] Rid;
			public List<byte> KeyData;
			public List<byte> NonKeyData;
			
		}
		// index into RID data
		private Dictionary<string, RidDataFields> _rids;

		#endregion


		/// <summary>
		/// The file is three blocks (terminal, RID, AID), each preceded by a 2-byte little-endian
		/// length, low byte first. For example, bytes 0x10 0x01 give a length of 0x0110, which is
		/// 272. Returns false only when the input is null or shorter than 6 bytes, the size of
		/// three empty headers. A length running past the end of the array throws.
		/// </summary>
		public bool ParseCurrentFile(byte[] fullFile)
		{
			if (fullFile == null || fullFile.Length < 6)
			{
				// not big enough
				return false;
			}

			int index = 0;

			int terminalSize = ((int)fullFile[index + 1] << 8) + fullFile[index];
			index += 2;
			_terminalData = new List<byte>();
			for (int i = index; i < index + terminalSize; i++)
			{
				_terminalData.Add(fullFile[i]);
			}

			index += terminalSize;
			// The RID length header is read straight after the terminal block, so the blocks must
			// stay in this order.
			int ridSize = ((int)fullFile[index + 1] << 8) + fullFile[index];
			index += 2;
			_ridData = new List<byte>();
			for (int i = index; i < index + ridSize; i++)
			{
				_ridData.Add(fullFile[i]);
			}

			index += ridSize;
			int aidSize = ((int)fullFile[index + 1] << 8) + fullFile[index];
			index += 2;
			_aidData = new List<byte>();
			for (int i = index; i < index + aidSize; i++)
			{
				_aidData.Add(fullFile[i]);
			}

			// parse RID Data
			ParseRids();

			return true;
		}

		/// <summary>
		/// Parses the _ridData block and re-assigns each RID individually
		/// </summary>
		/// <returns>Returns true if successful, false otherwise</returns>
		private bool ParseRids()
		{
			_rids = new Dictionary<string, RidDataFields>();
			int index = 0;
			while (index < _ridData.Count)
			{
				RidDataFields rdf = new RidDataFields();
				
				// Get RID key
				// 5-byte rid value
				rdf.Rid = new byte[5];
				for (int i = 0; i < 5; i++)
				{
					rdf.Rid[i] = _ridData[i + index];
				}

				// The hex text of the RID is the dictionary key, and RebuildRidData and
				// ReplaceKeys look entries up by it.
				string key = StringUtilities.GetHexString(rdf.Rid);
				index += 5;

				// 2 byte lenth of key data
				int keyDataLen = ((int)_ridData[index + 1] << 8) + _ridData[index];
				index += 2;
				rdf.KeyData = new List<byte>();
				for (int i = index; i < index + keyDataLen; i++)
				{
					rdf.KeyData.Add(_ridData[i]);
				}
				
				index += keyDataLen;
				// Everything from here up to the end of the entry is kept unchanged as NonKeyData,
				// so that it can be written back byte for byte.
				int startNonKeyData = index;

				//skip length to next block
				int nextBlockLen = ((int)_ridData[index + 1] << 8) + _ridData[index];
				index += 2 + nextBlockLen;

				//skip length to next block
				int someLen = ((int)_ridData[index + 1] << 8) + _ridData[index];
				index += 2 + someLen;

				// Fixed 7-byte field with no length header.
				index += 7;

				//skip length to next block
				int someLen1 = ((int)_ridData[index + 1] << 8) + _ridData[index];
				index += 2 + someLen1;

				//skip length to next block
				int someLen2 = ((int)_ridData[index + 1] << 8) + _ridData[index];
				index += 2 + someLen2;

				//skip length to next block
				int someLen3 = ((int)_ridData[index + 1] << 8) + _ridData[index];
				index += 2 + someLen3;

				//skip length to next block
				int someLen4 = ((int)_ridData[index + 1] << 8) + _ridData[index];
				index += 2 + someLen4;

				// Fixed 2-byte field with no length header.
				index += 2;

				//skip length to next block
				int maxTargetPerc = ((int)_ridData[index + 1] << 8) + _ridData[index];
				index += 2 + maxTargetPerc;

				int sNonKeyDataLen = index;

				rdf.NonKeyData = new List<byte>();
				for (int i = startNonKeyData; i < sNonKeyDataLen; i++)
				{
					rdf.NonKeyData.Add(_ridData[i]);
				}

				_rids.Add(key, rdf);
			}
			return true;
		}

		/// <summary>
		/// Takes the current _rids dictionary and re-creates the _ridData
		/// </summary>
		/// <returns></returns>
		private bool RebuildRidData()
		{
			if (_rids == null)
			{
				return false;
			}

			_ridData = new List<byte>();
			foreach (var rdf in _rids.Values)
			{
				AddRid(rdf);
			}

			return true;
		}

		/// <summary>
		/// Writes one entry in the same layout ParseRids reads. The key-data length is recomputed,
		/// because ReplaceKeys may have changed the size of the key data.
		/// </summary>
		private bool AddRid(RidDataFields rdf)
		{
			if (rdf == null)
			{
				return false;
			}

			// Add the RID i.e. "A000000003"
			foreach (var value in rdf.Rid)
			{
				_ridData.Add(value);
			}

			// add the size of the keydata to the _ridData
			var len = new byte[2];
			Utility.SetShortLittleEndian((short)rdf.KeyData.Count, len);
			_ridData.Add(len[0]);
			_ridData.Add(len[1]);

			// add the keydata
			foreach (var value in rdf.KeyData)
			{
				_ridData.Add(value);
			}

			// add the nonkeydata
			foreach (var value in rdf.NonKeyData)
			{
				_ridData.Add(value);
			}

			return true;
		}

		/// <summary>
		/// creates the new keys dictionary
		/// </summary>
		/// <param name="newKeys"></param>
		/// <returns></returns>
		public bool ReplaceKeys(Dictionary<string, Dictionary<string, CaKeyFile.CaKey>> newKeys)
		{
			try
			{
				foreach (var key in _rids.Keys)
				{
					if (newKeys.ContainsKey(key))
					{
						_rids[key].KeyData = GetKeyDataAsBytes(newKeys[key]);
						if (_rids[key].KeyData == null)
						{
							return false;
						}
					}
				}

				return RebuildRidData();
			}
			catch (Exception ex)
			{
				Utility.Log.LogException(ex, true);
				return false;
			}
		}

		/// <summary>
		/// Builds one record per key index: the index byte, two constant 1 bytes, the modulus
		/// length, and the modulus zero-padded to 248 bytes. Then come the exponent length and the
		/// exponent, plus two zero bytes when the exponent starts with 0x03, and finally the hash.
		/// Returns null when an index yields no bytes. Only the first byte of each index is used.
		/// </summary>
		private static List<byte> GetKeyDataAsBytes(Dictionary<string, CaKeyFile.CaKey> dictionary)
		{
			List<byte> key = new List<byte>();
			foreach (var index in dictionary.Keys)
			{
				// 1 byte
				var indexBytes = StringUtilities.GetBytesFromHexString(index);
				if (indexBytes == null || indexBytes.Length == 0)
				{
					return null;
				}
				key.Add(indexBytes[0]);

				// 1 byte, constant
				key.Add((byte)1);
				// 1 byte, constant
				key.Add((byte)1);

				// 1 byte, length of modulus
				var modBytes = StringUtilities.GetBytesFromHexString(dictionary[index].Modulus);
				// The length is cast to a byte, so a modulus longer than 255 bytes would wrap
				// around.
				key.Add((byte)modBytes.Length);

				// the modulus
				key.AddRange(modBytes);

				// Pad if needed
				for (int i = modBytes.Length; i < 248; i++)
				{
					key.Add(0x00);
				}
				// 1 byte, length of exponent
				var expBytes = StringUtilities.GetBytesFromHexString(dictionary[index].Exponent);
				key.Add((byte)expBytes.Length);
				// the exponent
				key.AddRange(expBytes);

				if (expBytes[0] == 0x03)
				{
					key.Add(0x00);
					key.Add(0x00);
				}

				// key checksum - hash value
				var hash = StringUtilities.GetBytesFromHexString(dictionary[index].Hash);
				key.AddRange(hash);
			}

			return key;
		}

		/// <summary>
		/// Saves this config file to the specified file
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public bool SaveUpdatedFile(string fileName)
		{
			using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
			{
				// Set Terminal File Size
				var terminalSize = new byte[2];
				Utility.SetShortLittleEndian((short)_terminalData.Count, terminalSize);
				stream.Write(terminalSize, 0, 2);
				foreach (byte value in _terminalData)
				{
					stream.WriteByte(value);
				}

				// Set RID File Size
				var ridFileLen = new byte[2];
				Utility.SetShortLittleEndian((short)_ridData.Count, ridFileLen);
				stream.Write(ridFileLen, 0, 2);
				foreach (byte value in _ridData)
				{
					stream.WriteByte(value);
				}

				// Set APP File Size
				var appFileLen = new byte[2];
				Utility.SetShortLittleEndian((short)_aidData.Count, appFileLen);
				stream.Write(appFileLen, 0, 2);
				foreach (byte value in _aidData)
				{
					stream.WriteByte(value);
				}
			}

			return true;
		}

	}
}
