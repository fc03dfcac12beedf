/*
 * Tests the Query wrapper and the copying of a database structure on a throwaway Access file.
 * MakeDatabase creates People, with an auto-increment Id and one column of each field type, and
 * Calls, both indexed on Id. The tests then check how the schema is read, the id an insert
 * returns, all-or-nothing transactions, and rebuilding a database from the structure read from
 * another.
 */
using System.Data;
using ElneFen.SyvonixDAL;
using Xunit;

namespace ElneFen.Tests
{
	public class QueryTests
	{
		private static Query MakeDatabase(string FileName)
		{
			Query Query = Files.NewDatabase(FileName);
			Query.Execute("CREATE TABLE [People]([Id] AUTOINCREMENT, [Name] TEXT(50), [Notes] MEMO, [Born] DATE, [Score] DOUBLE, [Active] BIT)");
			Query.Execute("CREATE INDEX [PRIMARYKEY] ON [People](Id)");
			Query.Execute("CREATE TABLE [Calls]([Id] LONG)");
			Query.Execute("CREATE INDEX [PRIMARYKEY] ON [Calls](Id)");
			return Query;
		}

		[Fact]
		public void TablesAndFieldsAreReadFromTheSchema()
		{
			Query Query = MakeDatabase(Files.NewFolder() + "people.mdb");

			// Tables are expected in the order they were created.
			Assert.Equal(new[] { "People", "Calls" }, Query.GetTables());
			IDbFieldCollection Fields = Query.GetFields("People");
			Assert.Equal(new[] { "Id", "Name", "Notes", "Born", "Score", "Active" },
				new[] { Fields[0].Name, Fields[1].Name, Fields[2].Name, Fields[3].Name, Fields[4].Name, Fields[5].Name });
			// Each Access type maps to one eFieldType: AUTOINCREMENT to LONG and BIT to BOOLEAN.
			Assert.Equal(new[] { eFieldType.LONG, eFieldType.TEXT, eFieldType.MEMO, eFieldType.DATE, eFieldType.DOUBLE, eFieldType.BOOLEAN },
				new[] { Fields[0].Type, Fields[1].Type, Fields[2].Type, Fields[3].Type, Fields[4].Type, Fields[5].Type });
		}

		[Fact]
		public void AnInsertGivesItsNewId()
		{
			Query Query = MakeDatabase(Files.NewFolder() + "people.mdb");
			int Id = 0;

			// Passing the table and its id column makes Execute put the new row's id into Id: 1
			// for Ann, then 2 for Bob.
			Assert.True(Query.Execute("INSERT INTO [People]([Name]) VALUES ('Ann')", ref Id, "People", "Id"));
			Assert.Equal(1, Id);
			Assert.True(Query.Execute("INSERT INTO [People]([Name]) VALUES ('Bob')", ref Id, "People", "Id"));
			Assert.Equal(2, Id);
		}

		[Fact]
		public void ATransactionRunsEveryQueryOrNoneWhenOneFails()
		{
			Query Query = MakeDatabase(Files.NewFolder() + "people.mdb");
			QueryTransaction Transaction = new QueryTransaction();
			Transaction.Add("INSERT INTO [People]([Name], [Score], [Active]) VALUES ('Ann', 2.5, -1)");
			// The missing table makes this second query fail.
			Transaction.Add("INSERT INTO [Nobody]([Name]) VALUES ('Bob')");
			Transaction.Add("INSERT INTO [People]([Name]) VALUES ('Cid')");

			Assert.False(Query.Execute(Transaction));

			// The failing SQL is kept under "query" in LastException.Data. No row from the first
			// insert remains, so the whole transaction was undone.
			Assert.Equal("INSERT INTO [Nobody]([Name]) VALUES ('Bob')", Query.LastException.Data["query"]);
			Assert.False(Query.GetReader("SELECT * FROM People").Read());

			Transaction.RemoveAt(1);
			// With the bad query removed, both inserts run. The test expects Ann at id 1 and the
			// -1 stored in Active to read back as true.
			Assert.True(Query.Execute(Transaction), "" + Query.LastException);
			IDataReader Reader = Query.GetReader("SELECT * FROM People");
			Assert.True(Reader.Read());
			Assert.Equal(new object[] { 1, "Ann", 2.5, true }, new object[] { Reader["Id"], Reader["Name"], Reader["Score"], Reader["Active"] });
			Assert.True(Reader.Read());
			Assert.Equal("Cid", Reader["Name"]);
			Assert.False(Reader.Read());
		}

		[Fact]
		public void TheStructureOfADatabaseMakesAnother()
		{
			string Folder = Files.NewFolder();
			MakeDatabase(Folder + "people.mdb");
			// The structure read from the file holds its two tables. CreateDatabase rebuilds them
			// in a new file with the same field types.
			IDbDatabase Structure = DbObjectFactory.GetDatabaseStructure(Files.Cs(Folder + "people.mdb"));
			Assert.Equal(2, Structure.Count);

			Assert.True(Structure.CreateDatabase(Folder + "copy.mdb"), "" + Structure.LastException);

			Query Copy = QueryFactory.GetQuery(Files.Cs(Folder + "copy.mdb"));
			Assert.Equal(new[] { "People", "Calls" }, Copy.GetTables());
			Assert.Equal(eFieldType.BOOLEAN, Copy.GetFields("People")["Active"].Type);
		}
	}
}
