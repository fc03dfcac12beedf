// Stand-in for the Jet OLE DB provider of System.Data.OleDb, which Mono does not have.
// The Jet engine's work is handed on to SQLite (Microsoft.Data.Sqlite): here a list file is a SQLite database file.
// Only the members that the library calls, and what IDbConnection and IDbCommand require, are here.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
	public enum OleDbType
	{
		Date,
		Double,
		VarChar,
	}

	/// <summary>
	/// The schema tables that GetOleDbSchemaTable can give
	/// </summary>
	public sealed class OleDbSchemaGuid
	{
		/// <summary>
		/// A new random Guid each run, unlike System.Data.OleDb, where Tables is a fixed schema
		/// Guid. Here only these two fields pick a schema.
		/// </summary>
		public static readonly Guid Tables = Guid.NewGuid();
		public static readonly Guid Columns = Guid.NewGuid();
	}

	/// <summary>
	/// Connection to a list file, as the Jet provider gives it
	/// </summary>
	public sealed class OleDbConnection : IDbConnection
	{
		private string m_strConnectionString;
		private SqliteConnection m_oConnection;

		public OleDbConnection(string ConnectionString)
		{
			m_strConnectionString = ConnectionString;
		}

		public string ConnectionString
		{
			get { return m_strConnectionString; }
			set { m_strConnectionString = value; }
		}

		/// <summary>
		/// The Provider= value of the connection string
		/// </summary>
		public string Provider
		{
			get { return GetValue(m_strConnectionString, "Provider"); }
		}

		/// <summary>
		/// This is always 0 here, unlike System.Data.OleDb, which gives the timeout of the
		/// connection string.
		/// </summary>
		public int ConnectionTimeout
		{
			get { return 0; }
		}

		public string Database
		{
			get { return string.Empty; }
		}

		public ConnectionState State
		{
			get { return (m_oConnection == null) ? ConnectionState.Closed : m_oConnection.State; }
		}

		/// <summary>
		/// Opens the file of Data Source; a missing file fails, as with Jet
		/// </summary>
		public void Open()
		{
			m_oConnection = Connect(m_strConnectionString, SqliteOpenMode.ReadWrite);
		}

		public void Close()
		{
			if (m_oConnection != null)
				m_oConnection.Close();
		}

		public void Dispose()
		{
			Close();
		}

		public IDbCommand CreateCommand()
		{
			return new OleDbCommand(string.Empty, this);
		}

		public IDbTransaction BeginTransaction()
		{
			return m_oConnection.BeginTransaction();
		}

		public IDbTransaction BeginTransaction(IsolationLevel il)
		{
			throw new NotSupportedException();
		}

		public void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Tables: TABLE_NAME of every user table. Columns (restriction 2 = table): COLUMN_NAME, DATA_TYPE, COLUMN_FLAGS, ORDINAL_POSITION.
		/// </summary>
		public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
		{
			DataTable Output = new DataTable();
			if (schema == OleDbSchemaGuid.Tables)
			{
				Output.Columns.Add("TABLE_NAME", typeof(string));
				foreach (DataRow Row in Select("SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite!_%' ESCAPE '!'").Rows)
					Output.Rows.Add(Row[0]);
				return Output;
			}

			Output.Columns.Add("COLUMN_NAME", typeof(string));
			Output.Columns.Add("DATA_TYPE", typeof(int));
			Output.Columns.Add("COLUMN_FLAGS", typeof(long));
			Output.Columns.Add("ORDINAL_POSITION", typeof(long));
			foreach (DataRow Row in Select("PRAGMA table_info([" + restrictions[2] + "])").Rows)
			{
				string Declared = Row["type"].ToString().ToUpperInvariant();
				int Type = GetJetType(Declared);
				long Flags = (Type != 130) ? 0 : Declared.StartsWith("MEMO") ? 234 : 106;
				Output.Rows.Add(Row["name"], Type, Flags, Convert.ToInt64(Row["cid"]) + 1);
			}
			return Output;
		}

		/// <summary>
		/// Runs a statement that returns no rows, within the transaction the command is given, if any
		/// </summary>
		internal int Execute(string Sql, IDbTransaction Transaction = null)
		{
			using (SqliteCommand Command = new SqliteCommand(Translate(Sql), m_oConnection, (SqliteTransaction)Transaction))
				return Command.ExecuteNonQuery();
		}

		/// <summary>
		/// Reads the whole result of a query, with values typed as Jet gives them
		/// </summary>
		internal DataTable Select(string Sql)
		{
			DataTable Output = new DataTable();
			List<object[]> Rows = new List<object[]>();
			using (SqliteCommand Command = new SqliteCommand(Translate(Sql), m_oConnection))
			using (SqliteDataReader Reader = Command.ExecuteReader())
			{
				for (int i = 0; i < Reader.FieldCount; i++)
					Output.Columns.Add(Reader.GetName(i), typeof(object));
				while (Reader.Read())
				{
					object[] Values = new object[Reader.FieldCount];
					for (int i = 0; i < Values.Length; i++)
						Values[i] = ToJetValue(Reader.GetValue(i), GetJetType(Reader.GetDataTypeName(i).ToUpperInvariant()));
					Rows.Add(Values);
				}
			}

			// a column of one type of value gets that type
			foreach (DataColumn Column in Output.Columns)
			{
				Type ColumnType = null;
				foreach (object[] Values in Rows)
				{
					object Value = Values[Column.Ordinal];
					if (Value == DBNull.Value)
						continue;
					ColumnType = (ColumnType == null || ColumnType == Value.GetType()) ? Value.GetType() : typeof(object);
				}
				if (ColumnType != null)
					Column.DataType = ColumnType;
			}
			foreach (object[] Values in Rows)
				Output.Rows.Add(Values);
			return Output;
		}

		/// <summary>
		/// Jet's type code of a declared (or, for an expression, stored) SQLite type: LONG 3, DOUBLE 5, DATE 7, BIT 11, TEXT and MEMO 130
		/// </summary>
		private static int GetJetType(string Declared)
		{
			if (Declared.StartsWith("BIT"))
				return 11;
			if (Declared.StartsWith("DOUBLE") || Declared.StartsWith("REAL"))
				return 5;
			if (Declared.StartsWith("DATE"))
				return 7;
			if (Declared.StartsWith("TEXT") || Declared.StartsWith("MEMO") || Declared.Contains("CHAR"))
				return 130;
			if (Declared.StartsWith("LONG") || Declared.StartsWith("INT"))
				return 3;
			return 0;
		}

		private static object ToJetValue(object Value, int JetType)
		{
			if (Value == DBNull.Value)
				return Value;

			switch (JetType)
			{
				case 11:
					return Convert.ToDouble(Value, CultureInfo.InvariantCulture) != 0;
				case 5:
					return Convert.ToDouble(Value, CultureInfo.InvariantCulture);
				case 7:
					DateTime Date;
					return DateTime.TryParse(Value.ToString(), out Date) ? (object)Date : Value.ToString();
				case 130:
					return Convert.ToString(Value, CultureInfo.InvariantCulture);
			}
			if (Value is long && (long)Value >= int.MinValue && (long)Value <= int.MaxValue)
				return (int)(long)Value;
			return Value;
		}

		/// <summary>
		/// Jet SQL that SQLite reads otherwise; the rest runs as written
		/// </summary>
		private static string Translate(string Sql)
		{
			// the connection's last counter value
			Sql = Regex.Replace(Sql, @"@@IDENTITY", "last_insert_rowid()", RegexOptions.IgnoreCase);

			// Jet's counter column
			Sql = Regex.Replace(Sql, @"(\[[^\]]+\])\s+AUTOINCREMENT", "$1 INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);

			// Jet scopes index names to the table, SQLite to the file
			Sql = Regex.Replace(Sql, @"CREATE\s+INDEX\s+\[([^\]]+)\]\s+ON\s+\[([^\]]+)\]", "CREATE INDEX [$2_$1] ON [$2]", RegexOptions.IgnoreCase);

			// UPDATE A INNER JOIN B ON cond SET A.x = [B]![y]  ->  UPDATE A SET x = B.y FROM B WHERE cond
			Match Join = Regex.Match(Sql, @"^\s*UPDATE\s+(\S+)\s+INNER\s+JOIN\s+(\S+)\s+ON\s+(.+?)\s+SET\s+(.+?);?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (Join.Success)
			{
				string Set = Regex.Replace(Join.Groups[4].Value, @"\[(\w+)\]!\[(\w+)\]", "$1.$2");
				Set = Regex.Replace(Set, @"\b" + Regex.Escape(Join.Groups[1].Value) + @"\.", string.Empty);
				Sql = string.Format("UPDATE {0} SET {1} FROM {2} WHERE {3}", Join.Groups[1].Value, Set, Join.Groups[2].Value, Join.Groups[3].Value);
			}
			return Sql;
		}

		/// <summary>
		/// Value of one key of a connection string (empty when it is not there)
		/// </summary>
		internal static string GetValue(string ConnectionString, string Key)
		{
			DbConnectionStringBuilder Builder = new DbConnectionStringBuilder();
			Builder.ConnectionString = ConnectionString;
			return Builder.ContainsKey(Key) ? Builder[Key].ToString() : string.Empty;
		}

		/// <summary>
		/// Opens the SQLite file named by Data Source (no pooling: compaction deletes and moves files)
		/// </summary>
		internal static SqliteConnection Connect(string ConnectionString, SqliteOpenMode Mode)
		{
			SqliteConnectionStringBuilder Builder = new SqliteConnectionStringBuilder();
			Builder.DataSource = GetValue(ConnectionString, "Data Source");
			Builder.Mode = Mode;
			Builder.Pooling = false;
			SqliteConnection Connection = new SqliteConnection(Builder.ToString());
			Connection.Open();
			return Connection;
		}
	}

	/// <summary>
	/// A Jet SQL command; a reader holds the whole result, so several may be open on one connection
	/// </summary>
	public sealed class OleDbCommand : IDbCommand
	{
		private string m_strCommandText = string.Empty;
		private IDbConnection m_oConnection;

		public OleDbCommand()
		{
		}

		public OleDbCommand(string cmdText, OleDbConnection connection)
		{
			m_strCommandText = cmdText;
			m_oConnection = connection;
		}

		public string CommandText
		{
			get { return m_strCommandText; }
			set { m_strCommandText = value; }
		}

		public IDbConnection Connection
		{
			get { return m_oConnection; }
			set { m_oConnection = value; }
		}

		public int CommandTimeout { get; set; }

		public CommandType CommandType { get; set; }

		public IDbTransaction Transaction { get; set; }

		public UpdateRowSource UpdatedRowSource { get; set; }

		public IDataParameterCollection Parameters
		{
			// This throws here, unlike System.Data.OleDb, which gives a parameter collection.
			get { throw new NotSupportedException(); }
		}

		public int ExecuteNonQuery()
		{
			return ((OleDbConnection)m_oConnection).Execute(m_strCommandText, Transaction);
		}

		public IDataReader ExecuteReader()
		{
			return ExecuteReader(CommandBehavior.Default);
		}

		public IDataReader ExecuteReader(CommandBehavior behavior)
		{
			// The behavior is ignored here, unlike System.Data.OleDb, where flags such as
			// CloseConnection take effect.
			return ((OleDbConnection)m_oConnection).Select(m_strCommandText).CreateDataReader();
		}

		public object ExecuteScalar()
		{
			// This throws here, unlike System.Data.OleDb, which gives the first column of the
			// first row.
			throw new NotSupportedException();
		}

		public IDbDataParameter CreateParameter()
		{
			throw new NotSupportedException();
		}

		public void Cancel()
		{
		}

		public void Prepare()
		{
		}

		public void Dispose()
		{
		}
	}
}
