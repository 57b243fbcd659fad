namespace Telmevio.Common.Security
{
	public static class CryptExtensions
	{
		/// <summary>	Decrypts a setting value that was encrypted with Crypt.QuickEncrypt.	</summary>
		public static string Decrypt(this string value)
		{
			return Crypt.QuickDecrypt(value);
		}
	}
}
