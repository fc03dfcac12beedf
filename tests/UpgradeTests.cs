/*
 * Builds a list file in the old format by hand and checks that UpgradeListFormat writes a
 * converted copy. The copy has the new field names and renumbered ids, and its call rows are moved
 * to the new ids. The old field values and an extra Region column carry over.
 */
using System.Data;
using ElneFen.SyvonixDAL;
using Xunit;

namespace ElneFen.Tests
{
	public class UpgradeTests
	{
		/// <summary>
		/// A list of the old format: old field names, ids 10 and 20, three calls
		/// </summary>
		private static ISyvonixList MakeOldList(string Folder)
		{
			string FileName = Folder + "old.lst";
			Query Old = Files.NewDatabase(FileName);
			// These are the old field names, plus a Region column that the list format does not
			// define.
			Old.Execute("CREATE TABLE [AskListe]([AskInterview] AUTOINCREMENT, [AskTelephone] TEXT(255), [AskEmail] TEXT(255), [AskDateRappel] DATE, [AskMessage] MEMO, [AskImportance] LONG, [AskCallbackNow] BIT, [AskLastState] LONG, [AskLastSubState] LONG, [AskSurveyInterviewId] LONG, [Region] TEXT(255))");
			Old.Execute("CREATE TABLE [AskAppel]([AskInterview] LONG, [AskHeureAppel] DATE, [AgentId] LONG, [AskEtat] LONG)");
			Old.Execute("INSERT INTO AskListe VALUES (10, '0611111111', 'a@example.org', '2026-01-02 09:00:00', 'Call after 6', 2, -1, 9, 1, 55, 'North')");
			Old.Execute("INSERT INTO AskListe VALUES (20, '0622222222', 'b@example.org', null, null, null, 0, 3, null, null, 'South')");
			Old.Execute("INSERT INTO AskAppel VALUES (10, '2026-01-01 10:00:00', 7, 2)");
			Old.Execute("INSERT INTO AskAppel VALUES (10, '2026-01-01 11:00:00', 7, 9)");
			Old.Execute("INSERT INTO AskAppel VALUES (20, '2026-01-01 12:00:00', 8, 3)");
			// Drops the cached query for this file before the file is opened as a list.
			QueryFactory.RemoveCacheQuery(Files.Cs(FileName));
			return ListFactory.GetList(FileName);
		}

		[Fact]
		public void AnOldListIsUpgradedToTheNewFieldsWithItsCalls()
		{
			string Folder = Files.NewFolder();
			ISyvonixList Old = MakeOldList(Folder);
			// The old field names make IsUpToDate false.
			Assert.False(Old.IsUpToDate());

			ISyvonixList Converted = Old.UpgradeListFormat();

			Assert.NotNull(Converted);
			// The copy is written beside the old file with " (Converted)" added to its name.
			Assert.Equal(Folder + "old (Converted).lst", Converted.FileName);
			Assert.True(Converted.IsUpToDate());
			Assert.False(Converted.Database[ListFactory.LIST_TABLE_NAME].Fields.ContainsKey("AskMessage"));
			DataRow Row = Converted.GetRecords().Rows[0];
			// Id 10 becomes 1 and AskMessage becomes AskAppMessage. AskImportance 2 becomes
			// AskAppImportance, and the -1 in AskCallbackNow becomes true in AskCallNow.
			// AskLastState 9 and sub-state 1 become the telephony result and sub-result, survey id
			// 55 moves to AskSurveyIntvwId, and Region is kept.
			Assert.Equal(new object[] { 1, "0611111111", "Call after 6", 2, true, 9, 1, 55, "North" },
				new object[] { Row["AskInterview"], Row["AskTelephone"], Row["AskAppMessage"], Row["AskAppImportance"], Row["AskCallNow"], Row["AskLastTelephonyResult"], Row["AskLastTelephonySubResult"], Row["AskSurveyIntvwId"], Row["Region"] });
			Assert.Equal(new System.DateTime(2026, 1, 2, 9, 0, 0), Row["AskAppTime"]);
			Assert.Equal("South", Converted.GetRecords().Rows[1]["Region"]);

			DataTable Calls = new DataTable();
			Calls.Load(QueryFactory.GetQuery(Files.Cs(Converted.FileName)).GetReader("SELECT AskInterview, AskEtat FROM AskAppel ORDER BY AskHeureAppel"));
			// In time order, the two calls of old id 10 now point to 1 and the call of 20 points
			// to 2. Their states 2, 9 and 3 are unchanged.
			Assert.Equal(new object[] { 1, 2, 1, 9, 2, 3 }, new object[] { Calls.Rows[0][0], Calls.Rows[0][1], Calls.Rows[1][0], Calls.Rows[1][1], Calls.Rows[2][0], Calls.Rows[2][1] });
		}
	}
}
