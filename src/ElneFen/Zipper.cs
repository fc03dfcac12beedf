/*
 * Builds zip archives from a list of paths and extracts archives into a directory, using
 * SharpZipLib streams. Paths are collected in m_arrFilePath through the constructors, AddFile or
 * the recursive walk in ZipDirectory, and Zip writes one entry per path. An entry is named
 * relative to RootDirectory when that is set, and by its bare name otherwise. Some failures store
 * an exception in LastException and return false instead of throwing, so callers check the bool
 * first and then read LastException.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;

namespace ElneFen
{
	public class Zipper : IExceptionable
	{
		private System.Exception m_MyLastException;
		private System.Collections.ArrayList m_arrFilePath = new System.Collections.ArrayList();
		private string m_strZipFile = String.Empty;
		private string m_strRootDirectory = String.Empty;
		public Zipper()
		{ }
		public Zipper(string ZipPath)
		{
			if (ZipPath != String.Empty) { m_strZipFile = ZipPath; }
		}
		public Zipper(string ZipPath, string FilePath)
		{
			m_arrFilePath.Add(FilePath);
			m_strZipFile = ZipPath;
		}
		public Zipper(string ZipPath, string[] FilePath)
		{
			m_strZipFile = ZipPath;
			foreach (string strPath in FilePath)
			{
				m_arrFilePath.Add(strPath);
			}
		}
		public string ZipPath
		{
			get { return m_strZipFile; }
			set { m_strZipFile = value; }
		}
		public string RootDirectory
		{
			get { return m_strRootDirectory; }
			set { m_strRootDirectory = value; }
		}
		public void AddFile(string FilePath)
		{
			m_arrFilePath.Add(FilePath);
		}

		public bool Zip()
		{
			// With nothing to zip or no target path, the method returns false without setting
			// LastException.
			if ((m_arrFilePath.Count < 1) || (m_strZipFile == String.Empty))
			{
				return false;
			}
			// Any existing archive is deleted first, so the output never keeps old entries.
			if (File.Exists(m_strZipFile)) { File.Delete(m_strZipFile); }
			ZipOutputStream ZipStream = new ZipOutputStream(File.Create(m_strZipFile));

			ZipEntry entry;
			FileStream fileStream;
			int nSize;
			byte[] buffer;
			foreach (string strFilePath in m_arrFilePath)
			{
				entry = GetNewZipEntry(strFilePath);
				if (entry != null)
				{
					ZipStream.PutNextEntry(entry);
					// A path that gets an entry but is not an existing file, such as a directory
					// when no root is set, is written as an entry with no data.
					if (File.Exists(strFilePath))
					{
						fileStream = File.OpenRead(strFilePath);
						nSize = (int)fileStream.Length;
						// The whole file is read into memory as a single buffer sized to its
						// length.
						buffer = new byte[nSize];
						fileStream.Read(buffer, 0, nSize);
						fileStream.Close();
						ZipStream.Write(buffer, 0, nSize);
					}
				}
			}
			ZipStream.Finish();
			ZipStream.Close();
			return true;
		}
		public bool ZipDirectory(string Path)
		{
			m_arrFilePath.Clear();
			DirectoryInfo dir = new DirectoryInfo(Path);
			if (!dir.Exists)
			{
				m_MyLastException = new Exception("Cannot found the directory");
				return false;
			}
			// The root is the parent of the zipped directory plus a separator, so entry names
			// begin with the directory's own name. For example, zipping C:\data\logs gives the
			// root C:\data\ and the entry logs\a.txt.
			m_strRootDirectory = dir.Parent.FullName + System.IO.Path.DirectorySeparatorChar;
			AddDirectoryToZip(Path);
			return Zip();
		}
		private void AddDirectoryToZip(string Path)
		{
			// Each directory path is listed before its files and subdirectories, but
			// GetNewZipEntry later drops directory paths because a root is set.
			m_arrFilePath.Add(Path);
			string[] arrFiles = Directory.GetFiles(Path);
			foreach (string strFilePath in arrFiles)
			{
				m_arrFilePath.Add(strFilePath);
			}
			string[] arrDirectories = Directory.GetDirectories(Path);
			foreach (string strDirectoryPath in arrDirectories)
			{
				AddDirectoryToZip(strDirectoryPath);
			}
		}
		private ZipEntry GetNewZipEntry(string Path)
		{
			if (m_strRootDirectory != String.Empty)
			{
				string strPath = Path.Replace(m_strRootDirectory, String.Empty);
				if (strPath == String.Empty) { return null; }
				// Leading backslashes left over after removing the root are stripped, and a path
				// that becomes empty yields no entry.
				while (strPath.Substring(0, 1) == "\\")
				{
					strPath = strPath.Substring(1, strPath.Length - 1);
					if (strPath == String.Empty) { return null; }
				}
				if (strPath == String.Empty) { return null; }
				if (strPath.Replace("\\", String.Empty).Trim() == String.Empty) { return null; }
				ZipEntry _entry = new ZipEntry(strPath);
				// With a root set, directories yield no entry, so folders appear in the archive
				// only as segments in the names of file entries.
				if (this.IsDirectory(Path)) { return null; }
				return _entry;
			}
			else
			{
				if (this.IsDirectory(Path))
				{
					DirectoryInfo dir = new DirectoryInfo(Path);
					ZipEntry entry = new ZipEntry(dir.Name);
					return entry;
				}
				else
				{
					// Without a root, only the bare file name is kept, so files with the same name
					// from different folders get identical entry names.
					FileInfo file = new FileInfo(Path);
					return new ZipEntry(file.Name) { DateTime = file.LastWriteTime, Size = file.Length };
				}
			}
		}
		public bool UnZip(string dirExtract)
		{
			if (m_strZipFile == string.Empty)
			{
				m_MyLastException = new Exception("The path of zip file was not defined");
				return false;
			}
			if (!File.Exists(m_strZipFile))
			{
				m_MyLastException = new Exception(string.Format("The file '{0}' cannot be found", m_strZipFile));
				return false;
			}
			FileStream streamWriter = null;
			bool bComplete = true;
			FileStream FileStreamIn = new FileStream(m_strZipFile, FileMode.Open, FileAccess.Read);
			ZipInputStream InputStream = new ZipInputStream(FileStreamIn);
			ZipEntry theEntry = InputStream.GetNextEntry();
			Directory.CreateDirectory(dirExtract);
			// Target paths are built by plain string concatenation, so dirExtract needs a trailing
			// separator. For example, out\ plus a/b.txt gives out\a/b.txt.
			string strBaseFull = Path.GetFullPath(dirExtract);
			while (theEntry != null)
			{
				// An entry that resolves outside the extraction directory is skipped and recorded
				// in LastException, but the loop continues and the method can still return true.
				if (!IsInsideDirectory(strBaseFull, dirExtract + theEntry.Name))
				{
					m_MyLastException = new Exception(string.Format("The entry '{0}' is outside the extraction directory", theEntry.Name));
				}
				else if (theEntry.IsDirectory)
				{
					Directory.CreateDirectory(dirExtract + theEntry.Name);
				}
				else
				{
					if (!Directory.Exists(dirExtract + Path.GetDirectoryName(theEntry.Name)))
					{
						Directory.CreateDirectory(dirExtract + Path.GetDirectoryName(theEntry.Name));
					}
					streamWriter = new FileStream(dirExtract + theEntry.Name, FileMode.Create, FileAccess.Write);
					int size = 0;
					byte[] data = new byte[4096];
					// The entry's data is copied in 4096-byte chunks until Read returns 0 at the
					// end of that entry.
					size = InputStream.Read(data, 0, 4096);
					while (size > 0)
					{
						streamWriter.Write(data, 0, size);
						size = InputStream.Read(data, 0, 4096);
					}
					streamWriter.Close();
				}
				try
				{
					// Only an exception while fetching the next entry stops the loop and makes the
					// result false.
					theEntry = InputStream.GetNextEntry();
				}
				catch (Exception ex)
				{
					m_MyLastException = ex;
					theEntry = null;
					bComplete = false;
				}
			}
			if (InputStream != null) { InputStream.Close(); }
			if (FileStreamIn != null) { FileStreamIn.Close(); }
			return bComplete;
		}
		private static bool IsInsideDirectory(string baseFullPath, string targetPath)
		{
			string strFull = Path.GetFullPath(targetPath);
			// A case-insensitive prefix test on the fully resolved path decides whether the entry
			// lies inside the base directory.
			return strFull.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase);
		}
		private bool IsDirectory(string Path)
		{
			// A path counts as a directory only if it is not an existing file and a directory
			// exists at that path.
			if (File.Exists(Path)) { return false; }
			return (Directory.Exists(Path));
		}
		public System.Exception LastException { get { return m_MyLastException; } }
	}
}
