using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace VelraLio.Hardware.PinPad.Helper
{
	internal static class SignatureFormatConversion
	{
		public static Bitmap ConvertImageTo1BppIndexed(Bitmap originalBitmap)
		{
			if (originalBitmap == null)
			{
				originalBitmap = new Bitmap(0, 0);
			}

			try
			{
				// Attempt to use the bitmap cloning library to convert the image 
				return originalBitmap.Clone(new Rectangle(0, 0, originalBitmap.Width, originalBitmap.Height),
					PixelFormat.Format1bppIndexed);
			}
			// If it fails, use the manual method
			catch (Exception)
			{
				try
				{
					return ConvertTo1Bpp(originalBitmap);
				}
				catch (Exception ex)
				{
					Utility.Log.LogMessage(ex.Message);
					throw;
				}
			}
		}

		/// <summary>
		/// This conversion function works well for what we need. It essentially
		/// goes pixel by pixel and checks the color brightness.
		/// If it's below a certain range, a black pixel is written,
		/// Otherwhise, a white pixel is written.
		/// </summary>
		/// <param name="source">The image to be converted</param>
		/// <returns>A signature image that is a 1 BPP indexed version of the source</returns>
		private static Bitmap ConvertTo1Bpp(Bitmap source)
		{
			if (source == null)
			{
				source = new Bitmap(0, 0);
			}

			int width = source.Width;
			int height = source.Height;
			Bitmap convertedImage = new Bitmap(width, height, PixelFormat.Format1bppIndexed);
			// Lock the Bits for writing
			BitmapData convertedData = convertedImage.LockBits(new Rectangle(0, 0, width, height),
				ImageLockMode.ReadWrite, PixelFormat.Format1bppIndexed);

			// Go line by line
			for (int y = 0; y < height; y++)
			{
				// Get a line buffer, equal to the width of the converted image
				// WIdth +7 / 8 keeps it a multiple of 8 as 1bBP mode requires.
				byte[] pixels = new byte[(width + 7) / 8];
				// Operate pixel by pixel
				for (int x = 0; x < width; x++)
				{
					// If pixel reaches the brightness threshold, set a white pixel
					if (source.GetPixel(x, y).GetBrightness() >= .5)
					{
						// The bit shift is modulos operation to properly set the index into the line
						// byte array to properly set the correct pixel to set the width.
						pixels[x / 8] |= (byte)(0x80 >> (x % 8));
					}
				}
				// Copy the new line into the image buffer
				System.Runtime.InteropServices.Marshal.Copy(pixels, 0,
					(IntPtr)((long)convertedData.Scan0 + (long)convertedData.Stride * y), pixels.Length);
			}

			// Clean up the bits lock
			convertedImage.UnlockBits(convertedData);
			// Return the cleaned image
			return convertedImage;
		}

		/// <summary>
		/// Format of a signature bin file:
		/// The data holds one or more bins. A bin starts with a character from 0x60 to 0x6F,
		/// whose low 4 bits hold the top 2 bits of the x and y start coordinates.
		/// The next three characters complete the 11-bit x and y start coordinates.
		/// Each following group of three characters holds a signed 11-bit change in x and y
		/// from the previous point. The character 'p' ends a bin.
		/// All characters after the bin start are offset by 32.
		///</summary>
		internal static class ParseSigBin2Data
		{
			private const int DecodeBit = 32;

			public static object CreateSignatureImageFromSigBin2Data(string inputData)
			{
				int maxX, maxY;
				return GenerateSignatureImage(ConvertSignatureData(inputData, out maxX, out maxY), maxX, maxY);
			}

			private static Bitmap GenerateSignatureImage(IEnumerable<Point[]> signaturePoints, int maxX, int maxY)
			{
				if (signaturePoints == null)
				{
					signaturePoints = new List<Point[]>();
				}

				var sourceImage = new Bitmap(maxX + 10, maxY + 10, PixelFormat.Format16bppRgb555);
				var graphics = Graphics.FromImage(sourceImage);

				graphics.Clear(Color.White);

				var pen = new Pen(Color.Black, 1.0f);

				foreach (var sigLines in signaturePoints)
				{

					if (sigLines.Length > 2)
					{
						graphics.DrawLines(pen, sigLines);
					}
					else if (sigLines.Length == 2)
					{
						graphics.DrawLine(pen, sigLines[0], sigLines[1]);
					}
					else if (sigLines.Length == 1)
					{
						graphics.DrawLine(pen, sigLines[0], sigLines[0]);
					}
				}
				var newBitmap = ConvertImageTo1BppIndexed(sourceImage);

				sourceImage.Dispose();
				return newBitmap;
			}

			private static List<Point[]> ConvertSignatureData(string inputData, out int maxX, out int maxY)
			{
				if (inputData == null)
				{
					inputData = string.Empty;
				}

				var bins = new List<char[]>();
				var signaturePoints = new List<Point[]>();
				var tempBin = new List<char>();

				//Parse out the sig bins from the string and add them to the the sig bin list
				foreach (var tempChar in inputData)
				{
					// Check to see if starting a new bin
					if (tempChar >= 0x60 && tempChar <= 0x6f)
					{
						if (tempBin.Count > 0)
						{
							bins.Add(tempBin.ToArray());
						}
						tempBin.Clear();
						tempBin.Add(tempChar);
					}
					// Check to see if reached the end character p
					else if (tempChar == 0x70)
					{
						tempBin.Add(tempChar);
						bins.Add(tempBin.ToArray());
						tempBin.Clear();
					}
					else
					{
						tempBin.Add(tempChar);
					}
				}

				// Parse out each bin (group of 4 bits and create a 3 byte coordinate)
				var tempPoints = new List<Point>();
				foreach (var t in bins)
				{
					if (t.Length < 4)
					{
						Utility.Log.LogError("Error Converting Signature String to Image");
						throw new ArgumentOutOfRangeException(inputData);
					}

					tempPoints.Clear();
					// Convert the starting point bytes to a Point
					var startPoint = GetStartPoint(t[0], t[1], t[2], t[3]);
					tempPoints.Add(startPoint);
					for (var byteIndex = 4; byteIndex < t.Length - 2; byteIndex += 3)
					{
						// Convert the next bytes to the next point, using last 
						// point and the change in x, y
						var nextPoint = GetNextPoint(tempPoints[tempPoints.Count - 1], t[byteIndex], t[byteIndex + 1],
							 t[byteIndex + 2]);
						tempPoints.Add(nextPoint);
					}

					signaturePoints.Add(tempPoints.ToArray());
				}

				// Calculate maximum x and y points
				maxY = 0;
				maxX = 0;
				foreach (var t in signaturePoints)
				{
					foreach (var tempPoint in t)
					{
						if (maxX < tempPoint.X)
						{
							maxX = tempPoint.X;
						}
						if (maxY < tempPoint.Y)
						{
							maxY = tempPoint.Y;
						}
					}
				}

				// Flip the points vertically so that it ends up being the right way
				foreach (var t in signaturePoints)
				{
					for (var j = 0; j < t.Length; j++)
					{
						t[j].X = t[j].X + 5;
						t[j].Y = maxY - t[j].Y + 5;
					}
				}

				return signaturePoints;
			}

			private static Point GetStartPoint(char segmentStart, char coordinateCharacter1,
				char coordinateCharacter2, char coordinateCharacter3)
			{
				var bitsX = new BitArray(11);
				var bitsY = new BitArray(11);

				var tempBits1 = new BitArray(new[] { (byte)segmentStart });
				var tempBits2 = new BitArray(new[] { (byte)(coordinateCharacter1 - DecodeBit) });
				var tempBits3 = new BitArray(new[] { (byte)(coordinateCharacter2 - DecodeBit) });
				var tempBits4 = new BitArray(new[] { (byte)(coordinateCharacter3 - DecodeBit) });

				bitsX.Set(10, tempBits1[3]);
				bitsX.Set(9, tempBits1[2]);
				bitsX.Set(8, tempBits2[5]);
				bitsX.Set(7, tempBits2[4]);
				bitsX.Set(6, tempBits2[3]);
				bitsX.Set(5, tempBits2[2]);
				bitsX.Set(4, tempBits2[1]);
				bitsX.Set(3, tempBits2[0]);
				bitsX.Set(2, tempBits4[5]);
				bitsX.Set(1, tempBits4[4]);
				bitsX.Set(0, tempBits4[3]);


				bitsY.Set(10, tempBits1[1]);
				bitsY.Set(9, tempBits1[0]);
				bitsY.Set(8, tempBits3[5]);
				bitsY.Set(7, tempBits3[4]);
				bitsY.Set(6, tempBits3[3]);
				bitsY.Set(5, tempBits3[2]);
				bitsY.Set(4, tempBits3[1]);
				bitsY.Set(3, tempBits3[0]);
				bitsY.Set(2, tempBits4[2]);
				bitsY.Set(1, tempBits4[1]);
				bitsY.Set(0, tempBits4[0]);

				return new Point(GetIntFromBitArray(bitsX), GetIntFromBitArray(bitsY));
			}

			private static Point GetNextPoint(Point startPoint, char coordinateCharacter1,
				char coordinateCharacter2, char coordinateCharacter3)
			{
				var xChange = new BitArray(new[] { (byte)(coordinateCharacter1 - DecodeBit) });
				var yChange = new BitArray(new[] { (byte)(coordinateCharacter2 - DecodeBit) });
				var xyChange = new BitArray(new[] { (byte)(coordinateCharacter3 - DecodeBit) });
				var bitsX = new BitArray(11);
				var bitsY = new BitArray(11);
				bitsX.Set(10, xChange[5]);
				bitsX.Set(9, xChange[5]);
				bitsX.Set(8, xChange[5]);
				bitsX.Set(7, xChange[4]);
				bitsX.Set(6, xChange[3]);
				bitsX.Set(5, xChange[2]);
				bitsX.Set(4, xChange[1]);
				bitsX.Set(3, xChange[0]);
				bitsX.Set(2, xyChange[5]);
				bitsX.Set(1, xyChange[4]);
				bitsX.Set(0, xyChange[3]);
				bitsY.Set(10, yChange[5]);
				bitsY.Set(9, yChange[5]);
				bitsY.Set(8, yChange[5]);
				bitsY.Set(7, yChange[4]);
				bitsY.Set(6, yChange[3]);
				bitsY.Set(5, yChange[2]);
				bitsY.Set(4, yChange[1]);
				bitsY.Set(3, yChange[0]);
				bitsY.Set(2, xyChange[2]);
				bitsY.Set(1, xyChange[1]);
				bitsY.Set(0, xyChange[0]);
				var xVal = GetIntFromBitArray(bitsX);
				var yVal = GetIntFromBitArray(bitsY);
				var newXPoint = startPoint.X + xVal;
				var newYPoint = startPoint.Y + yVal;
				return new Point(newXPoint, newYPoint);
			}

			private static int GetIntFromBitArray(BitArray bits)
			{
				if (bits == null)
				{
					return 0;
				}

				var bitBlock = new BitArray(DecodeBit, bits[bits.Length - 1]);

				for (var i = 0; i < bits.Length; i++)
				{
					bitBlock[i] = bits[i];
				}

				var tempArray = new int[1];
				bitBlock.CopyTo(tempArray, 0);
				return tempArray[0];
			}
		}
	}
}
