using System.Collections;
using ElneFen.SyvonixDAL;

namespace ElneFen.Tests
{
	/// <summary>
	/// Input databases and lists, made with the library's own calls
	/// </summary>
	static class Lists
	{
		/// <summary>
		/// An Access database with a table People of three rows (Ann and Cid are both 30)
		/// </summary>
		public static string MakeInput(string Folder)
		{
			// Ann's and Cid's phones lack the leading 0 that Bob's has. The list tests rely on
			// this to check how numbers are completed.
			string FileName = Folder + "input.mdb";
			Query Input = Files.NewDatabase(FileName);
			Input.Execute("CREATE TABLE [People]([Name] TEXT(50), [Phone] TEXT(20), [Mail] TEXT(100), [Age] LONG)");
			Input.Execute("INSERT INTO [People] VALUES ('Ann', '612345678', 'ann@example.org', 30)");
			Input.Execute("INSERT INTO [People] VALUES ('Bob', '0698765432', 'bob@example.org', 41)");
			Input.Execute("INSERT INTO [People] VALUES ('Cid', '611111111', 'cid@example.org', 30)");
			return FileName;
		}

		/// <summary>
		/// The list people.lst made from MakeInput with the columns Name and Age, opened
		/// </summary>
		public static ISyvonixList Make(string Folder)
		{
			// The list is reopened from the file it was written to, so tests work on the stored
			// state.
			ListFactory.GetList().CreateNew(Folder + "people.lst", Files.Cs(MakeInput(Folder)), "People",
				new ArrayList { "Name", "Age" }, null, "Phone", "Mail", true);
			return ListFactory.GetList(Folder + "people.lst");
		}

		/// <summary>
		/// Runs SQL on a list file, as the dialler that fills it would
		/// </summary>
		public static void Execute(ISyvonixList List, string Sql)
		{
			Query Query = QueryFactory.GetQuery(Files.Cs(List.FileName));
			// Throwing here stops a test at the failed statement, instead of at a later assertion
			// on stale data.
			if (!Query.Execute(Sql))
				throw Query.LastException;
		}

		/// <summary>
		/// Values of one column of every row of AskListe, in id order, joined by commas
		/// </summary>
		public static string Column(ISyvonixList List, string Name)
		{
			ArrayList Values = new ArrayList();
			foreach (System.Data.DataRow Row in List.GetRecords().Rows)
				Values.Add(Row[Name].ToString());
			return string.Join(",", (string[])Values.ToArray(typeof(string)));
		}
	}
}
