using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using ADODB;
using ADOX;
using System.Collections;

namespace ElneFen.SyvonixDAL
{
	/// <summary>
	/// To get a Query class, you use QueryFactory class.
	/// </summary>
	public sealed class QueryFactory
	{
		#region enum

		public enum eConnectionType : int
		{
			OLEDbConnection = 0,
			SqlConnection = 1
		}

		#endregion
		
		#region property
		/// <summary>
		/// Get an instance of a specific Query class
		/// </summary>
		/// <param name="ConnectionString">Connection string to connect database</param>
		/// <returns>However, only one object for one connection string</returns>
		static public Query GetQuery(string ConnectionString)
		{
			// The key is the upper-cased string, so strings that differ only in case share one
			// instance. A null entry is replaced with a new instance.
			if (!s_arrQueries.ContainsKey(ConnectionString.ToUpper()))
				s_arrQueries.Add(ConnectionString.ToUpper(), new DefaultQuery(ConnectionString));
			else if (s_arrQueries[ConnectionString.ToUpper()] == null)
				s_arrQueries[ConnectionString.ToUpper()] = new DefaultQuery(ConnectionString);
			return (DefaultQuery)s_arrQueries[ConnectionString.ToUpper()];
		}

		/// <summary>
		/// To retieve a specific query in the hashtable
		/// </summary>
		/// <param name="ConnectionType">Represent the connection sting type</param>
		/// <param name="ConnectionString">Connection string to connect database</param>
		/// <returns></returns>
		static public Query GetQuery(eConnectionType ConnectionType, string ConnectionString)
		{
			// The enum name, such as "SqlConnection", is prefixed to the key. It never matches
			// keys from the one-argument overload, and RemoveCacheQuery, which upper-cases its
			// whole key, cannot remove these entries.
			string strKey = ConnectionType.ToString() + ConnectionString.ToUpper();
			if (!s_arrQueries.ContainsKey(strKey))
				s_arrQueries.Add(strKey, new DefaultQuery(ConnectionType, ConnectionString));
			return (DefaultQuery)s_arrQueries[strKey];
		}

		/// <summary>
		/// Remove a specific query in the cache
		/// </summary>
		/// <param name="ConnectionString"></param>
		static public void RemoveCacheQuery(string ConnectionString)
		{
			// Disposing closes the cached connection; removing the entry makes the next GetQuery
			// build a new instance.
			string strKey = ConnectionString.ToUpper();
			if (s_arrQueries.ContainsKey(strKey))
			{
				((DefaultQuery)s_arrQueries[strKey]).Dispose();
				s_arrQueries.Remove(strKey);
				GC.Collect();
			}
		}
		#endregion

		#region static method

		/// <summary>
		/// Create a new access database
		/// </summary>
		/// <param name="FilePath">The database file path</param>
		/// <returns></returns>
		static public bool CreateDatabase(string FilePath)
		{
			Catalog cat = new Catalog();
			string strCon = string.Format(Query.ACCESS_CNX, FilePath);
			try
			{
				System.IO.FileInfo file = new System.IO.FileInfo(FilePath);
				// An existing file is deleted first, so this overwrites instead of failing. Any
				// error returns false, and the exception is not kept.
				if (file.Exists)
					file.Delete();

				cat.Create(strCon);
				System.Runtime.InteropServices.Marshal.ReleaseComObject(cat);
			}
			catch(Exception)
			{
				// The COM catalog is released on failure as well.
				System.Runtime.InteropServices.Marshal.ReleaseComObject(cat);
				return false;
			}
			cat = null;
			GC.Collect();
			return true;
		}

		#endregion

		#region private

		/// <summary>
		/// Shared for the life of the process. Hashtable supports only one writer at a time, so
		/// concurrent GetQuery calls with new keys need outside locking.
		/// </summary>
		static private Hashtable s_arrQueries = new Hashtable();		

