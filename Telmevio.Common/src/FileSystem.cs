using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Telmevio.Common
{
	/// <summary>	Temporary locations of the application and the rules for valid file and path names.	</summary>
	public static class FileSystem
	{
		/// <summary>	Characters that no path may hold (the Windows rules, so that names are the same on every system).	</summary>
		private static readonly char[] InvalidPathChars =
			"\"<>|".Concat(Enumerable.Range(0, 32).Select(i => (char)i)).ToArray();

		/// <summary>	Characters that no file name may hold: those of a path and the separators and wildcards.	</summary>
		private static readonly char[] InvalidFileNameChars = InvalidPathChars.Concat(":*?\\/").ToArray();

		private static readonly List<string> TemporaryLocations = new List<string>();

		/// <summary>	Overrides the product name of the entry assembly, and names the temporary folder.	</summary>
		public static string ApplicationName { get; set; }

		/// <summary>	Files that CleanupAllTemporaryLocations leaves in place.	</summary>
		public static List<string> ProtectedTemporaryFiles { get; } = new List<string>();

		/// <summary>	Returns a new folder under the temporary path of the application.	</summary>
		/// <param name="create">True, to create the folder.</param>
		public static string GetUniqueTemporaryDirectory(bool create)
		{
			var name = string.IsNullOrWhiteSpace(ApplicationName) ? "Telmevio" : RemoveInvalidChars(ApplicationName);
			var directory = Path.Combine(Path.GetTempPath(), name, Guid.NewGuid().ToString("N"));
			if (create)
				Directory.CreateDirectory(directory);
			lock (TemporaryLocations)
				TemporaryLocations.Add(directory);
			return directory;
		}

		/// <summary>	Deletes every temporary folder handed out, but the protected files and the folders that hold them.	</summary>
		public static void CleanupAllTemporaryLocations()
		{
			lock (TemporaryLocations)
			{
				var kept = new List<string>();
				var protectedFiles = ProtectedTemporaryFiles.Select(Path.GetFullPath).ToList();
				foreach (var directory in TemporaryLocations)
				{
					if (!Directory.Exists(directory))
						continue;
					foreach (var file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
					{
						if (!protectedFiles.Contains(Path.GetFullPath(file)))
							File.Delete(file);
					}
					foreach (var folder in Directory.GetDirectories(directory, "*", SearchOption.AllDirectories).OrderByDescending(d => d.Length).Concat(new[] { directory }))
					{
						if (!Directory.EnumerateFileSystemEntries(folder).Any())
							Directory.Delete(folder);
					}
					if (Directory.Exists(directory))
						kept.Add(directory);
				}
				TemporaryLocations.Clear();
				TemporaryLocations.AddRange(kept);
			}
		}

		/// <summary>	Removes the characters that a file name may not hold.	</summary>
		public static string RemoveInvalidChars(string fileName)
		{
			return fileName == null ? null : new string(fileName.Where(c => !InvalidFileNameChars.Contains(c)).ToArray());
		}

		/// <summary>	Removes the characters that a path may not hold; the folder separators stay.	</summary>
		public static string RemoveInvalidCharsFromPath(string path)
		{
			return path == null ? null : new string(path.Where(c => !InvalidPathChars.Contains(c)).ToArray());
		}
	}
}
