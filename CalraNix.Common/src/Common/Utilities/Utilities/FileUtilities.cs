/*
 * Overwrites a file's contents before deleting it, and reads a file's version string with a fixed
 * fallback text.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Common.Utilities.Utilities
{
	public class FileUtilities
	{
		public bool DeleteFile(string inFile)
		{
			var oldBytes = File.ReadAllBytes(inFile);
			var newBytes = new byte[oldBytes.Length];

			var idx = 0;
			// Each byte is replaced by an alternating 0, 1, 0, 1 pattern of the same length; the
			// old values are only counted, never used.
			foreach (var oldByte in oldBytes)
			{
				if (idx > 0)
				{
					if (newBytes[idx-1] == 0)
						newBytes[idx] = 1;
					else
						newBytes[idx] = 0;
				}
				else
					newBytes[idx] = 0;

				idx++;
			}

			File.WriteAllBytes(inFile, newBytes);
			File.Delete(inFile);

			return true;
		}

		/// <summary>
		/// A blank path or any failure reading the version gives "Unknown Version"; a file that has
		/// no version data can still return null.
		/// </summary>
		public static string GetFileVersionInfo(string path)
		{
			if (string.IsNullOrWhiteSpace(path))
				return "Unknown Version";

			try
			{
				return FileVersionInfo.GetVersionInfo(path).FileVersion;
			}
			catch (Exception)
			{
				return "Unknown Version";
			}
		}
	}
}
