// Stand-in for the ADODB COM library (ActiveX Data Objects), which no registry serves:
// a connection opens the list file through the Jet stand-in (stubs/OleDb.cs), on SQLite.
using System.Data.OleDb;

namespace ADODB
{
	public class Connection
	{
		internal OleDbConnection m_oConnection;

		public void Open(string ConnectionString, string UserID, string Password, int Options)
		{
			m_oConnection = new OleDbConnection(ConnectionString);
			m_oConnection.Open();
		}

		public void Close()
		{
			m_oConnection.Close();
		}
	}

	public class ConnectionClass : Connection
	{
	}
}