		/// <summary>
		/// Default query class
		/// </summary>
		[Serializable]
		private class DefaultQuery : Query
		{
			/// <summary>
			/// The connection type is never set here, so it keeps its default, OLEDbConnection.
			/// </summary>
			public DefaultQuery(string ConnectionString)
			{
				this.Init(ConnectionString);
			}
			
			public DefaultQuery(eConnectionType ConnectionType, string ConnectionString)
			{
				this.Init(ConnectionType, ConnectionString);
			}

			/// <summary>
			/// Restores only the string and type saved by GetObjectData. No connection is opened,
			/// and Provider stays ACCESS until Init runs.
			/// </summary>
			public DefaultQuery(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			{
						this.ConnectionString = info.GetString("connectionString");
						this.m_nConnectionType = (QueryFactory.eConnectionType)info.GetInt32("connectionType");
			}
		}
		#endregion
	}

	/// <summary>
	/// Base class for a query
	/// </summary>
	[Serializable]
	public abstract class Query : System.Runtime.Serialization.ISerializable, IDisposable
	{
		#region constantes

		/// <summary>
		/// Connection string for Access
		/// </summary>
		public const string ACCESS_CNX = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};";
		/// <summary>
		/// Matched as substrings of the upper-cased provider name, so "MICROSOFT.JET.OLEDB.4.0"
		/// still matches.
		/// </summary>
		private const string ACCESS_PROVIDER = "MICROSOFT.JET.OLEDB";
		private const string SQL_PROVIDER = "SQLOLEDB";

		#region GetSchema() constant

		/// <summary>
		/// Schema table fields
		/// </summary>
		public const string SCHEMA_TABLE_FIELD_NAME = "COLUMN_NAME";
		public const string SCHEMA_TABLE_FIELD_TYPE = "DATA_TYPE";
		public const string SCHEMA_TABLE_FIELD_COLUMN_FLAG = "COLUMN_FLAGS";
		public const string SCHEMA_TABLE_FIELD_ORDINAL = "ORDINAL_POSITION";

		/// <summary>
		/// Schema table types
		/// </summary>
		public const int SHEMA_TABLE_FIELD_TYPE_LONG = 3;
		public const int SHEMA_TABLE_FIELD_TYPE_DOUBLE = 5;
		public const int SHEMA_TABLE_FIELD_TYPE_BOOLEAN = 11;
		public const int SHEMA_TABLE_FIELD_TYPE_DATE = 7;
		public const int SCHEMA_TABLE_FIELD_TYPE_TEXT = 130;

		/// <summary>
		/// Schema Column Flag
		/// </summary>
		public const int SCHEMA_TABLE_FIELD_COLUMN_FLAG_MEMO = 234;
		public const int SCHEMA_TABLE_FIELD_COLUMN_FLAG_TEXT = 106;
		#endregion // GetSchema() constant

		#endregion

		#region Enum

		/// <summary>
		/// Represent the SQL provider type 
		/// </summary>
		public enum eProvider : int
		{
			ACCESS = 0,
			SQL = 1
		}

		#endregion

		#region Override

		/// <summary>
		/// To init this query class
		/// </summary>
		/// <param name="ConnectionString"></param>
		/// <returns></returns>
		protected bool Init(string ConnectionString)
		{
			// Opens once to test the string and detect the provider. On failure the exception is
			// stored and false returned, but the instance is still created and cached by the
			// factory.
			m_strConnectionString = ConnectionString;
			
			try
			{
				// Create connection
				if (m_nConnectionType == QueryFactory.eConnectionType.OLEDbConnection)
					m_oDbConnection = new OleDbConnection(m_strConnectionString);
				else
					m_oDbConnection = new SqlConnection(m_strConnectionString);

				m_oDbConnection.Open();

				// *****
				// Detect the provider
				// *****
				if (m_nConnectionType == QueryFactory.eConnectionType.OLEDbConnection)
				{
					string strPro = ((OleDbConnection)m_oDbConnection).Provider.ToUpper();
					// An OLE DB provider matching neither name leaves Provider unchanged, ACCESS
					// by default.
					if (strPro.IndexOf(ACCESS_PROVIDER) != -1)
						m_nProvider = eProvider.ACCESS;
					else if (strPro.IndexOf(SQL_PROVIDER) != -1)
						m_nProvider = eProvider.SQL;
				}

				if (m_nConnectionType == QueryFactory.eConnectionType.SqlConnection)
					m_nProvider = eProvider.SQL;

				// The closed connection object is kept; OpenDatabase reopens it later.
				m_oDbConnection.Close();
				return true;
			}
			catch (Exception ex)
			{
				m_oException = ex;
				return false;
			}
		}

