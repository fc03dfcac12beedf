using System;
using System.IO;
using ADODB;
using ADOX;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ElneFen.SyvonixDAL
{
	/// <summary>
	/// Backup and compaction tools for database files.
	/// </summary>
	public class DbFile
	{	
		/// <summary>
		/// Shared by every caller; set only on failure and never cleared, so it may describe an
		/// older call.
		/// </summary>
		static private Exception s_LastException;

		/// <summary>
		/// Backup the database
		/// </summary>
		/// <param name="FileName">Database file name to backup</param>
		/// <param name="BackupFolder">Backup folder</param>
		static public string DoBackup(string FileName, string BackupFolder)
		{
			FileInfo f = new FileInfo(FileName);
			// BackupFolder is joined without a separator, so it must end with one; "app.mdb"
			// becomes "app_" plus a 14-digit timestamp plus ".mdb".
			string strFile = BackupFolder + Path.GetFileNameWithoutExtension(f.Name) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + f.Extension;
			
			if (DbFile.CompactDatabase(FileName, strFile))
			{
				Zipper z = new Zipper(Path.ChangeExtension(strFile, FileExtension.ZIP), strFile);
				if (z.Zip())
				{
					File.Delete(strFile);
					return z.ZipPath;
				}
				// Zipping failed, so the compacted copy is kept and its path is returned instead.
				return strFile;
			}

			// An empty string means compaction failed; LastException holds the reason.
			return string.Empty;
		}

		static public bool Compact(string FileName)
		{
			return DbFile.CompactDatabase(FileName, string.Empty);
		}

		static bool CompactDatabase(string SourceFile, string DestFile)
		{
			FileInfo f = new FileInfo(SourceFile);
			if (!f.Exists)
			{
				s_LastException = new Exception("Cannot find the database file");
				return false;
			}

			// Check if not use
			FileInfo fldb = new FileInfo(Path.ChangeExtension(f.FullName, FileExtension.ACCESS_LOCKED));
			// A lock file with the same base name means the database is open elsewhere, and
			// compaction is refused.
			if (fldb.Exists)
			{
				s_LastException = new Exception("The database is lock");
				return false;
			}

			Object oCompactRepair = null;
			try
			{
				// An empty DestFile means compact in place: the output goes to a fresh temp file
				// in the same folder, which then replaces the source.
				string strTemp = (DestFile == string.Empty) ? DbFile.GenerateFileName(f.DirectoryName, FileExtension.ACCESS) : DestFile;

				object[] oParams = new object[2] { "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + SourceFile + ";" + "Jet OLEDB:Engine Type=5",
													 "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + strTemp + ";" + "Jet OLEDB:Engine Type=5"};

				Type tJetEngine = typeof(JRO.JetEngine);

				// Create instance of the JetEngine
				oCompactRepair = Activator.CreateInstance(tJetEngine);

				// Invoke-Call CompactDatabase Function passing in
				//      oParams param as ByRef.
				oCompactRepair.GetType().InvokeMember("CompactDatabase", BindingFlags.InvokeMethod, null, oCompactRepair, oParams);

				// copy the compacted database back to the original FileName since there's no direct method of
				// replacing a db
				// use IO namespace to perform this operation.
				if (DestFile == string.Empty)
				{
					f.Delete();
					File.Move(strTemp, SourceFile);
				}

				// Release instance of the JetEngine, we're done with it, clean up
				Marshal.ReleaseComObject(oCompactRepair);
				oCompactRepair = null;

				return true;
			}
			catch (Exception ex)
			{
				// The release on the success path was not reached, so the COM object is released
				// here.
				if (oCompactRepair != null)
					Marshal.ReleaseComObject(oCompactRepair);
				s_LastException = ex;
				return false;
			}
		}
	
		static public string GenerateFileName(string DirectoryPath, string FileExt)
		{
			// All dots are stripped from FileExt and one is added back, so ".mdb" and "mdb" both
			// give a name like tmp12345.mdb in DirectoryPath.
			string str = "{0}" + Path.DirectorySeparatorChar + "tmp{1}." + FileExt.Replace(".", "");
			Random ra = new Random();
			// Numbers run from 5000 to 99999; the loop retries until no file has that name. The
			// file is not created here.
			int x = ra.Next(5000, 100000);
			string strFile = string.Format(str, DirectoryPath, x.ToString());
			while (File.Exists(strFile))
			{
				x = ra.Next(5000, 100000);
				strFile = string.Format(str, DirectoryPath, x.ToString());
			}
			return strFile;
		}

		static public Exception LastException
		{
			get { return s_LastException; }
		}
	}
}
