/*
 * Exercises the list API end to end. Each test makes a fresh folder, builds an Access input or a
 * list through the Lists helpers, calls one ISyvonixList operation and reads the outcome back
 * through GetRecords, often as one comma-joined column. A failing operation returns false and
 * leaves its cause in LastException, so most assertions on a call pass that exception as their
 * message. Most tests start from the three-row list made by Lists.Make, where Ann, Bob and Cid get
 * ids 1 to 3 and Ann and Cid share Age 30.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using ElneFen.SyvonixDAL;
using Xunit;

namespace ElneFen.Tests
{
	public class ListTests
	{
		[Fact]
		public void CreateNewImportsTheRowsOfAnInputTable()
		{
			string Folder = Files.NewFolder();
			ISyvonixList List = ListFactory.GetList();
			int LastPercentage = 0;
			// The handler keeps only the latest percentage, so the check below shows that the last
			// report was 100, not that every step was seen.
			List.Progress += (sender, e) => LastPercentage = e.Percentage;

			// The input columns Phone and Mail feed the list's telephone and email fields, and
			// Name and Age are imported as list columns.
			Assert.True(List.CreateNew(Folder + "people.lst", Files.Cs(Lists.MakeInput(Folder)), "People",
				new ArrayList { "Name", "Age" }, null, "Phone", "Mail", true), "" + List.LastException);

			Assert.Equal(100, LastPercentage);
			ISyvonixList Opened = ListFactory.GetList(Folder + "people.lst");
			// Ann's input number is 612345678. The expected 0612345678 shows a leading zero added
			// to the nine-digit numbers, while Bob's ten-digit number is kept as it is.
			Assert.Equal("0612345678,0698765432,0611111111", Lists.Column(Opened, ListFactory.FIELD_TELEPHONE));
			Assert.Equal("ann@example.org,bob@example.org,cid@example.org", Lists.Column(Opened, ListFactory.FIELD_EMAIL));
			Assert.Equal("Ann,Bob,Cid", Lists.Column(Opened, "Name"));
			// Every imported row gets AskPriority 1 although the input has no such column.
			Assert.Equal("1,1,1", Lists.Column(Opened, "AskPriority"));
		}

		[Fact]
		public void CreateNewFromAnEmptyTableFails()
		{
			string Folder = Files.NewFolder();
			string Input = Lists.MakeInput(Folder);
			// Adds a table with a column but no rows to the same input file, so CreateNew has
			// nothing to count.
			QueryFactory.GetQuery(Files.Cs(Input)).Execute("CREATE TABLE [Nobody]([Name] TEXT(50))");
			ISyvonixList List = ListFactory.GetList();

			Assert.False(List.CreateNew(Folder + "nobody.lst", Files.Cs(Input), "Nobody", new ArrayList { "Name" }, null, "Name", string.Empty, false));
			// An empty source makes CreateNew return false with this message, and no exception
			// escapes the call.
			Assert.Equal("Cannot obtain the number of record", List.LastException.Message);
		}

		[Fact]
		public void AnOpenedListHoldsItsTablesAndRecords()
		{
			ISyvonixList List = Lists.Make(Files.NewFolder());

			// The list table holds the imported columns next to the list's own Ask fields, each
			// mapped to an eFieldType. The call table is checked only for its AskEtat column.
			IDbFieldCollection Fields = List.Database[ListFactory.LIST_TABLE_NAME].Fields;
			Assert.Equal(eFieldType.LONG, Fields[ListFactory.FIELD_LIST_ID].Type);
			Assert.Equal(eFieldType.TEXT, Fields["Name"].Type);
			Assert.Equal(eFieldType.MEMO, Fields["AskAppMessage"].Type);
			Assert.Equal(eFieldType.DATE, Fields["AskAppTime"].Type);
			Assert.Equal(eFieldType.DOUBLE, Fields["AskPriority"].Type);
			Assert.Equal(eFieldType.BOOLEAN, Fields["AskCallNow"].Type);
			Assert.True(List.Database[ListFactory.CALL_TABLE_NAME].Fields.ContainsKey("AskEtat"));

			DataTable Records = List.GetRecords();
			Assert.Equal(3, Records.Rows.Count);
			// Rows come back in id order, and AskQuotaReached starts false for imported rows.
			Assert.Equal(new object[] { 1, "Ann", 30, false }, new object[] { Records.Rows[0][ListFactory.FIELD_LIST_ID], Records.Rows[0]["Name"], Records.Rows[0]["Age"], Records.Rows[0]["AskQuotaReached"] });
		}

		[Fact]
		public void MergeListAppendsRowsThroughTheColumnLinks()
		{
			string Folder = Files.NewFolder();
			ISyvonixList List = Lists.Make(Folder);
			// The merge source is a separate Access file whose column names differ from the
			// list's.
			string Other = Folder + "other.mdb";
			Query Input = Files.NewDatabase(Other);
			Input.Execute("CREATE TABLE [Contacts]([FullName] TEXT(50), [Tel] TEXT(20))");
			Input.Execute("INSERT INTO [Contacts] VALUES ('Dan', '622222222')");
			// Each key is a list column and its value is the source column that feeds it.
			Hashtable Links = new Hashtable();
			Links.Add("Name", "FullName");
			Links.Add(ListFactory.FIELD_TELEPHONE, "Tel");

			Assert.True(List.MergeList(Files.Cs(Other), "Contacts", Links, true), "" + List.LastException);

			// The merged row is appended after Cid. Its Tel value 622222222 gains the same leading
			// zero as an import.
			Assert.Equal("Ann,Bob,Cid,Dan", Lists.Column(List, "Name"));
			Assert.Equal("0612345678,0698765432,0611111111,0622222222", Lists.Column(List, ListFactory.FIELD_TELEPHONE));
		}

		[Fact]
		public void FieldsAreAddedRemovedAndRenamed()
		{
			string Folder = Files.NewFolder();
			ISyvonixList List = Lists.Make(Folder);
			IDbFieldCollection Region = DbObjectFactory.GetFieldCollection();
			Region.Add(DbObjectFactory.GetField("Region", eFieldType.TEXT));
			Hashtable Names = new Hashtable();
			Names.Add("Name", "FullName");

			Assert.True(List.AddFields(Region), "" + List.LastException);
			Assert.True(List.RemoveFields(new ArrayList { "Age" }), "" + List.LastException);
			Assert.True(List.RenameFields(Names), "" + List.LastException);

			// Reopening the file from disk shows that all three changes were saved, not just held
			// in the List object.
			IDbFieldCollection Fields = ListFactory.GetList(Folder + "people.lst").Database[ListFactory.LIST_TABLE_NAME].Fields;
			Assert.Equal(eFieldType.TEXT, Fields["Region"].Type);
			Assert.False(Fields.ContainsKey("Age"));
			Assert.False(Fields.ContainsKey("Name"));
			// The original List object also reads the renamed column, so it sees the change.
			Assert.Equal("Ann,Bob,Cid", Lists.Column(List, "FullName"));
		}

		[Fact]
		public void RenamingAMissingFieldFails()
		{
			ISyvonixList List = Lists.Make(Files.NewFolder());
			Hashtable Names = new Hashtable();
			Names.Add("Nickname", "Alias");

			// Nickname is not a column of the list, so the rename returns false instead of
			// throwing.
			Assert.False(List.RenameFields(Names));
			Assert.NotNull(List.LastException);
		}

		[Fact]
		public void SearchDuplicatesGivesEveryDuplicatedRow()
		{
			ISyvonixList List = Lists.Make(Files.NewFolder());

			// Only Ann and Cid share Age 30, so two rows come back. Bob's 41 is unique and is left
			// out.
			DataTable Duplicates = List.SearchDuplicates(new ArrayList { "Age" });

			Assert.Equal(2, Duplicates.Rows.Count);
			Assert.Equal(30, Duplicates.Rows[0]["Age"]);
			Assert.Equal(30, Duplicates.Rows[1]["Age"]);
		}

		/// <summary>
		/// Ann and Cid are duplicates on Age. KeepFirstItem drops the later row, Cid, leaving
		/// Ann,Bob. KeepLastItem drops Ann, leaving Bob,Cid.
		/// </summary>
		[Theory]
		[InlineData(eRemoveDuplicatesRules.KeepFirstItem, "Ann,Bob")]
		[InlineData(eRemoveDuplicatesRules.KeepLastItem, "Bob,Cid")]
		public void RemoveDuplicatesKeepsOneItemByTheRule(eRemoveDuplicatesRules Rule, string Kept)
		{
			ISyvonixList List = Lists.Make(Files.NewFolder());

			Assert.True(List.RemoveDuplicates(new ArrayList { "Age" }, Rule), "" + List.LastException);

			Assert.Equal(Kept, Lists.Column(List, "Name"));
		}

		/// <summary>
		/// A record of a list: its id, when it is given, and its name
		/// </summary>
		private static IDbFieldCollection GetRecord(int Id, string Name)
		{
			IDbFieldCollection Record = DbObjectFactory.GetFieldCollection();
			// With Id 0 the id field is left out, so the database assigns the next id on
			// AddRecord. A non-zero Id adds the id field marked auto-increment with that value,
			// which the updates below use to pick the row.
			if (Id != 0)
			{
				Record.Add(DbObjectFactory.GetField(ListFactory.FIELD_LIST_ID, eFieldType.LONG));
				Record[ListFactory.FIELD_LIST_ID].IsAutoIncrement = true;
				Record[ListFactory.FIELD_LIST_ID].Value = Id;
			}
			Record.Add(DbObjectFactory.GetField("Name", eFieldType.TEXT));
			Record["Name"].Value = Name;
			// This field is added with no value. The test expects the column to stay empty after
			// every insert and update.
			Record.Add(DbObjectFactory.GetField(ListFactory.FIELD_LAST_TELEPHONY_RESULT, eFieldType.LONG));
			return Record;
		}

		[Fact]
		public void RecordsAreAddedUpdatedAndDeleted()
		{
			ISyvonixList List = Lists.Make(Files.NewFolder());

			// The new rows get ids 4, 5 and 6, after the three imported rows.
			Assert.True(List.AddRecord(GetRecord(0, "Dan")), "" + List.LastException);
			Assert.True(List.AddRecord(new ArrayList { GetRecord(0, "Eve"), GetRecord(0, "Fay") }), "" + List.LastException);
			Assert.True(List.UpdateRecord(GetRecord(1, "Annie")), "" + List.LastException);
			Assert.True(List.UpdateRecord(new ArrayList { GetRecord(2, "Bobby"), GetRecord(3, "Cyd") }), "" + List.LastException);
			Assert.Equal("Annie,Bobby,Cyd,Dan,Eve,Fay", Lists.Column(List, "Name"));
			Assert.Equal(",,,,,", Lists.Column(List, ListFactory.FIELD_LAST_TELEPHONY_RESULT));

			// Deleting id 2 removes Bobby, and ids 4 and 6 remove Dan and Fay, which leaves
			// Annie,Cyd,Eve.
			Assert.True(List.DeleteRecord(2), "" + List.LastException);
			Assert.True(List.DeleteRecord(new ArrayList { 4, 6 }), "" + List.LastException);
			Assert.Equal("Annie,Cyd,Eve", Lists.Column(List, "Name"));
		}

		[Fact]
		public void TheReportCountsTheLastResults()
		{
			ISyvonixList List = Lists.Make(Files.NewFolder());
			// Rows 1 and 2 get telephony result 2, with their own ids 1 and 2 as sub-results. Row
			// 3 gets only web result 1004.
			Lists.Execute(List, "UPDATE AskListe SET AskLastTelephonyResult=2, AskLastTelephonySubResult=AskInterview WHERE AskInterview<3");
			Lists.Execute(List, "UPDATE AskListe SET AskLastWebResult=1004 WHERE AskInterview=3");

			ICallStates Report = List.GetReport();

			// There are four states, with telephony before web. Telephony -1 counts row 3, which
			// has no telephony result, and Busy counts rows 1 and 2. Web -1 counts rows 1 and 2,
			// and 1004 counts row 3.
			Assert.Equal(4, Report.Count);
			Assert.Equal(new object[] { eStateType.Telephony, -1, "Never call", 1 }, new object[] { Report[0].Type, Report[0].StateCode, Report[0].Name, Report[0].ReportCount });
			Assert.Equal(new object[] { eStateType.Telephony, 2, "Busy", 2 }, new object[] { Report[1].Type, Report[1].StateCode, Report[1].Name, Report[1].ReportCount });
			Assert.Equal(new object[] { eStateType.Web, -1, "Never connected", 2 }, new object[] { Report[2].Type, Report[2].StateCode, Report[2].Name, Report[2].ReportCount });
			Assert.Equal(new object[] { eStateType.Web, 1004, "Finished without saving", 1 }, new object[] { Report[3].Type, Report[3].StateCode, Report[3].Name, Report[3].ReportCount });
			// Busy splits by sub-result into codes 1 and 2 with one row each. A web state has no
			// sub-states and returns null.
			ICallSubStates SubStates = Report[1].GetSubStates();
			Assert.Equal(2, SubStates.Count);
			Assert.Equal(new[] { 1, 1, 2, 1 }, new[] { SubStates[0].SubStateCode, SubStates[0].ReportCount, SubStates[1].SubStateCode, SubStates[1].ReportCount });
			Assert.Null(Report[3].GetSubStates());
		}

		[Fact]
		public void TheReportGivesAResultOutsideTheStatesUnderItsCode()
		{
			ISyvonixList List = Lists.Make(Files.NewFolder());
			// Codes 99 and 1099 match no named state, so each is reported under its code as its
			// name, counting all three rows.
			Lists.Execute(List, "UPDATE AskListe SET AskLastTelephonyResult=99, AskLastWebResult=1099");

			ICallStates Report = List.GetReport();

			Assert.Equal(2, Report.Count);
			Assert.Equal(new object[] { eStateType.Telephony, 99, "99", 3 }, new object[] { Report[0].Type, Report[0].StateCode, Report[0].Name, Report[0].ReportCount });
			Assert.Equal(new object[] { eStateType.Web, 1099, "1099", 3 }, new object[] { Report[1].Type, Report[1].StateCode, Report[1].Name, Report[1].ReportCount });
		}

		[Fact]
		public void CleanResetsTheResultsAndDeletesTheCalls()
		{
			ISyvonixList List = Lists.Make(Files.NewFolder());
			// The value -1 is Access's true for AskQuotaReached.
			Lists.Execute(List, "UPDATE AskListe SET AskLastTelephonyResult=2, AskLastWebResult=1004, AskPriority=5, AskQuotaReached=-1");
			Lists.Execute(List, "INSERT INTO AskAppel (AskInterview, AskEtat) VALUES (1, 2)");

			// Clean resets the results, priority and quota flag of every row, keeps imported data
			// such as the phone numbers, and empties AskAppel.
			Assert.True(List.Clean(), "" + List.LastException);

			Assert.Equal(",,", Lists.Column(List, ListFactory.FIELD_LAST_TELEPHONY_RESULT));
			Assert.Equal(",,", Lists.Column(List, ListFactory.FIELD_LAST_WEB_RESULT));
			Assert.Equal("1,1,1", Lists.Column(List, "AskPriority"));
			Assert.Equal("False,False,False", Lists.Column(List, "AskQuotaReached"));
			Assert.Equal("0612345678,0698765432,0611111111", Lists.Column(List, ListFactory.FIELD_TELEPHONE));
			// The calls are counted through a separate query on the list file.
			IDataReader Calls = QueryFactory.GetQuery(Files.Cs(List.FileName)).GetReader("SELECT Count(*) AS N FROM AskAppel");
			Calls.Read();
			Assert.Equal(0, Calls["N"]);
		}
	}
}
