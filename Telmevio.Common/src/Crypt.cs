using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Telmevio.Common
{
	/// <summary>	Reversible encryption of setting values as the configuration files store them.	</summary>
	/// <remarks>	AES with a key derived from a fixed passphrase; a random IV leads the Base64 text.	</remarks>
	public static class Crypt
	{
		private static readonly byte[] Salt = Encoding.UTF8.GetBytes("Telmevio.Configuration");

		private static Aes CreateAes()
		{
			var aes = Aes.Create();
			using (var derive = new Rfc2898DeriveBytes("Telmevio.Common.Crypt", Salt, 1000))
				aes.Key = derive.GetBytes(32);
			return aes;
		}

		/// <summary>	Encrypts the value; null and empty values stay as they are.	</summary>
		public static string QuickEncrypt(string value)
		{
			if (string.IsNullOrEmpty(value))
				return value;

			using (var aes = CreateAes())
			using (var stream = new MemoryStream())
			{
				stream.Write(aes.IV, 0, aes.IV.Length);
				using (var crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
				{
					var data = Encoding.UTF8.GetBytes(value);
					crypto.Write(data, 0, data.Length);
				}
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		/// <summary>	Decrypts a value written by QuickEncrypt; null and empty values stay as they are.	</summary>
		public static string QuickDecrypt(string value)
		{
			if (string.IsNullOrEmpty(value))
				return value;

			var data = Convert.FromBase64String(value);
			using (var aes = CreateAes())
			{
				var iv = new byte[aes.BlockSize / 8];
				Array.Copy(data, iv, iv.Length);
				aes.IV = iv;
				using (var decryptor = aes.CreateDecryptor())
				{
					var plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
					return Encoding.UTF8.GetString(plain);
				}
			}
		}
	}
}
