// Stand-in for the ADOX COM library (ADO Extensions for DDL), which no registry serves:
// it makes an empty database file and renames columns, on SQLite through the Jet stand-in (stubs/OleDb.cs).
using System;
using System.Data;
using System.Data.OleDb;
using Microsoft.Data.Sqlite;

namespace ADOX
{
	public class Catalog
	{
		private Tables m_oTables = new Tables();

		/// <summary>
		/// An open ADODB.Connection
		/// </summary>
		public object ActiveConnection
		{
			get { return m_oTables.m_oConnection; }
			set { m_oTables.m_oConnection = ((ADODB.Connection)value).m_oConnection; }
		}

		public Tables Tables
		{
			get { return m_oTables; }
		}

		/// <summary>
		/// Makes an empty database file
		/// </summary>
		public void Create(string ConnectionString)
		{
			OleDbConnection.Connect(ConnectionString, SqliteOpenMode.ReadWriteCreate).Close();
		}
	}

	public class CatalogClass : Catalog
	{
	}

	public class Tables
	{
		internal OleDbConnection m_oConnection;

		/// <summary>
		/// A missing table throws
		/// </summary>
		public Table this[object Item]
		{
			get
			{
				if (m_oConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null).Select("TABLE_NAME='" + Item.ToString().Replace("'", "''") + "'").Length == 0)
					throw new ArgumentException("Item cannot be found in the collection: " + Item);
				return new Table(m_oConnection, Item.ToString());
			}
		}

		public void Refresh()
		{
		}
	}

	public class Table
	{
		private Columns m_oColumns;

		internal Table(OleDbConnection Connection, string Name)
		{
			m_oColumns = new Columns(Connection, Name);
		}

		public Columns Columns
		{
			get { return m_oColumns; }
		}
	}

	public class Columns
	{
		private OleDbConnection m_oConnection;
		private string m_strTable;

		internal Columns(OleDbConnection Connection, string Table)
		{
			m_oConnection = Connection;
			m_strTable = Table;
		}

		/// <summary>
		/// A missing column throws
		/// </summary>
		public Column this[object Item]
		{
			get
			{
				DataTable Schema = m_oConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, m_strTable, null });
				if (Schema.Select("COLUMN_NAME='" + Item.ToString().Replace("'", "''") + "'").Length == 0)
					throw new ArgumentException("Item cannot be found in the collection: " + Item);
				return new Column(m_oConnection, m_strTable, Item.ToString());
			}
		}
	}

	public class Column
	{
		private OleDbConnection m_oConnection;
		private string m_strTable;
		private string m_strName;

		internal Column(OleDbConnection Connection, string Table, string Name)
		{
			m_oConnection = Connection;
			m_strTable = Table;
			m_strName = Name;
		}

		/// <summary>
		/// Setting it renames the column in the file
		/// </summary>
		public string Name
		{
			get { return m_strName; }
			set
			{
				m_oConnection.Execute(string.Format("ALTER TABLE [{0}] RENAME COLUMN [{1}] TO [{2}]", m_strTable, m_strName, value));
				m_strName = value;
			}
		}
	}
}
