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
			// A Guid folder a test, so no two tests share files. The trailing separator lets
			// callers append a file name with +.
			string Folder = Path.Combine(Path.GetTempPath(), "elnefen-tests", Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(Folder);
			return Folder;
		}

		/// <summary>
		/// A file beside the library, where it looks for it
		/// </summary>
		public static string Beside(string Name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Name);
		}

		public static void WriteBeside(string Name, string Text)
		{
			File.WriteAllText(Beside(Name), Text);
		}

		public static void DeleteBeside(string Name)
		{
			File.Delete(Beside(Name));
		}

		/// <summary>
		/// Runs a call in a domain of its own, where the states and translations files are read anew,
		/// and gives what it left under "result"
		/// </summary>
		public static string InNewDomain(CrossAppDomainDelegate Call)
		{
			// The same setup keeps the base directory, so the new domain finds the files beside
			// the library.
			AppDomain Domain = AppDomain.CreateDomain("test", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				Domain.DoCallBack(Call);
				// The result is read before the domain is unloaded, since it lives in that domain.
				return (string)Domain.GetData("result");
			}
			finally
			{
				// Unloading in finally also drops the domain when the call throws.
				AppDomain.Unload(Domain);
			}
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
