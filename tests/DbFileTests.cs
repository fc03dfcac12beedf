/*
 * Checks closing, compacting and backing up a list file. A list is grown with 100 large memo
 * records and then trimmed, and Close must shrink it to under a tenth of its size. A backup must
 * be a zip whose list opens with the same names, and a missing file must make Compact fail and
 * DoBackup return an empty string.
 */
using System.Collections;
using System.IO;
using ElneFen.SyvonixDAL;
using Xunit;

namespace ElneFen.Tests
{
	public class DbFileTests
	{
		[Fact]
		public void CloseReleasesTheListAndCompactsIt()
		{
			string Folder = Files.NewFolder();
			ISyvonixList List = Lists.Make(Folder);
			ArrayList Records = new ArrayList();
			// Each record sets only the memo field, to 4000 characters, so the 100 records add
			// about 400,000 characters that compaction can later reclaim.
			for (int i = 0; i < 100; i++)
			{
				IDbFieldCollection Record = DbObjectFactory.GetFieldCollection();
				Record.Add(DbObjectFactory.GetField("AskAppMessage", eFieldType.MEMO));
				Record["AskAppMessage"].Value = new string('x', 4000);
				Records.Add(Record);
			}
			Assert.True(List.AddRecord(Records), "" + List.LastException);
			// Only the records named Ann, Bob and Cid remain, but the file keeps the space of the
			// deleted ones until it is compacted.
			Lists.Execute(List, "DELETE FROM AskListe WHERE AskInterview>3");
			// Kept so the check below can show that, after Close, GetQuery no longer returns this
			// same object for the connection string.
			Query Before = QueryFactory.GetQuery(Files.Cs(List.FileName));
			long Size = new FileInfo(List.FileName).Length;

			List.Close();

			// Under a tenth of the earlier size is only reachable if Close compacted the file.
			Assert.True(new FileInfo(List.FileName).Length < Size / 10);
			Assert.NotSame(Before, QueryFactory.GetQuery(Files.Cs(List.FileName)));
			Assert.Equal("Ann,Bob,Cid", Lists.Column(List, "Name"));
		}

		[Fact]
		public void ABackupIsAZipOfTheCompactedList()
		{
			string Folder = Files.NewFolder();
			ISyvonixList List = Lists.Make(Folder);
			Directory.CreateDirectory(Folder + "backup");

			string Zip = DbFile.DoBackup(List.FileName, Folder + "backup/");

			Assert.StartsWith(Folder + "backup/people_", Zip);
			Assert.EndsWith(".zip", Zip);
			Assert.True(new Zipper(Zip).UnZip(Folder + "restored/"));
			string[] Restored = Directory.GetFiles(Folder + "restored/", "people_*.lst");
			Assert.Equal("Ann,Bob,Cid", Lists.Column(ListFactory.GetList(Restored[0]), "Name"));
		}

		[Fact]
		public void CompactingAMissingFileFails()
		{
			string Missing = Files.NewFolder() + "missing.lst";

			Assert.False(DbFile.Compact(Missing));
			Assert.Equal("Cannot find the database file", DbFile.LastException.Message);
			// A missing file gives no zip name at all.
			Assert.Equal(string.Empty, DbFile.DoBackup(Missing, Files.NewFolder()));
		}
	}
}