		/// <summary>
		/// To init this query class, keyword here for precising wich database con type will be used
		/// </summary>
		/// <param name="ConnectionType">Connection String Type</param>
		/// <param name="ConnectionString">Connection String</param>
		/// <returns></returns>
		protected bool Init(QueryFactory.eConnectionType ConnectionType, string ConnectionString)
		{
			m_nConnectionType = ConnectionType;
			return this.Init(ConnectionString);
		}

		#endregion

		#region Member

		/// <summary>
		/// Provider type
		/// </summary>
		protected QueryFactory.eConnectionType m_nConnectionType;

		/// <summary>
		/// Connection String
		/// </summary>
		private string m_strConnectionString = string.Empty;
		
		/// <summary>
		/// Provider
		/// </summary>
		private eProvider m_nProvider;

		/// <summary>
		/// Lst exception raised
		/// </summary>
		protected Exception m_oException;

		/// <summary>
		/// Database connection
		/// </summary>
		private IDbConnection m_oDbConnection;

		#endregion

		#region Properties

		public string ConnectionString 
		{
			get { return m_strConnectionString; }
			set { m_strConnectionString = value; }
		}

		/// <summary>
		/// Get the type of provider
		/// </summary>
		public eProvider Provider
		{
			get { return m_nProvider; }
			set { m_nProvider = value; }
		}

		/// <summary>
		/// Get the last exception
		/// </summary>
		public Exception LastException
		{
			get { return m_oException; }
		}

		#endregion

		#region Inner Tools

		#region database access

		/// <summary>
		/// Open the database connect
		/// </summary>
		/// <returns></returns>
		private bool OpenDatabase()
		{
			// A new open happens only when there is no connection or it is Closed. Any other state
			// is treated as usable and returns true.
			bool bOpen = false;
			if (m_oDbConnection == null)
				bOpen = true;

			if (!bOpen)
				bOpen = m_oDbConnection.State == ConnectionState.Closed;

			if (!bOpen)
				return true;

			try
			{
				// The connection is null after CloseDatabase, so it is rebuilt from the stored
				// string and type.
				if (m_oDbConnection == null)
				{
					// Create connection
					if (m_nConnectionType == QueryFactory.eConnectionType.OLEDbConnection)
						m_oDbConnection = new OleDbConnection(m_strConnectionString);
					else
						m_oDbConnection = new SqlConnection(m_strConnectionString);
				}
				m_oDbConnection.Open();
				return true;
			}
			catch (Exception e)
			{
				m_oException = e;
				return false;
			}
		}

		/// <summary>
		/// To close the current connection
		/// </summary>
		/// <returns></returns>
		private bool CloseDatabase()
		{
			if ((m_oDbConnection != null) && (m_oDbConnection.State == ConnectionState.Open))
			{
				try
				{
					m_oDbConnection.Close();
					// Dropped so the next OpenDatabase builds a new one. A connection that is not
					// Open is left as is and true is returned.
					m_oDbConnection = null;
					return true;
				}
				catch (Exception e)
				{
					m_oException = e;
					return false;
				}
			}
			return true;
		}

		#endregion

		#region Database access tools
		/// <summary>
		/// To get a command from the selected provider
		/// </summary>
		/// <returns></returns>
		private IDbCommand GetCommand()
		{
			// The else branch is reached only for a value outside the two defined connection
			// types.
			IDbCommand oCmd = null;
			if (m_nConnectionType == QueryFactory.eConnectionType.OLEDbConnection)
				oCmd = new OleDbCommand();
			else if (m_nConnectionType == QueryFactory.eConnectionType.SqlConnection)
				oCmd = new SqlCommand();
			else
				return null;

			oCmd.Connection = this.m_oDbConnection;
			return oCmd;
		}

