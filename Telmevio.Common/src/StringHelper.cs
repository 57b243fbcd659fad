using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Telmevio.Common
{
	/// <summary>	Provides methods for handling random or special strings.	</summary>
	public sealed class StringHelper
	{
		/// <summary>	Returns a random string containing A-Z and 0-9.	</summary>
		/// <remarks>	Uses a strong pseudo random number generator.	</remarks>
		public static string GetRandomString()
		{
			return GetRandomString(5);
		}

		/// <summary>	Returns a random string containing A-Z and 0-9.	</summary>
		/// <param name="length">Length of the generated string.</param>
		/// <remarks>	Uses a strong pseudo random number generator.	</remarks>
		public static string GetRandomString(int length)
		{
			var chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890".ToCharArray();
			var data = new byte[length];
			using (var crypto = new RNGCryptoServiceProvider())
				crypto.GetNonZeroBytes(data);

			var builder = new StringBuilder(length);
			foreach (var b in data)
				builder.Append(chars[b % chars.Length]);

			return builder.ToString();
		}

		/// <summary>	Escapes special search characters (AND, OR, LIKE, ...) from the specified string.	</summary>
		/// <param name="value">String to escape.</param>
		/// <returns>Escaped string.</returns>
		public static string EscapeString(string value)
		{
			if (string.Compare(value, "EMPTY()", true) == 0)
				return value;
			if (string.Compare(value, "NOTEMPTY()", true) == 0)
				return value;
			if (string.Compare(value, "NOT NOTEMPTY()", true) == 0)
				return value;

			var searchOperators = new string[] { "\"", "(", ")", "AND", "OR", "LIKE" };
			foreach (var searchOperator in searchOperators)
				value = strReplaceAll(value, searchOperator, "\\" + searchOperator);
			return value;
		}

		private static string strReplaceAll(string originalStr, string strToReplace, string newString)
		{
			var subStr = originalStr.Split(new string[] { strToReplace }, StringSplitOptions.None);
			var newStr = "";

			var i = 0;
			for (var j = 0; j < subStr.Length - 1; j++)
			{
				newStr = newStr + subStr[j] + newString;
				i++;
			}

			return newStr + subStr[i];
		}

		/// <summary>	Escapes Telmevio.Core Search Engine specific characters.	</summary>
		/// <param name="value">Text to escape</param>
		/// <remarks>	Escapes and surrounds the character sequence with quotes if needed.	</remarks>
		public static string ReplaceSpecialSearchSymbols(string value)
		{
			var result = value;
			result = result.Replace("\\", "\\\\");
			result = result.Replace("\"", "\\\"");
			if (result.StartsWith(" "))
				result = "\\" + result;
			if (result.StartsWith(">") || result.StartsWith("<"))
				result = "=\"" + result + "\"";
			return result;
		}


		public static string Quote(string value, char quoteChar = '"')
		{
			return string.Format("{1}{0}{1}", value, quoteChar);
		}

		public static string Md5(string value)
		{
			using (var md5 = new MD5CryptoServiceProvider())
			{
				var input = Encoding.UTF8.GetBytes(value);
				return string.Concat(md5.ComputeHash(input).Select(b => b.ToString("X2")));
			}
		}

		public static string SetEncoding(string value, Encoding newEncoding)
		{
			bool stringIsUnicode = true;
			byte[] data;

			for (int i = 0; i < value.Length; i++)
			{
				if (value[i] > 255)
				{
					stringIsUnicode = false;
					break;
				}
			}

			if (stringIsUnicode)
			{
				data = new byte[value.Length];
				for (int i = 0; i < value.Length; i++)
				{
					data[i] = (byte)value[i];
				}
			}
			else
			{
				data = Encoding.Default.GetBytes(value);
			}

			return newEncoding.GetString(data);
		}
	}
}
