/*
 * Tests the structure objects of DbObjectFactory. A database structure written with ToXml and read
 * back keeps its tables, field order, types, auto-increment flag, index names and nullability.
 * CreateDatabase builds every index, and the create, index, drop, insert and update queries come
 * out as exact Jet SQL strings. QueryFactory.CreateDatabase replaces a file that is not a
 * database. GetPeople supplies one field of each of the six types.
 */
using System;
using System.IO;
using System.Xml;
using ElneFen.SyvonixDAL;
using Xunit;

namespace ElneFen.Tests
{
	public class DbObjectFactoryTests
	{
		/// <summary>
		/// A table of every field type, with an auto-increment id and an index
		/// </summary>
		private static IDbTable GetPeople()
		{
			IDbTable People = DbObjectFactory.GetTable("People");
			People.Fields.Add(DbObjectFactory.GetField("Id", eFieldType.LONG));
			// Id is the counter and the only indexed field, so the create query writes it with
			// AUTOINCREMENT alone and the index query has one statement.
			People.Fields["Id"].IsAutoIncrement = true;
			People.Fields["Id"].IndexName = "PRIMARYKEY";
			People.Fields.Add(DbObjectFactory.GetField("Name", eFieldType.TEXT));
			People.Fields.Add(DbObjectFactory.GetField("Notes", eFieldType.MEMO));
			People.Fields.Add(DbObjectFactory.GetField("Born", eFieldType.DATE));
			People.Fields.Add(DbObjectFactory.GetField("Score", eFieldType.DOUBLE));
			People.Fields.Add(DbObjectFactory.GetField("Active", eFieldType.BOOLEAN));
			return People;
		}

		[Fact]
		public void AStructureReadBackFromItsXmlKeepsTablesAndFields()
		{
			IDbDatabase Database = DbObjectFactory.GetDatabaseStructure();
			Database.Add(GetPeople());
			// Only Notes is made nullable, so the read-back must keep true there and false on
			// Name.
			Database["People"].Fields["Notes"].Nullable = true;
			// A table with no fields must still survive the round trip and count toward the 2.
			Database.Add(DbObjectFactory.GetTable("Calls"));
			XmlDocument Document = new XmlDocument();
			Document.LoadXml(Database.ToXml());

			IDbDatabase Read = DbObjectFactory.GetDatabaseStructure(Document.DocumentElement);

			Assert.Equal(2, Read.Count);
			Assert.True(Read.ContainsKey("Calls"));
			IDbFieldCollection Fields = Read["People"].Fields;
			string Names = string.Empty;
			foreach (IDbField Field in Fields)
				Names += Field.Name + ",";
			Assert.Equal("Id,Name,Notes,Born,Score,Active,", Names);
			Assert.Equal(new[] { eFieldType.LONG, eFieldType.TEXT, eFieldType.MEMO, eFieldType.DATE, eFieldType.DOUBLE, eFieldType.BOOLEAN },
				new[] { Fields[0].Type, Fields[1].Type, Fields[2].Type, Fields[3].Type, Fields[4].Type, Fields[5].Type });
			Assert.True(Fields["Id"].IsAutoIncrement);
			Assert.Equal("PRIMARYKEY", Fields["Id"].IndexName);
			Assert.False(Fields["Name"].IsAutoIncrement);
			// A field without an index reads back with an empty IndexName, not null.
			Assert.Equal(string.Empty, Fields["Name"].IndexName);
			Assert.True(Fields["Notes"].Nullable);
			Assert.False(Fields["Name"].Nullable);
		}

		[Fact]
		public void CreateDatabaseMakesEveryIndexOfATable()
		{
			string FileName = Files.NewFolder() + "people.mdb";
			IDbDatabase Database = DbObjectFactory.GetDatabaseStructure();
			Database.Add(GetPeople());
			// A second index besides PRIMARYKEY, so the check shows every index is made and not
			// only the first.
			Database["People"].Fields["Name"].IndexName = "NAMES";

			Assert.True(Database.CreateDatabase(FileName), "" + Database.LastException);

			// an index of that name is there already
			Assert.False(QueryFactory.GetQuery(Files.Cs(FileName)).Execute("CREATE INDEX [NAMES] ON [People](Notes)"));
		}

		[Fact]
		public void TheCreateQueriesAreJetSql()
		{
			IDbTable People = GetPeople();

			// TEXT is sized 255, BOOLEAN is written BIT, and each field but the last is followed
			// by a space before its comma.
			Assert.Equal("CREATE TABLE [People]([Id] AUTOINCREMENT ,[Name] TEXT(255) ,[Notes] MEMO ,[Born] DATE ,[Score] DOUBLE ,[Active] BIT);", People.GetCreateQuery());
			Assert.Equal("CREATE INDEX [PRIMARYKEY] ON [People](Id)", People.GetCreateIndexQuery());
			// A table with no indexed field gives an empty string rather than a statement.
			Assert.Equal(string.Empty, DbObjectFactory.GetTable("Calls").GetCreateIndexQuery());
			Assert.Equal("DROP TABLE [People];", People.GetDropQuery());
		}

		[Fact]
		public void TheInsertAndUpdateQueriesFormatEachValue()
		{
			IDbFieldCollection Fields = GetPeople().Fields;
			Fields["Id"].Value = 7;
			Fields["Name"].Value = "O'Brien";
			// An empty string in the DOUBLE field is written as 0.
			Fields["Score"].Value = string.Empty;
			Fields["Active"].Value = true;
			Fields["Notes"].Nullable = true;

			// Id, the counter, is left out; the quote in O'Brien is doubled, unset Notes and Born
			// give null, and true is written -1.
			Assert.Equal("INSERT INTO [People] ([Name],[Notes],[Born],[Score],[Active]) VALUES ( 'O''Brien',null,null,0,-1)", Query.GetInsertQuery("People", Fields));

			Fields["Active"].Value = false;
			// With Notes no longer nullable its unset value becomes '' while the unset date stays
			// null, and false is written 0.
			Fields["Notes"].Nullable = false;
			Assert.Equal("UPDATE [People] SET [Name]='O''Brien',[Notes]='',[Born]=null,[Score]=0,[Active]=0 WHERE Id=7", Query.GetUpdateQuery("People", Fields, "WHERE Id=7"));
		}

		[Fact]
		public void CreateDatabaseMakesANewFileInPlaceOfAnOldOne()
		{
			string FileName = Files.NewFolder() + "new.mdb";
			// Text that is not a database, so CreateDatabase must replace the file instead of
			// opening it.
			File.WriteAllText(FileName, "not a database");

			Assert.True(QueryFactory.CreateDatabase(FileName));

			Query Query = QueryFactory.GetQuery(Files.Cs(FileName));
			Assert.True(Query.Execute("CREATE TABLE [T]([A] LONG)"));
			// The new file holds just the one table made here.
			Assert.Equal(new[] { "T" }, Query.GetTables());
		}
	}
}