		/// <summary>
		/// To get a specific command
		/// </summary>
		/// <param name="SQLQuery">The SQL query</param>
		/// <returns></returns>
		private IDbCommand GetCommand(string SQLQuery)
		{
			// The casts hold because m_oDbConnection is built from the same m_nConnectionType.
			if (m_nConnectionType == QueryFactory.eConnectionType.OLEDbConnection)
				return new OleDbCommand(SQLQuery, (OleDbConnection)m_oDbConnection);
			else if (m_nConnectionType == QueryFactory.eConnectionType.SqlConnection)
				return new SqlCommand(SQLQuery, (SqlConnection)m_oDbConnection);
			else
				return null;
		}
		#endregion
		#endregion

		#region Methods

		#region Common

		/// <summary>
		/// To execute a SQL query
		/// </summary>
		/// <param name="SQLQuery"></param>
		/// <returns></returns>
		public bool Execute(string SQLQuery)
		{
			// The connection stays open after this call; only CloseDatabase or Dispose close it.
			if (!this.OpenDatabase())
				return false;
			
			IDbCommand oCmd = this.GetCommand(SQLQuery);

			try
			{
				oCmd.ExecuteNonQuery();
				return true;
			}
			catch (Exception e)
			{
				m_oException = e;
				// The failing SQL text is attached to the exception under the key "query".
				m_oException.Data.Add("query", SQLQuery);
				return false;
			}
		}

		/// <summary>
		/// Insert query. Once executed, get the new unique ID
		/// </summary>
		/// <param name="SQLQuery">Insert query</param>
		/// <param name="Value">EXID of the current insert</param>
		/// <param name="TableName">Insertion table</param>
		/// <param name="FieldName">The ID column (the new ID is the connection's last identity)</param>
		/// <returns></returns>
		public bool Execute(string SQLQuery, ref int Value, string TableName, string FieldName)
		{
			if (!this.OpenDatabase())
				return false;
			
			IDbCommand oCmd = this.GetCommand(SQLQuery);
			IDataReader reader = null;

			try
			{
				oCmd.ExecuteNonQuery();

				// Read on the same connection straight after the insert, so it gives the last
				// identity that connection generated. Any statement run in between could change
				// it.
				string strGetNewKey = "SELECT @@IDENTITY AS NewID;";

				reader = this.GetReader(strGetNewKey);
				reader.Read();
				// Value changes only on success; if the read or conversion fails, it keeps the
				// caller's input.
				Value = Convert.ToInt32(reader["NewID"].ToString());
				reader.Close();

				return true;
			}
			catch (Exception e)
			{
				if (reader != null)
					reader.Close();
				m_oException = e;
				return false;
			}
		}

		/// <summary>
		/// To execute a sreies of SQL command, all or none
		/// </summary>
		/// <param name="Transaction">queries list</param>
		/// <returns></returns>
		public bool Execute(QueryTransaction Transaction)
		{
			if (!this.OpenDatabase())
				return false;

			// One command is reused for every statement, so all of them run under the same
			// transaction.
			IDbCommand oCmd = this.GetCommand();
			IDbTransaction oTransaction = null;

			string strCmd = string.Empty;
			try
			{
				oTransaction = oCmd.Transaction = m_oDbConnection.BeginTransaction();
				// An empty list commits nothing and returns true.
				for (int i = 0; i < Transaction.Count; i++)
				{
					// Tracks the statement being run so the failing one can be attached to the
					// exception; it stays empty if BeginTransaction fails.
					strCmd = Transaction[i];
					oCmd.CommandText = strCmd;
					oCmd.ExecuteNonQuery();
				}
				oTransaction.Commit();
				return true;
			}
			catch (Exception e)
			{
				if (oTransaction != null)
					oTransaction.Rollback();
				m_oException = e;
				m_oException.Data.Add("query", strCmd);
				return false;
			}
		}

