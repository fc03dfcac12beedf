using System;
using System.IO;
using Xunit;

// the states, translations and structure files are read once a process or by every list: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElneFen.Tests
{
	/// <summary>
	/// Where the tests put their files
	/// </summary>
	static class Files
	{
		/// <summary>
		/// A new empty folder, with its trailing separator
		/// </summary>
		public static string NewFolder()
		{
			string Folder = Path.Combine(Path.GetTempPath(), "elnefen-tests", Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(Folder);
			return Folder;
		}

		/// <summary>
		/// A file beside the library, where it looks for it (a name meant for Windows)
		/// </summary>
		public static string Beside(string Name)
		{
			return AppDomain.CurrentDomain.BaseDirectory + "\\" + Name;
		}

		/// <summary>
		/// Writes a file beside the library. File.Exists looks for the name with its backslash, while
		/// XmlDocument.Load reads the same text as a URI, where the backslash is a separator: both are written.
		/// </summary>
		public static void WriteBeside(string Name, string Text)
		{
			File.WriteAllText(Beside(Name), Text);
			File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Name), Text);
		}

		public static void DeleteBeside(string Name)
		{
			File.Delete(Beside(Name));
			File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Name));
		}

		public static string Cs(string FileName)
		{
			return string.Format(ElneFen.SyvonixDAL.Query.ACCESS_CNX, FileName);
		}

		/// <summary>
		/// A new empty Access database, and the query to it
		/// </summary>
		public static ElneFen.SyvonixDAL.Query NewDatabase(string FileName)
		{
			ElneFen.SyvonixDAL.QueryFactory.CreateDatabase(FileName);
			return ElneFen.SyvonixDAL.QueryFactory.GetQuery(Cs(FileName));
		}
	}
}
