/*
 * Tests ListFactory's structure and call-states files, kept beside the library. Without
 * ListerStructure.xml the default two-table structure is returned and written, and a structure
 * file adds its fields to the defaults. A states file of version 520 gains the newer states and is
 * saved as 522, and a missing states file is written with the defaults. The state tests load the
 * file in a new application domain so it is read anew.
 */
using System;
using System.IO;
using System.Xml;
using ElneFen.SyvonixDAL;
using Xunit;

namespace ElneFen.Tests
{
	public class ListFactoryTests
	{
		[Fact]
		public void WithoutAStructureFileTheDefaultIsGivenAndWritten()
		{
			// Deleted first so a file left by another test cannot change the result.
			Files.DeleteBeside("ListerStructure.xml");

			IDbDatabase Structure = ListFactory.GetListStructure();

			Assert.Equal(2, Structure.Count);
			IDbField Id = Structure[ListFactory.LIST_TABLE_NAME].Fields[ListFactory.FIELD_LIST_ID];
			Assert.True(Id.IsAutoIncrement);
			Assert.Equal("PRIMARYKEY", Id.IndexName);
			Assert.Equal(eFieldType.TEXT, Structure[ListFactory.LIST_TABLE_NAME].Fields[ListFactory.FIELD_TELEPHONE].Type);
			Assert.Equal("INDEX1", Structure[ListFactory.CALL_TABLE_NAME].Fields[ListFactory.FIELD_LIST_ID].IndexName);
			Assert.True(File.Exists(Files.Beside("ListerStructure.xml")));
		}

		[Fact]
		public void AStructureFileAddsItsFields()
		{
			// Type 4 is read as TEXT, as the assertion checks, and the telephone field still being
			// there shows the file adds to the defaults.
			Files.WriteBeside("ListerStructure.xml",
				"<Database Version=\"520\"><Table Name=\"AskListe\"><Fields><Field Name=\"Region\" Type=\"4\"/></Fields></Table></Database>");
			try
			{
				IDbFieldCollection Fields = ListFactory.GetListStructure()[ListFactory.LIST_TABLE_NAME].Fields;

				Assert.Equal(eFieldType.TEXT, Fields["Region"].Type);
				Assert.True(Fields.ContainsKey(ListFactory.FIELD_TELEPHONE));
			}
			finally
			{
				// Removed even on failure, so later tests get the default structure.
				Files.DeleteBeside("ListerStructure.xml");
			}
		}

		[Fact]
		public void AStatesFileOfVersion520GainsTheNewStates()
		{
			string States = "<CallStates Version=\"520\">";
			// Twenty-two states, codes 0 to 21, all of type 0; loading brings them to 29, so seven
			// are added, the last being code 28.
			for (int i = 0; i < 22; i++)
				States += "<State Id=\"" + i + "\" Type=\"0\" Name=\"State " + i + "\"/>";
			Files.WriteBeside("ListerCallStates.xml", States + "</CallStates>");

			string[] Loaded = LoadStatesInNewDomain();
			XmlDocument Saved = new XmlDocument();
			// Read before the file is deleted below, to check what GetStates saved.
			Saved.LoadXml(File.ReadAllText(Files.Beside("ListerCallStates.xml")));
			// the other users of GetStates get the defaults
			Files.DeleteBeside("ListerCallStates.xml");

			Assert.Equal(29, Loaded.Length);
			Assert.Equal("0:21:State 21", Loaded[21]);
			Assert.Equal("0:28:Call Rejected", Loaded[28]);
			Assert.Equal("522", Saved.DocumentElement.GetAttribute("Version"));
			Assert.Equal(29, Saved.DocumentElement.ChildNodes.Count);
		}

		[Fact]
		public void WithoutAStatesFileTheDefaultsAreWritten()
		{
			Files.DeleteBeside("ListerCallStates.xml");

			string[] Loaded = LoadStatesInNewDomain();

			// 29 states of type 0 and 6 of type 1; the one at index 34 is of type 1 with code
			// 1004.
			Assert.Equal(29, Array.FindAll(Loaded, s => s.StartsWith("0:")).Length);
			Assert.Equal(6, Array.FindAll(Loaded, s => s.StartsWith("1:")).Length);
			Assert.Equal("1:1004:Finished without saving", Loaded[34]);
			Assert.True(File.Exists(Files.Beside("ListerCallStates.xml")));
		}

		/// <summary>
		/// GetStates reads its file once a process: each of these tests reads it in a domain of its own.
		/// Gives "type:code:name" a state.
		/// </summary>
		private static string[] LoadStatesInNewDomain()
		{
			// The other domain passes back a single string, so the states travel joined by ';' and
			// are split here.
			return Files.InNewDomain(LoadStates).Split(';');
		}

		private static void LoadStates()
		{
			string Loaded = string.Empty;
			// Type is cast to int so the string holds its number, as in 0:28:Call Rejected.
			foreach (ICallStateItem State in ListFactory.GetStates())
				Loaded += ((Loaded == string.Empty) ? "" : ";") + (int)State.Type + ":" + State.StateCode + ":" + State.Name;
			// Stored in this domain's data, where InNewDomain reads it after the call returns.
			AppDomain.CurrentDomain.SetData("result", Loaded);
		}
	}
}
