namespace Telmevio.Common
{
	/// <summary>	A file handed out by a repository or an export; it stands for its path wherever a string is expected.	</summary>
	public class TelmevioFile
	{
		public string Path { get; set; }

		/// <summary>	True, if the file may be converted into another format.	</summary>
		public bool Convertible { get; set; } = true;

		public static implicit operator string(TelmevioFile file)
		{
			return file?.Path;
		}

		public static implicit operator TelmevioFile(string path)
		{
			return path == null ? null : new TelmevioFile { Path = path };
		}

		public override string ToString()
		{
			return Path;
		}
	}
}