		/// <summary>
		/// To get a specific reader
		/// </summary>
		/// <param name="SQLQuery">The SQL query</param>
		/// <returns></returns>
		public IDataReader GetReader(string SQLQuery)
		{
			if (!this.OpenDatabase())
				return null;
			
			IDbCommand oCmd = this.GetCommand(SQLQuery);

			try
			{
				// The caller owns the reader and must close it. Closing it leaves the connection
				// open.
				return oCmd.ExecuteReader(CommandBehavior.Default);
			}
			catch (Exception e)
			{
				m_oException = e;
				return null;
			}
		}
		#endregion

		#region GetSchema

		/// <summary>
		/// Get all tables for a database 
		/// At this time only the OleDbConnection provider is supported...
		/// </summary>
		/// <returns></returns>
		public string[] GetTables()
		{
			if (!OpenDatabase())
				return null;

			DataTable oDT;
			try
			{
				oDT = null;

				// Any other connection type leaves oDT null, and the resulting exception returns
				// null through the catch.
				if (m_nConnectionType == QueryFactory.eConnectionType.OLEDbConnection)
					oDT = ((OleDbConnection)m_oDbConnection).GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, new object[] { null, null, null, null });
				else if (m_nConnectionType == QueryFactory.eConnectionType.SqlConnection)
					oDT = ((SqlConnection)m_oDbConnection).GetSchema("Tables");

				// No TABLE_TYPE filter is applied, so every row the provider reports is listed.
				// Empty names are dropped by the split.
				string strTables = string.Empty;

				for (int i = 0; i < oDT.Rows.Count; i++)
				{
					DataRow row = oDT.Rows[i];
					if (strTables != string.Empty)
						strTables += ";";
					strTables += row["TABLE_NAME"].ToString();
				}

				return strTables.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			}
			catch (Exception ex)
			{
				m_oException = ex;
				return null;
			}
		}
		
