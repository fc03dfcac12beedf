/*
 * Creates a small Access table of people, builds a list file from it, reopens that file to add one
 * record, then prints the records and the call report and exports the list to CSV. Each library
 * call that can fail returns false or null. In that case Fail prints the list's LastException and
 * the program exits with code 1. The steps must run in this order because each one reads the list
 * file that the earlier steps wrote.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using ElneFen.SyvonixDAL;

namespace ElneFen.Example
{
	/// <summary>
	/// Uses the library as a front end would: makes an input database, creates a list from it, adds a record,
	/// prints the records and the call report, exports the list to CSV and closes it.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			// Exactly one argument, the working folder, is accepted; anything else exits with code
			// 2.
			if (args.Length != 1)
			{
				Console.WriteLine("Usage: Example.exe FOLDER");
				return 2;
			}
			// The trailing separator lets later concatenations such as Folder + "input.mdb" form
			// valid paths.
			string Folder = Path.GetFullPath(args[0]) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(Folder);

			// a small input Access database
			string InputConnection = string.Format(Query.ACCESS_CNX, Folder + "input.mdb");
			QueryFactory.CreateDatabase(Folder + "input.mdb");
			Query Input = QueryFactory.GetQuery(InputConnection);
			Input.Execute("CREATE TABLE [People]([Name] TEXT(50), [Phone] TEXT(20), [Mail] TEXT(100))");
			Input.Execute("INSERT INTO [People] VALUES ('Ann', '612345678', 'ann@example.org')");
			Input.Execute("INSERT INTO [People] VALUES ('Bob', '698765432', 'bob@example.org')");

			Console.WriteLine("Creating the list...");
			ISyvonixList List = ListFactory.GetList();
			List.Progress += (sender, e) => Console.WriteLine("{0,3}% {1}", e.Percentage, e.Text);
			if (!List.CreateNew(Folder + "people.lst", InputConnection, "People", new ArrayList { "Name" }, null, "Phone", "Mail", true))
				return Fail(List);

			// The list is reopened from people.lst, which replaces the object that created the
			// file; the Progress handler is not attached to this new object.
			List = ListFactory.GetList(Folder + "people.lst");
			IDbFieldCollection Record = DbObjectFactory.GetFieldCollection();
			// The record mixes the library's telephone field with the "Name" column from the
			// source table.
			Record.Add(DbObjectFactory.GetField(ListFactory.FIELD_TELEPHONE, eFieldType.TEXT));
			Record[ListFactory.FIELD_TELEPHONE].Value = "0611111111";
			Record.Add(DbObjectFactory.GetField("Name", eFieldType.TEXT));
			Record["Name"].Value = "Cid";
			if (!List.AddRecord(Record))
				return Fail(List);

			Console.WriteLine("Records:");
			DataTable Records = List.GetRecords();
			if (Records == null)
				return Fail(List);
			foreach (DataRow Row in Records.Rows)
				Console.WriteLine("  {0}  {1,-12} {2,-16} {3}", Row[ListFactory.FIELD_LIST_ID], Row[ListFactory.FIELD_TELEPHONE], Row[ListFactory.FIELD_EMAIL], Row["Name"]);

			Console.WriteLine("Report:");
			ICallStates Report = List.GetReport();
			if (Report == null)
				return Fail(List);
			foreach (ICallStateItem State in Report)
				Console.WriteLine("  {0,-9} {1,5} {2,-20} {3}", State.Type, State.StateCode, State.Name, State.ReportCount);

			ArrayList Fields = new ArrayList { ListFactory.FIELD_LIST_ID, ListFactory.FIELD_TELEPHONE, ListFactory.FIELD_EMAIL, "Name" };
			if (!List.Export(Folder + "people.csv", Fields, "SELECT * FROM AskListe ORDER BY AskInterview", "SELECT Count(*) AS CountOfRecord FROM AskListe", false, false))
				return Fail(List);
			Console.WriteLine("Exported to " + Folder + "people.csv");

			List.Close();
			return 0;
		}

		/// <summary>
		/// Prints the error the library recorded on the list, then returns exit code 1.
		/// </summary>
		static int Fail(ISyvonixList List)
		{
			Console.WriteLine("Failed: " + List.LastException);
			return 1;
		}
	}
}
