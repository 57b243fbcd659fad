/*
 * Decides whether a file or stream holds valid UTF-8 by loading all its bytes and walking them one
 * encoded sequence at a time. Check opens the file, the stream overload fills a buffer, and the
 * static overloads check the bytes, with IsValid reporting each sequence's width so the caller can
 * advance.
 */
using System.IO;

namespace Telmevio.Common
{
	public class Utf8Checker : IUtf8Checker
	{
		public bool Check(string fileName)
		{
			using (var fileStream = new BufferedStream(File.OpenRead(fileName)))
				return IsUtf8(fileStream);
		}

		/// <summary>
		/// Rereads from the start with a buffer that doubles until one read returns fewer bytes
		/// than it asked for, so the stream must be seekable; a 5000-byte stream fills 4096 bytes,
		/// then returns 5000 of 8192 and stops.
		/// </summary>
		public bool IsUtf8(Stream stream)
		{
			var bufferSize = 4096;
			byte[] buffer;

			int length;
			while (true)
			{
				buffer = new byte[bufferSize];
				stream.Seek(0, SeekOrigin.Begin);
				length = stream.Read(buffer, 0, bufferSize);

				if (length < bufferSize)
					break;

				buffer = null;
				bufferSize = bufferSize * 2;
			}

			return Utf8Checker.IsUtf8(buffer, length);
		}


		/// <summary>
		/// Advances by the width IsValid reports; a zero length passes, and the first invalid or
		/// truncated sequence fails.
		/// </summary>
		public static bool IsUtf8(byte[] buffer, int length)
		{
			int position = 0;
			int bytes = 0;
			while (position < length)
			{
				if (!IsValid(buffer, position, length, ref bytes))
					return false;

				position += bytes;
			}
			return true;
		}

		/// <summary>
		/// 4 Valid UTF8 Sequences
		/// 1. 0x00-0x7F 
		/// 2. 0xC2-0xDF  0x80-0xBF
		/// 3. (0xE0        0xA0-0xBF       0x80-0xBF) or
		///    (0xE1-0xEF   0x80-0xBF       0x80-0xBF)
		/// 4. (0xF0        0x90-0xBF       0x80-0xBF       0x80-0xBF) or
		///    (0xF1-F3     0x80-0xBF       0x80-0xBF       0x80-0xBF) or
		///    (0xF4        0x80-0x8F       0x80-0xBF       0x80-0xBF) 
		/// </summary>
		public static bool IsValid(byte[] buffer, int position, int length, ref int bytes)
		{
			if (length > buffer.Length)
				throw new System.ArgumentException("Invalid length");

			// Past the end there is nothing to check, so this succeeds with zero width.
			if (position > length - 1)
			{
				bytes = 0;
				return true;
			}

			byte ch = buffer[position];

			// ASCII - 1 Byte
			if (ch <= 0x7F)
			{
				bytes = 1;
				return true;
			}

			// Non-overlong 2-byte - 2 Bytes
			if (ch >= 0xC2 && ch <= 0xDF)
			{
				// A sequence whose continuation bytes would lie beyond length is truncated and
				// fails.
				if (position > length - 2)
				{
					bytes = 0;
					return false;
				}

				if (buffer[position + 1] < 0x80 || buffer[position + 1] > 0xBF)
				{
					bytes = 0;
					return false;
				}

				bytes = 2;
				return true;
			}

			// Excluding overlongs - 3 Bytes
			if (ch == 0xE0)
			{
				if (position > length - 3)
				{
					bytes = 0;
					return false;
				}

				// After 0xE0 the second byte must be at least 0xA0, or the value would fit in two
				// bytes.
				if (buffer[position + 1] < 0xA0 || buffer[position + 1] > 0xBF ||
					buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF)
				{
					bytes = 0;
					return false;
				}

				bytes = 3;
				return true;
			}

			// Straight 3-byte - Strettch length for new 3 byte characters
			if (ch >= 0xE1 && ch <= 0xEF)
			{
				if (position > length - 3)
				{
					bytes = 0;
					return false;
				}

				if (buffer[position + 1] < 0x80 || buffer[position + 1] > 0xBF ||
					buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF)
				{
					bytes = 0;
					return false;
				}

				bytes = 3;
				return true;
			}

			//Planes 1-3 - 4 Bytes
			if (ch == 0xF0)
			{
				if (position > length - 4)
				{
					bytes = 0;
					return false;
				}

				// After 0xF0 the second byte must be at least 0x90, ruling out overlong forms as
				// in the 0xE0 case.
				if (buffer[position + 1] < 0x90 || buffer[position + 1] > 0xBF ||
					buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF ||
					buffer[position + 3] < 0x80 || buffer[position + 3] > 0xBF)
				{
					bytes = 0;
					return false;
				}

				bytes = 4;
				return true;
			}

			//Plane 16 - 4 Bytes
			if (ch == 0xF4)
			{
				if (position > length - 4)
				{
					bytes = 0;
					return false;
				}

				// Capping the second byte at 0x8F keeps the value at or below U+10FFFF.
				if (buffer[position + 1] < 0x80 || buffer[position + 1] > 0x8F ||
					buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF ||
					buffer[position + 3] < 0x80 || buffer[position + 3] > 0xBF)
				{
					bytes = 0;
					return false;
				}

				bytes = 4;
				return true;
			}

			//Planes 4-15 - 4 Bytes
			if (ch >= 0xF1 && ch <= 0xF3)
			{
				if (position > length - 4)
				{
					bytes = 0;
					return false;
				}
				if (buffer[position + 1] < 0x80 || buffer[position + 1] > 0xBF ||
					buffer[position + 2] < 0x80 || buffer[position + 2] > 0xBF ||
					buffer[position + 3] < 0x80 || buffer[position + 3] > 0xBF)
				{
					bytes = 0;
					return false;
				}

				bytes = 4;
				return true;
			}
			// Lead bytes 0x80-0xC1 and 0xF5-0xFF fail here.
			return false;
		}

	}
}