		/// <summary>
		/// To get all fields for a specific table
		/// At this time only the OleDbConnection provider is supported...
		/// </summary>
		/// <param name="TableName">Table Name</param>
		/// <returns></returns>
		public IDbFieldCollection GetFields(string TableName)
		{
			if (!OpenDatabase())
				return null;

			try
			{
				DataTable oDT = null;
				if (m_nConnectionType == QueryFactory.eConnectionType.OLEDbConnection)
					oDT = ((OleDbConnection)m_oDbConnection).GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Columns, new object[] { null, null, TableName, null });
				else if (m_nConnectionType == QueryFactory.eConnectionType.SqlConnection)
					oDT = ((SqlConnection)m_oDbConnection).GetSchema(TableName);

				// Build a hash table with field ordinal
				Hashtable arrFields = new Hashtable();
				for (int i = 0; i < oDT.Rows.Count; i++)
				{
					string strFieldName = (string)oDT.Rows[i].ItemArray[oDT.Rows[i].Table.Columns[SCHEMA_TABLE_FIELD_NAME].Ordinal];
					int nFieldType = (int)oDT.Rows[i].ItemArray[oDT.Rows[i].Table.Columns[SCHEMA_TABLE_FIELD_TYPE].Ordinal];
					int nFieldFlag = Convert.ToInt32(oDT.Rows[i].ItemArray[oDT.Rows[i].Table.Columns[SCHEMA_TABLE_FIELD_COLUMN_FLAG].Ordinal]);
					int nOrdinalPosition = Convert.ToInt32(oDT.Rows[i].ItemArray[oDT.Rows[i].Table.Columns[SCHEMA_TABLE_FIELD_ORDINAL].Ordinal]);

					// Type codes not listed below map to LONG.
					eFieldType fieldType = eFieldType.LONG;
					switch (nFieldType)
					{
						case Query.SHEMA_TABLE_FIELD_TYPE_LONG:
							fieldType = eFieldType.LONG;
							break;
						case Query.SHEMA_TABLE_FIELD_TYPE_BOOLEAN:
							fieldType = eFieldType.BOOLEAN;
							break;
						case Query.SHEMA_TABLE_FIELD_TYPE_DATE:
							fieldType = eFieldType.DATE;
							break;
						case Query.SCHEMA_TABLE_FIELD_TYPE_TEXT:
							// MEMO only when the flags equal the memo value exactly; every other
							// flag value gives TEXT.
							fieldType = (nFieldFlag == Query.SCHEMA_TABLE_FIELD_COLUMN_FLAG_MEMO) ? eFieldType.MEMO : eFieldType.TEXT;
							break;
						case Query.SHEMA_TABLE_FIELD_TYPE_DOUBLE:
							fieldType = eFieldType.DOUBLE;
							break;
						default:
							fieldType = eFieldType.LONG;
							break;
					}

					// Keyed by ordinal; a duplicate ordinal makes Add throw, and the method
					// returns null.
					arrFields.Add(nOrdinalPosition, DbObjectFactory.GetField(strFieldName, fieldType));
				}

				// order the ordinal fields 
				// declare a new field collection
				IDbFieldCollection oFields = DbObjectFactory.GetFieldCollection();

				// Loop throug query result field
				int i2 = 0;
				// Ordinals are scanned upward from 0 until every field is placed, skipping gaps;
				// ordinals 1, 2, 4 give three fields in that order.
				while (oFields.Count < arrFields.Count)
				{
					if (arrFields.ContainsKey(i2))
						oFields.Add((IDbField)arrFields[i2]);
					i2++;
				}

				return oFields;
			}
			catch (Exception ex)
			{
				m_oException = ex;
				return null;
			}
		}
		#endregion

		#region tools

		/// <summary>
		/// Get Schema table
		/// </summary>
		/// <param name="Reader">Database reader</param>
		/// <returns>Key = FieldName with index = ColumnIndex</returns>
		static public Hashtable GetSchemaTable(IDataReader Reader)
		{
			// Maps column name to reader position. Keys are case-sensitive, and a duplicate column
			// name makes Add throw.
			Hashtable arrCol = new Hashtable();
			DataTable oDT = Reader.GetSchemaTable();
			DataColumnCollection oCols = oDT.Columns;

			for (int i = 0; i < oDT.Rows.Count; i++)
				arrCol.Add(oDT.Rows[i].ItemArray[oCols["ColumnName"].Ordinal].ToString(), i);

			return arrCol;
		}

		/// <summary>
		/// Generate and return an insert query string
		/// </summary>
		/// <param name="TableName">table name in which to insert new record</param>
		/// <param name="Fields">Fields</param>
		/// <returns>return insert query string</returns>
		static public string GetInsertQuery(string TableName, IDbFieldCollection Fields)
		{
			// Auto-increment fields are skipped. For fields A and B in table T this gives INSERT
			// INTO [T] ([A],[B]) VALUES ( a,b), where a and b are each field's GetValueForQuery
			// text.
			string strInsert = string.Empty;
			string strValueInsert = string.Empty;

			for (int i = 0; i < Fields.Count; i++)
			{
				// Don't insert Auto increment field
				if (!Fields[i].IsAutoIncrement)
				{
					if (strInsert != string.Empty)
					{
						strInsert += ",";
						strValueInsert += ",";
					}

					strInsert += "[" + Fields[i].Name + "]";
					strValueInsert += Fields[i].GetValueForQuery();
				}
			}

			return "INSERT INTO [" + TableName + "] (" + strInsert + ") VALUES ( " + strValueInsert + ")";
		}

		/// <summary>
		/// Generate an updated query string
		/// </summary>
		/// <param name="TableName">table name in which to insert new record</param>
		/// <param name="Fields">fields list</param>
		/// <returns></returns>
		static public string GetUpdateQuery(string TableName, IDbFieldCollection Fields)
		{
			string strUpdate = string.Empty;

			for (int i = 0; i < Fields.Count; i++)
			{
				// Don't insert Auto increment field
				if (!Fields[i].IsAutoIncrement)
				{
					if (strUpdate != string.Empty)
						strUpdate += ",";

					strUpdate += "[" + Fields[i].Name + "]=" + Fields[i].GetValueForQuery();
				}
			}

			// Without a condition this updates every row of the table.
			return "UPDATE [" + TableName + "] SET " + strUpdate;
		}

		/// <summary>
		/// To Get an update query string with a condition
		/// </summary>
		/// <param name="TableName">database table name</param>
		/// <param name="Fields">database field names</param>
		/// <param name="SQLCondition">Update filter</param>
		/// <returns></returns>
		static public string GetUpdateQuery(string TableName, IDbFieldCollection Fields, string SQLCondition)
		{
			// SQLCondition is appended after one space, so it must include its own WHERE keyword.
			return GetUpdateQuery(TableName, Fields) + " " + SQLCondition;
		}
		/// <summary>
		/// Format a string with the SQL format
		/// </summary>
		/// <param name="Value">The string to format</param>
		/// <returns></returns>
		static public string FormatString(string Value)
		{
			// Doubles single quotes for use inside a quoted SQL literal, so it's becomes it''s.
			// Null gives an empty string, and no surrounding quotes are added.
			string str = Value;
			if (Value == null)
				str = string.Empty;

			str = str.Replace("'", "''");
			return str;
		}

		/// <summary>
		/// Convert the boolean value to SQL boolean value
		/// </summary>
		/// <param name="Value">the current value to convert</param>
		/// <returns>-1 - True</returns>
		/// <returns> 0 - False</returns>
		static public string FormatBoolean(object Value)
		{
			// -1 and 0 are the Access/Jet values for true and false.
			bool result = Convertor.ToBoolean(Value);
			if (result)
				return "-1";

			return "0";
		}

		/// <summary>
		/// Rename the fields of a table
		/// support only OleDb connection type
		/// not support a Unqiue index - Primary Key
		/// </summary>
		/// <param name="TableName">Name of table</param>
		/// <param name="Fields">key=OldFieldName & value=NewFieldName</param>
		/// <returns></returns>
		public bool Rename(string TableName, Hashtable Fields)
		{
			// The shared connection is closed first and the work goes through a separate ADODB
			// connection; OpenDatabase reopens the shared one later.
			this.CloseDatabase();
			ADODB.Connection cnx = new ADODB.ConnectionClass();
			cnx.Open(m_strConnectionString, "", "", -1);

			ADOX.Catalog cat = new ADOX.CatalogClass();
			cat.ActiveConnection = cnx;

			ADOX.Table table;
			try
			{
				table = cat.Tables[TableName];
			}
			catch (Exception e)
			{
				cnx.Close();
				m_oException = e;
				return false;
			}
			
			// Rename field table
			foreach(string eField in Fields.Keys)
			{
				try
				{
					// Renames are applied one by one, in no set order, and are not undone. If one
					// fails, earlier renames from this call remain.
					table.Columns[eField].Name = Fields[eField].ToString();
				}
				catch (Exception e)
				{
					cat.Tables.Refresh();
					cnx.Close();
					m_oException = e;
					return false;
				}
			}
			cat.Tables.Refresh();
			cnx.Close();
			return true;
		}

		#endregion

		#region Dispose

		private bool disposedValue = false;

		protected bool Dispose(bool disposing)
		{
			// Only the first call closes the connection. Other methods do not check this flag, so
			// a disposed instance can still reopen.
			if (!this.disposedValue)
			{
				this.CloseDatabase();
			}
			disposedValue = true;
			return disposedValue;
		}
		#endregion
		#endregion
		#region ISerializable Members

		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			// These key names must match the DefaultQuery deserialization constructor; the
			// provider and open connection are not saved.
			info.AddValue("connectionString", m_strConnectionString);
			info.AddValue("connectionType", (int)m_nConnectionType);
		}

		#endregion


		#region IDisposable Members
		/// <summary>
		/// Dispose this object
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
