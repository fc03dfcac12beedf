// Stand-in for the JRO COM library (Jet and Replication Objects), which no registry serves:
// JetEngine compacts a list file into another with SQLite's VACUUM INTO, through the Jet stand-in (stubs/OleDb.cs).
using System.Data.OleDb;

namespace JRO
{
	public class JetEngine
	{
		public void CompactDatabase(string SourceConnection, string DestConnection)
		{
			using (OleDbConnection Source = new OleDbConnection(SourceConnection))
			{
				Source.Open();
				Source.Execute("VACUUM INTO '" + OleDbConnection.GetValue(DestConnection, "Data Source").Replace("'", "''") + "'");
			}
		}
	}
}
