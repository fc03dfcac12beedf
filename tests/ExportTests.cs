/*
 * Tests ISyvonixList.Export, whose output follows the file's extension. A .csv gets a header and
 * one line per record, and a .lst gets the chosen records with their calls and new ids. A .mdb
 * gets a table of the chosen fields, and a .xls gets a worksheet named after the list table. Any
 * other extension fails. Each test starts from a new list whose Name column reads Ann, Bob, Cid.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using ElneFen.SyvonixDAL;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace ElneFen.Tests
{
	public class ExportTests
	{
		/// <summary>
		/// Ordered by AskInterview so the rows come in a fixed order to compare against.
		/// </summary>
		private const string SELECT_ALL = "SELECT * FROM AskListe ORDER BY AskInterview";
		private const string COUNT_ALL = "SELECT Count(*) AS CountOfRecord FROM AskListe";

		private static ArrayList GetFields()
		{
			// Five fields of different kinds: two texts, a whole number, the priority and a yes/no
			// flag, which each export writes in its own way.
			return new ArrayList { ListFactory.FIELD_TELEPHONE, "Name", "Age", "AskPriority", "AskQuotaReached" };
		}

		[Fact]
		public void ExportToCsvWritesAHeaderAndARowARecord()
		{
			string Folder = Files.NewFolder();
			ISyvonixList List = Lists.Make(Folder);
			// A non-ASCII name checks that the CSV keeps the character as ReadAllLines reads it
			// back.
			Lists.Execute(List, "UPDATE AskListe SET Name='Zoé' WHERE AskInterview=3");

			Assert.True(List.Export(Folder + "people.csv", GetFields(), SELECT_ALL, COUNT_ALL, false, false), "" + List.LastException);

			// Text values are quoted, numbers are not, and the yes/no flag is written False.
			Assert.Equal(new[] { "AskTelephone,Name,Age,AskPriority,AskQuotaReached", "\"0612345678\",\"Ann\",30,1,False", "\"0698765432\",\"Bob\",41,1,False", "\"0611111111\",\"Zoé\",30,1,False" },
				File.ReadAllLines(Folder + "people.csv"));
		}

		[Fact]
		public void ExportToAListTakesTheChosenRecordsWithTheirCalls()
		{
			string Folder = Files.NewFolder();
			ISyvonixList List = Lists.Make(Folder);
			// One call for record 2 (Bob, age 41) and two for record 3 (Cid, age 30); only Cid is
			// chosen by Age=30.
			Lists.Execute(List, "INSERT INTO AskAppel (AskInterview, AskEtat) VALUES (2, 3)");
			Lists.Execute(List, "INSERT INTO AskAppel (AskInterview, AskEtat) VALUES (3, 4)");
			Lists.Execute(List, "INSERT INTO AskAppel (AskInterview, AskEtat) VALUES (3, 5)");

			Assert.True(List.Export(Folder + "older.lst", new ArrayList { "Name" }, "SELECT * FROM AskListe WHERE Age=30", "SELECT Count(*) AS CountOfRecord FROM AskListe WHERE Age=30", true, false), "" + List.LastException);

			ISyvonixList Exported = ListFactory.GetList(Folder + "older.lst");
			Assert.Equal("Ann,Cid", Lists.Column(Exported, "Name"));
			// The exported records are numbered anew, so Cid's record 3 becomes 2.
			Assert.Equal("1,2", Lists.Column(Exported, ListFactory.FIELD_LIST_ID));
			// Neither the AskOldAskInterview field nor the temporary call table is left in the
			// exported list.
			Assert.False(Exported.Database[ListFactory.LIST_TABLE_NAME].Fields.ContainsKey("AskOldAskInterview"));
			Assert.False(Exported.Database.ContainsKey(ListFactory.TEMPORARY_CALL_TABLE_NAME));
			DataTable Calls = new DataTable();
			Calls.Load(QueryFactory.GetQuery(Files.Cs(Folder + "older.lst")).GetReader("SELECT AskInterview, AskEtat FROM AskAppel ORDER BY AskEtat"));
			// Both of Cid's calls, states 4 and 5, now point to its new id 2, and Bob's call with
			// state 3 is not copied.
			Assert.Equal(new object[] { 2, 4, 2, 5 }, new object[] { Calls.Rows[0][0], Calls.Rows[0][1], Calls.Rows[1][0], Calls.Rows[1][1] });
			Assert.Equal(2, Calls.Rows.Count);
		}

		[Fact]
		public void ExportToAccessMakesATableOfTheChosenFields()
		{
			string Folder = Files.NewFolder();
			ISyvonixList List = Lists.Make(Folder);

			Assert.True(List.Export(Folder + "people.mdb", GetFields(), SELECT_ALL, COUNT_ALL, false, false), "" + List.LastException);

			Query Output = QueryFactory.GetQuery(Files.Cs(Folder + "people.mdb"));
			// Only the five chosen fields become columns.
			Assert.Equal(5, Output.GetFields(ListFactory.LIST_TABLE_NAME).Count);
			DataTable Rows = new DataTable();
			Rows.Load(Output.GetReader("SELECT * FROM AskListe"));
			Assert.Equal(3, Rows.Rows.Count);
			// Bob's row: AskPriority comes back as the double 1.0 and the flag as false.
			Assert.Equal(new object[] { "0698765432", "Bob", 41, 1.0, false }, Rows.Rows[1].ItemArray);
		}

		[Fact]
		public void ExportToExcelWritesAWorksheetOfTheRecords()
		{
			string Folder = Files.NewFolder();
			ISyvonixList List = Lists.Make(Folder);
			// Every record gets the same time, so the sixth column can be checked as a date cell.
			Lists.Execute(List, "UPDATE AskListe SET AskAppTime='2026-03-04 10:30:00'");
			ArrayList Fields = GetFields();
			Fields.Add("AskAppTime");

			Assert.True(List.Export(Folder + "people.xls", Fields, SELECT_ALL, COUNT_ALL, false, false), "" + List.LastException);

			using (FileStream Stream = File.OpenRead(Folder + "people.xls"))
			{
				ISheet Sheet = new HSSFWorkbook(Stream).GetSheet(ListFactory.LIST_TABLE_NAME);
				// NPOI counts rows and cells from 0: row 0 is the header and row 3 is Cid's
				// record.
				Assert.Equal("AskTelephone", Sheet.GetRow(0).GetCell(0).StringCellValue);
				Assert.Equal("Cid", Sheet.GetRow(3).GetCell(1).StringCellValue);
				Assert.Equal(30.0, Sheet.GetRow(3).GetCell(2).NumericCellValue);
				Assert.Equal(1.0, Sheet.GetRow(3).GetCell(3).NumericCellValue);
				// The yes/no flag is written as the text cell False, not as a boolean.
				Assert.Equal("False", Sheet.GetRow(3).GetCell(4).StringCellValue);
				Assert.Equal(new DateTime(2026, 3, 4, 10, 30, 0), Sheet.GetRow(3).GetCell(5).DateCellValue);
			}
		}

		[Fact]
		public void ExportToAnotherExtensionFails()
		{
			string Folder = Files.NewFolder();
			ISyvonixList List = Lists.Make(Folder);

			Assert.False(List.Export(Folder + "people.txt", GetFields(), SELECT_ALL, COUNT_ALL, false, false));
			// Export reports the rejected extension through LastException.
			Assert.Equal("Incorrect file extension", List.LastException.Message);
		}
	}
}
