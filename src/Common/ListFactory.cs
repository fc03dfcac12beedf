/*
 * Builds, opens and edits list files. Each file holds a main table of contact rows (AskListe) and
 * a table of call rows keyed to them (AskAppel), and the code also reports on their call results.
 * The static members give out list objects and merge a built-in default schema with an optional
 * structure XML file kept beside the program. A SyvonixList instance holds a file name, a schema
 * in _Db and a current Query. Every public operation first calls ConnectToInputDb, then runs SQL
 * through that Query, reports progress through FireEvent and records failures in _LastException,
 * which callers read through LastException. CallStates keeps one cached catalogue of call-state
 * names loaded from a second XML file. Its other constructor builds a per-file report of row
 * counts grouped by the last telephony and web results, and CallStateItem can break a telephony
 * count down by sub-result.
 */
using System;
using System.Collections;
using System.Xml;
using System.Data;
using System.IO;
using System.Data.OleDb;
using System.Windows.Forms;
using ElneFen.SyvonixDAL;

namespace ElneFen
{
	/// <summary>
	/// Factory used to create list
	/// </summary>
	/// <example>
	/// ISyvonixList List=ListFactory.GetList();
	/// List.CreateNew(@"c:\temp\output.lst", "Provider=SQLOLEDB.1;Server=my-sql;Initial Catalog=sample;UID=username;PWD=password;", "Listing",null, null, "phone", "email", true);
	/// </example>
	public sealed class ListFactory
	{					
		/// <summary>
		/// Name of main table
		/// </summary>
		public const string LIST_TABLE_NAME="AskListe";

		/// <summary>
		/// Name of call table
		/// </summary>
		public const string CALL_TABLE_NAME="AskAppel";
		
		/// <summary>
		/// Name of temporary call table (used when export)
		/// </summary>
		public const string TEMPORARY_CALL_TABLE_NAME="tmpAskAppel";

		/// <summary>
		/// Name of InterviewId field
		/// </summary>
		public const string FIELD_LIST_ID="AskInterview";

		/// <summary>
		/// Name of Telephone field
		/// </summary>
		public const string FIELD_TELEPHONE="AskTelephone";

		/// <summary>
		/// Name of Email field
		/// </summary>
		public const string FIELD_EMAIL="AskEmail";

		/// <summary>
		/// Name of the Last Telephony Result field
		/// </summary>
		public const string FIELD_LAST_TELEPHONY_RESULT="AskLastTelephonyResult";

		/// <summary>
		/// Name of the Last Telephony Sub Result field
		/// </summary>
		public const string FIELD_LAST_TELEPHONE_SUB_RESULT="AskLastTelephonySubResult";
		
		/// <summary>
		/// Name of the Last Web Result field
		/// </summary>
		public const string FIELD_LAST_WEB_RESULT="AskLastWebResult";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_TELEPHONY_WORKING_PRIORITY="AskTelephonyWorkingPriority";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_WEB_WORKING_PRIORITY="AskWebWorkingPriority";
	
		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_PRIORITY="AskPriority";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_OLD_ASK_INTERVIEW="AskOldAskInterview";
		
		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_DEPRECATED_SURVEY_INTERVIEW="AskSurveyInterviewId";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_SURVEY_INTERVIEW="AskSurveyIntvwId";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_DEPRECATED_APPOINTMENT_TIME="AskDateRappel";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_APPOINTMENT_TIME="AskAppTime";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_DEPRECATED_APPOINTMENT_MESSAGE="AskMessage";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_APPOINTMENT_MESSAGE="AskAppMessage";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_DEPRECATED_APPOINTMENT_IMPORTANCE="AskImportance";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_APPOINTMENT_IMPORTANCE="AskAppImportance";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_DEPRECATED_CALL_NOW="AskCallbackNow";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_CALL_NOW="AskCallNow";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_DEPRECATED_LAST_TELEPHONY_RESULT="AskLastState";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_DEPRECATED_LAST_TELEPHONE_SUB_RESULT="AskLastSubState";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_IS_OVER_CALL_BACK="AskIsOverCallBack";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_PENEO="AskPeneo";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_SKILL_PENEO="AskSkillPeneo";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_QUOTA_REACHED="AskQuotaReached";

		/// <summary>
		/// 
		/// </summary>
		private const string FIELD_ACKNOWLEDGE_MESSAGE="AskCallAcknowledgementMessage";
		/// <summary>
		/// Format of key for translating state name
		/// </summary>
		private const string TRANSLATION_KEY_FORMAT="callState{0}";

		/// <summary>
		/// 
		/// </summary>
		private const string STRUCTURE_XML_FILE_NAME="ListerStructure.xml";

		/// <summary>
		/// Cached instance of the call states
		/// </summary>
		private static ICallStates _StatesInstance;

		/// <summary>
		/// Defines the different version of list
		/// </summary>
		public enum eListVersion
		{
			/// <summary>
			/// First version
			/// </summary>
			VERSION_520=520,

			/// <summary>
			/// Latest version
			/// </summary>
			LATEST_VERSION=eListVersion.VERSION_520
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public static ISyvonixList GetList()
		{
			// The returned object has no file name and a null _Db. CreateNew sets both, and any
			// member that indexes _Db (exports, Clean, IsUpToDate) needs either CreateNew or the
			// file constructor to have run first.
			return new SyvonixList();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="FileName"></param>
		/// <returns></returns>
		public static ISyvonixList GetList(string FileName)
		{
			// Opens an existing file. The constructor reads the file's real table structure into
			// _Db, so later exports and edits see the columns the file actually has, not the
			// defaults.
			return new SyvonixList(FileName);
		}

		/// <summary>
		/// Return the structure of a list with his report
		/// </summary>
		/// <returns>The report base structurei</returns>
		public static IDbDatabase GetListStructure()
		{
			// Database stays null when the XML file is absent or fails to load or parse, and
			// MergeDatabases then returns the default structure on its own.
			IDbDatabase Database=null;
			string Path=AppDomain.CurrentDomain.BaseDirectory+"\\"+STRUCTURE_XML_FILE_NAME;
			// Existence is checked once, before loading. A file that exists but cannot be parsed
			// is therefore never overwritten below; only a missing file gets written.
			bool FileExists=File.Exists(Path);
			if(FileExists)
			{
				XmlDocument document=new XmlDocument();
				// With no resolver, loading does not fetch external DTDs or entities referenced by
				// the XML.
				document.XmlResolver=null;
				try
				{
					document.Load(Path);					
					Database=DbObjectFactory.GetDatabaseStructure(document.DocumentElement);					
				}
				catch{ Database=null;}
				
			}
			// The defaults are passed as the first argument on purpose. MergeTables keeps the
			// first table's field when both sides define the same key, so a built-in field
			// definition wins over one of the same name in the XML file, while the file can still
			// add extra fields and tables.
			IDbDatabase Output=GetDefaultListStructure();
			IDbDatabase Merged=MergeDatabases(Output, Database);
			// Only when no structure file existed is the merged result written out as UTF-8 XML,
			// so the next call loads it from disk. Write errors are swallowed and the merged
			// structure is still returned.
			if (!FileExists)
			{
				try
				{
					StreamWriter writer=new StreamWriter(Path, false, System.Text.Encoding.UTF8);				
					writer.Write(Merged.ToXml());
					writer.Close();
				}
				catch{}
			}
			return Merged;
		}

		/// <summary>
		/// Gets the database with the default list structure
		/// </summary>
		/// <returns>An <see cref="IDbDatabase"/> object that represent the default list structure</returns>
		private static IDbDatabase GetDefaultListStructure()
		{
			// The default structure is always exactly two tables, the main list table and the call
			// table, both built fresh on each call.
			IDbDatabase Database=DbObjectFactory.GetDatabaseStructure();
			Database.Add(GetDefaultAskList());
			Database.Add(GetDefaultAskCall());
			return Database;
		}

		/// <summary>
		/// Gets the table with the default AskList structure
		/// </summary>
		/// <returns>An <see cref="IDbTable"/> object that represent the default AskList structure</returns>
		private static IDbTable GetDefaultAskList()
		{
			// Fields are added in order and each one's properties are then set by looking it up by
			// name. The resulting order is the order used when the table is created and when
			// GetRecord walks the format to build insert rows.
			IDbFieldCollection Fields=DbObjectFactory.GetFieldCollection();
			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_LIST_ID, eFieldType.LONG));
			// The list id is generated by the database and is the primary key. Imports never need
			// to supply it, and the call table refers to rows by this value.
			Fields[ListFactory.FIELD_LIST_ID].IsAutoIncrement=true;
			Fields[ListFactory.FIELD_LIST_ID].IndexName="PRIMARYKEY";

			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_TELEPHONE, eFieldType.TEXT));
			Fields[ListFactory.FIELD_TELEPHONE].Nullable=true;
			
			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_EMAIL, eFieldType.TEXT));
			Fields[ListFactory.FIELD_EMAIL].Nullable=true;

			Fields.Add(DbObjectFactory.GetField("AskExternalUniqueId", eFieldType.LONG));
			
			Fields.Add(DbObjectFactory.GetField("AskSurveyId", eFieldType.LONG));
			Fields["AskSurveyId"].Nullable=true;
			Fields.Add(DbObjectFactory.GetField("AskSurveyPosition", eFieldType.LONG));
			Fields["AskSurveyPosition"].Nullable=true;

			//Survey interview
			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_SURVEY_INTERVIEW, eFieldType.LONG));
			Fields[ListFactory.FIELD_SURVEY_INTERVIEW].Nullable=true;

			// The appointment time, message and importance, and the call-now flag, use current
			// names. IsUpToDate treats a file that still has the deprecated appointment-time
			// column as needing UpgradeListFormat.
			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_APPOINTMENT_TIME, eFieldType.DATE));			
			
			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_APPOINTMENT_IMPORTANCE, eFieldType.LONG));
			Fields[ListFactory.FIELD_APPOINTMENT_IMPORTANCE].Nullable=true;
			
			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_APPOINTMENT_MESSAGE, eFieldType.MEMO));		
			
			Fields.Add(DbObjectFactory.GetField("AskAppAgentId", eFieldType.LONG));
			Fields["AskAppAgentId"].Nullable=true;
			
			Fields.Add(DbObjectFactory.GetField("AskAppForAgentOnly", eFieldType.BOOLEAN));			

			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_ACKNOWLEDGE_MESSAGE, eFieldType.MEMO));	
			Fields[ListFactory.FIELD_ACKNOWLEDGE_MESSAGE].Nullable=true;

			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_PRIORITY, eFieldType.DOUBLE));	
			Fields[ListFactory.FIELD_PRIORITY].Nullable=true;
			
			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_CALL_NOW, eFieldType.BOOLEAN));			

			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_PENEO, eFieldType.DOUBLE));
			Fields[ListFactory.FIELD_PENEO].Nullable=true;

			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_SKILL_PENEO, eFieldType.DOUBLE));
			Fields[ListFactory.FIELD_SKILL_PENEO].Nullable=true;

			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_QUOTA_REACHED, eFieldType.BOOLEAN));

			Fields.Add(DbObjectFactory.GetField("AskOrderPriority", eFieldType.DOUBLE));
			
			Fields.Add(DbObjectFactory.GetField("AskMode", eFieldType.LONG));
			Fields["AskMode"].Nullable=true;

			Fields.Add(DbObjectFactory.GetField("AskInCall", eFieldType.BOOLEAN));

			Fields.Add(DbObjectFactory.GetField("AskRecover", eFieldType.DATE));

			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_IS_OVER_CALL_BACK, eFieldType.BOOLEAN));

			Fields.Add(DbObjectFactory.GetField("AskCallCount", eFieldType.LONG));
			Fields["AskCallCount"].Nullable=true;

			Fields.Add(DbObjectFactory.GetField("AskDerivation", eFieldType.LONG));
			Fields["AskDerivation"].Nullable=true;

			Fields.Add(DbObjectFactory.GetField("AskTimeAvailable", eFieldType.DATE));

			Fields.Add(DbObjectFactory.GetField("AskLastTelephonyResponse", eFieldType.DATE));

			// The last-result and working-priority columns from here down are managed by the list
			// itself. AddRecord and UpdateRecord strip them before writing, Clean resets them to
			// Null, and GetRecord omits them from an import row when no source value was found.
			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_LAST_TELEPHONY_RESULT, eFieldType.LONG));

			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_LAST_TELEPHONE_SUB_RESULT, eFieldType.LONG));

			Fields.Add(DbObjectFactory.GetField("AskLastTelephonyCoefficient", eFieldType.LONG));
			Fields["AskLastTelephonyCoefficient"].Nullable=true;

			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_TELEPHONY_WORKING_PRIORITY, eFieldType.DOUBLE));

			Fields.Add(DbObjectFactory.GetField("AskLastWebResponse", eFieldType.DATE));

			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_LAST_WEB_RESULT, eFieldType.LONG));

			Fields.Add(DbObjectFactory.GetField("AskLastWebCoefficient", eFieldType.LONG));
			Fields["AskLastWebCoefficient"].Nullable=true;

			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_WEB_WORKING_PRIORITY, eFieldType.DOUBLE));

			// The table takes the name held in LIST_TABLE_NAME, which every query in this file
			// targets either by the constant or by the literal AskListe.
			return DbObjectFactory.GetTable(LIST_TABLE_NAME, Fields);
		}

		/// <summary>
		/// Gets the table with the default AskCall structure
		/// </summary>
		/// <returns>An <see cref="IDbTable"/> object that represent the default AskCall structure</returns>
		private static IDbTable GetDefaultAskCall()
		{
			// In the call table the list id is only indexed, not a primary key and not
			// auto-incremented, so one list row can own many call rows that share its AskInterview
			// value.
			IDbFieldCollection Fields=DbObjectFactory.GetFieldCollection();
			Fields.Add(DbObjectFactory.GetField(ListFactory.FIELD_LIST_ID, eFieldType.LONG));
			Fields[ListFactory.FIELD_LIST_ID].IndexName="INDEX1";

			Fields.Add(DbObjectFactory.GetField("AskHeureAppel", eFieldType.DATE));
			
			Fields.Add(DbObjectFactory.GetField("AgentId", eFieldType.LONG));

			Fields.Add(DbObjectFactory.GetField("AskEtat", eFieldType.LONG));

			Fields.Add(DbObjectFactory.GetField("AskSubState", eFieldType.LONG));

			Fields.Add(DbObjectFactory.GetField("CallId", eFieldType.LONG));
			
			Fields.Add(DbObjectFactory.GetField("AskDerivation", eFieldType.LONG));

			Fields.Add(DbObjectFactory.GetField("AskRecover", eFieldType.DATE));

			return DbObjectFactory.GetTable(CALL_TABLE_NAME, Fields);
		}

		/// <summary>
		/// Merge two databases
		/// </summary>
		/// <param name="Database1">First database</param>
		/// <param name="Database2">Second database</param>
		/// <returns>The merged database</returns>
		private static IDbDatabase MergeDatabases(IDbDatabase Database1, IDbDatabase Database2)
		{
			// When exactly one side is null, the other is returned as it is, without copying.
			if(Database1!=null && Database2==null)
				return Database1;
			if(Database1==null && Database2!=null)
				return Database2;

			IDbDatabase Db=DbObjectFactory.GetDatabaseStructure();
			// Every table of the first database is merged with the second database's table of the
			// same key. MergeTables returns the first table unchanged when the second is null.
			foreach(IDbTable t1 in Database1)
			{
				Db.Add(MergeTables(t1, Database2[t1.Key]));				
			}

			// The second pass adds only tables that Database2 has and the first pass did not
			// produce. For example, defaults {AskListe, AskAppel} and a file with {AskListe,
			// Extra} give AskListe merged, AskAppel, and Extra.
			foreach(IDbTable t2 in Database2)
			{
				if (!Db.ContainsKey(t2.Key))
					Db.Add(MergeTables(t2, Database1[t2.Key]));
			}
			
			return Db;
		}

		/// <summary>
		/// Merge two tables
		/// </summary>
		/// <param name="Table1">First table</param>
		/// <param name="Table2">Last table</param>
		/// <returns>The merged table</returns>
		private static IDbTable MergeTables(IDbTable Table1, IDbTable Table2)
		{
			// As with databases, a null side returns the other table unmerged.
			if(Table1!=null && Table2==null)
				return Table1;
			if(Table1==null && Table2!=null)
				return Table2;

			// Tables whose names differ are not merged; the first is returned and the second's
			// fields are dropped.
			if (Table1.TableName!=Table2.TableName)
				return Table1;

			IDbTable Table=DbObjectFactory.GetTable(Table1.TableName);

			// The first table's fields go in first, so on a key clash the first definition stays.
			// For example, default AskTelephone as TEXT plus an XML AskTelephone as MEMO yields
			// TEXT. Only the second table's new keys are appended after.
			foreach(IDbField Field in Table1.Fields)
			{
				Table.Fields.Add(Field);				
			}

			foreach(IDbField Field in Table2.Fields)
			{
				if (!Table.Fields.ContainsKey(Field.Key))
					Table.Fields.Add(Field);
			}

			return Table;
		}


		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public static ICallStates GetStates()
		{
			// The catalogue is created on the first call and the same object is returned to every
			// later caller, including CreateReport, which uses it to look up state names.
			if(_StatesInstance==null)
			{
				_StatesInstance=new CallStates();			
			}
			return _StatesInstance;
		}

		/// <summary>
		/// 
		/// </summary>
		private class SyvonixList:ISyvonixList, IEventProgress, IExceptionable
		{
			/// <summary>
			/// Format of the query that removes a record
			/// </summary>
			private const string DELETE_FORMAT="DELETE FROM AskListe WHERE AskInterview={0}";

			/// <summary>
			/// 
			/// </summary>
			private string _strFileName=string.Empty;

			/// <summary>
			/// 
			/// </summary>
			private IDbDatabase _Db;

			/// <summary>
			/// 
			/// </summary>
			private IDbFieldCollection _SyvonixFields;

			/// <summary>
			/// 
			/// </summary>
			private Query _InputQuery;

			/// <summary>
			/// 
			/// </summary>
			private Exception _LastException;

			/// <summary>
			/// 
			/// </summary>
			private int _lastPercentage=0;

			/// <summary>
			/// 
			/// </summary>
			private string _lastStatus=string.Empty;

			/// <summary>
			/// 
			/// </summary>
			public SyvonixList()
			{				
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="FileName"></param>
			public SyvonixList(string FileName)
			{
				// Opening an existing file reads its live structure through the file's connection
				// string rather than using the default schema.
				_strFileName=FileName;				
				string ConnString=string.Format(Query.ACCESS_CNX, _strFileName);
				_Db=DbObjectFactory.GetDatabaseStructure(ConnString);

				// Some files spell the over-callback column with a lower-case b. The field is
				// renamed to FIELD_IS_OVER_CALL_BACK in the in-memory schema only, so later
				// lookups such as Clean's ContainsKey find it under the current spelling. Nothing
				// is written to the file here.
				if (_Db.ContainsKey(ListFactory.LIST_TABLE_NAME))
				{
					if (_Db[ListFactory.LIST_TABLE_NAME].Fields.ContainsKey("AskIsOverCallback"))
					{
						// The field is cloned and renamed, then put back with Replace under the
						// old key instead of being removed and re-added.
						IDbField Field=_Db[LIST_TABLE_NAME].Fields["AskIsOverCallback"].Clone();
						Field.Name=FIELD_IS_OVER_CALL_BACK;

						_Db[LIST_TABLE_NAME].Fields.Replace("AskIsOverCallback", Field);
					}
				}
			}

			
			/// <summary>
			/// Gets the file name
			/// </summary>
			/// <value></value>
			public string FileName
			{
				get { return _strFileName; }				
			}

			/// <summary>
			/// 
			/// </summary>
			public IDbDatabase Database
			{
				// This is null until either the file constructor or CreateNew has filled _Db.
				get { return _Db; }
			}

			#region Creates the list
			
			/// <summary>
			/// Creates a new list
			/// </summary>
			/// <param name="OutputFileName">Specifies the name of output file</param>
			/// <param name="InputConnectionString">Specifies the connection string to access the input data</param>
			/// <param name="TableName">Specifies the name of the input table to import</param>
			/// <param name="ColumnNames">Specifies the columns of the input table to import</param>
			/// <param name="ColumnTypes">Specifies the types of the input table to import</param>
			/// <param name="TelephoneColumnName">Specifies the name of the column that represent the telephone</param>
			/// <param name="EmailColumnName">Specifies the name of the column that represent the email</param>
			/// <param name="PrefixWithZero">Specifies whether the telephone field must be prefix with 0</param>
			/// <returns>Return true if success, otherwise return false</returns>
			public bool CreateNew(string OutputFileName, string InputConnectionString, string TableName , ArrayList ColumnNames, ArrayList ColumnTypes, string TelephoneColumnName, string EmailColumnName, bool PrefixWithZero)
			{				
				// The steps must run in this order. _Db must hold the schema before
				// CreateDBStructure adds source columns to it, and ConnectToInputDb must set
				// _InputQuery before CreateDBStructure and FillData read from the source. Each
				// failed step returns false with _LastException already set.
				FireEvent("Preparing the output file...");
				_strFileName=OutputFileName;
				// The schema comes from GetListStructure, so any extra fields from the structure
				// XML file also become columns of the new file.
				_Db=ListFactory.GetListStructure();
				// Only the built-in defaults are kept as the reference set. GetRecord copies a
				// field from a source column of the same name only when the field is not in this
				// set, so XML-only and imported columns are filled from the source while built-in
				// fields take defaults.
				_SyvonixFields=ListFactory.GetDefaultAskList().Fields;

				FireEvent("Establish connection to the input data source...");
				if(!ConnectToInputDb(InputConnectionString))
				{
					return false;
				}

				FireEvent("Creates the structure of the output file...");
				if(!CreateDBStructure(TableName, ColumnNames, ColumnTypes))
				{
					return false;
				}

				FireEvent("Fill the output file...");
				// No column links are given, so GetRecord matches source columns to list fields by
				// identical name.
				if(!FillData(TableName, TelephoneColumnName, EmailColumnName, null, PrefixWithZero))
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="ConnectionString"></param>
			/// <param name="TableName"></param>
			/// <param name="ColumnLinks"></param>
			/// <param name="PrefixWithZero"></param>
			/// <returns></returns>
			public bool MergeList(string ConnectionString, string TableName, Hashtable ColumnLinks, bool PrefixWithZero)
			{
				// This appends rows from another source into the current file. FillData reads _Db,
				// so the object must have been opened on an existing file or created first.
				_SyvonixFields=ListFactory.GetDefaultAskList().Fields;

				FireEvent("Establish connection to the input data source...");
				if(!ConnectToInputDb(ConnectionString))
				{
					return false;
				}

				FireEvent("Adding new records...");				
				// ColumnLinks maps list field names to source column names. The telephone mapping
				// is read out so FillData can apply the zero prefix. An empty string means no
				// telephone override.
				string TelephoneColumn=(ColumnLinks!=null && ColumnLinks.ContainsKey(ListFactory.FIELD_TELEPHONE)) ? ColumnLinks[ListFactory.FIELD_TELEPHONE].ToString() : string.Empty;
				// An empty email column means no email override is applied here, though AskEmail
				// is still copied when ColumnLinks links it.
				if(!FillData(TableName, TelephoneColumn, string.Empty, ColumnLinks, PrefixWithZero))
				{
					return false;
				}

				return true;
			}

			#endregion
			#region Export the list
			
			/// <summary>
			/// 
			/// </summary>
			/// <param name="FileName"></param>
			/// <param name="FieldsName"></param>
			/// <param name="SQLQuery"></param>
			/// <param name="SQLQueryForCount"></param>
			/// <param name="AddCallWhenList"></param>
			/// <param name="PrefixWithZero"></param>
			/// <returns></returns>
			public bool Export(string FileName, ArrayList FieldsName, string SQLQuery, string SQLQueryForCount, bool AddCallWhenList, bool PrefixWithZero )
			{				
				// The export connects to the list file itself, reads a record count for progress,
				// then opens the data reader and chooses the writer by the target file's
				// extension.
				FireEvent("Establish connection to the list ...");

				//Determines the count of records to export
				string ConnectionString=string.Format(Query.ACCESS_CNX, _strFileName);
				if(!ConnectToInputDb(ConnectionString))
				{
					return false;
				}

				// The count query must return a column named CountOfRecord whose value unboxes as
				// a 32-bit int.
				IDataReader _CountReader=_InputQuery.GetReader(SQLQueryForCount);
				if (_CountReader == null)
				{
					_LastException=new Exception("Cannot determines the count of records to export");
					return false;
				}
				int Count = 0;
				try
				{
					// When the count query returns no row, Count stays 0.
					if (_CountReader.Read())
						Count = (int)_CountReader["CountOfRecord"];	
					
					_CountReader.Close();
				}
				catch(Exception ex)
				{
					_LastException=new Exception("Cannot determines the count of records to export.\r\n" + ex.Message);
					return false;
				}

				//Gets the connection to the output file
				IDataReader _exportReader=_InputQuery.GetReader(SQLQuery);
				FileInfo Fi=new FileInfo(FileName);
				// FileInfo.Extension includes the leading dot, and a switch on a string compares
				// case-sensitively. An extension spelled differently from the FileExtension
				// constants falls to the default branch.
				switch(Fi.Extension)
				{
					case FileExtension.EXCEL:
						return ExportToExcel(FileName, FieldsName, _exportReader, Count);
					case FileExtension.CSV:
						return ExportToCSV(FileName, FieldsName, _exportReader, Count);
					case FileExtension.LIST:
						IDataReader _CallReader=null;
						int CallRecordCount=0;
						if (AddCallWhenList)
						{
							// The export query is used as a subquery and joined on AskInterview,
							// so only calls belonging to exported rows are counted. SQLQuery must
							// therefore expose an AskInterview column.
							string CallSQLCount="SELECT Count([AskAppel].AskInterview) AS CountOfCall FROM [AskAppel] INNER JOIN (" + SQLQuery + ") as t ON AskAppel.AskInterview = t.AskInterview;";
							IDataReader _CountCallReader=_InputQuery.GetReader(CallSQLCount);
							if(_CountCallReader!=null)
							{
								if(_CountCallReader.Read())
									CallRecordCount=(int)_CountCallReader["CountOfCall"];					
					
								_CountCallReader.Close();
							}
							// The same join supplies the call rows themselves, which ExportToList
							// re-links to the new row ids.
							string SQLCall="SELECT [AskAppel].* FROM [AskAppel] INNER JOIN (" + SQLQuery + ") as t ON AskAppel.AskInterview = t.AskInterview;";
							_CallReader=_InputQuery.GetReader(SQLCall);						
						}
						// When AddCallWhenList is false, _CallReader stays null and the count
						// stays 0. ExportToList reads them only when its ExportCall flag is true.
						return ExportToList(FileName, FieldsName, _exportReader, Count, AddCallWhenList, _CallReader, CallRecordCount, PrefixWithZero);
					case FileExtension.ACCESS:
						return ExportToAccess(FileName, FieldsName, _exportReader, Count);
					default:
						// An unknown extension closes the already-opened data reader before
						// failing.
						_exportReader.Close();
						_LastException=new Exception("Incorrect file extension");
						return false;
				}
			}
			#endregion

			/// <summary>
			/// 
			/// </summary>
			/// <returns></returns>
			public DataTable GetRecords()
			{
				FireEvent("Establish connection to the list ...");
				string ConnectionString=string.Format(Query.ACCESS_CNX, _strFileName);
				if(!ConnectToInputDb(ConnectionString))
				{
					return null;
				}

				// All list rows are returned in id order. DataTable.Load consumes the reader,
				// which is then closed.
				string SqlQuery="SELECT * FROM [" + ListFactory.LIST_TABLE_NAME + "] ORDER BY [" + ListFactory.FIELD_LIST_ID + "];";
				IDataReader Reader=_InputQuery.GetReader(SqlQuery);
				DataTable Output=new DataTable();
				Output.Load(Reader);
				Reader.Close();				

				return Output;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="Fields"></param>
			/// <returns></returns>
			public bool AddFields(IDbFieldCollection Fields)
			{				
				FireEvent("Establish connection to the list ...");
				string ConnectionString=string.Format(Query.ACCESS_CNX, _strFileName);
				if(!ConnectToInputDb(ConnectionString))
				{
					return false;
				}

				// One ALTER TABLE runs per field, in collection order. On the first failure it
				// returns false, and columns added before that remain in the file.
				int _nIndex=0;
				foreach(IDbField Field in Fields)
				{
					// Each column definition text comes from the field's own GetFieldDefinition.
					string SqlQuery=string.Format("ALTER TABLE {0} ADD COLUMN {1}", ListFactory.LIST_TABLE_NAME, Field.GetFieldDefinition());
					if(!_InputQuery.Execute(SqlQuery))
					{
						_LastException=_InputQuery.LastException;
						return false;
					}
					_nIndex++;
					// Progress is the share of fields done, truncated. With three fields the
					// events carry 33, 66 and 100.
					FireEvent(CalculatePercentage(_nIndex, Fields.Count), string.Format("Fields '{0}' added ({1}/{2})", Field.Name, _nIndex, Fields.Count));
				}
				return true;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="FieldsName"></param>
			/// <returns></returns>
			public bool RemoveFields(ArrayList FieldsName)
			{
				FireEvent("Establish connection to the list ...");
				string ConnectionString=string.Format(Query.ACCESS_CNX, _strFileName);
				if(!ConnectToInputDb(ConnectionString))
				{
					return false;
				}

				// Columns are dropped one at a time by the names given, inserted into the SQL
				// without brackets. The first failure stops the loop, and earlier drops are kept.
				int _nIndex=0;
				for(int i=0 ; i<FieldsName.Count ; i++)
				{
					string SqlQuery=string.Format("ALTER TABLE {0} DROP COLUMN {1}", ListFactory.LIST_TABLE_NAME, FieldsName[i].ToString());
					if(!_InputQuery.Execute(SqlQuery))
					{
						_LastException=_InputQuery.LastException;
						return false;
					}
					_nIndex++;
					FireEvent(CalculatePercentage(_nIndex, FieldsName.Count), string.Format("Fields '{0}' removed ({1}/{2})", FieldsName[i].ToString(), _nIndex, FieldsName.Count));
				}
				return true;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="FieldsName"></param>
			/// <returns></returns>
			public bool RenameFields(Hashtable FieldsName)
			{
				FireEvent("Establish connection to the list ...");
				string ConnectionString=string.Format(Query.ACCESS_CNX, _strFileName);
				if(!ConnectToInputDb(ConnectionString))
				{
					return false;
				}				
				// The whole name table is handed to Query.Rename in one call. Progress is only
				// reported, as 100, after it succeeds.
				bool bResult=_InputQuery.Rename(ListFactory.LIST_TABLE_NAME, FieldsName);
				if(!bResult)
				{
					_LastException=_InputQuery.LastException;
					return false;
				}
				FireEvent(100, "Fields successfully renamed");
				return true;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="FieldsName"></param>
			/// <returns></returns>
			public DataTable SearchDuplicates(ArrayList FieldsName)
			{
				FireEvent("Establish connection to the list ...");
				string ConnectionString=string.Format(Query.ACCESS_CNX, _strFileName);
				if(!ConnectToInputDb(ConnectionString))
				{
					return null;
				}

				// The join condition matches each selected field against the grouped subquery. For
				// example, fields AskTelephone and AskEmail give
				// (AskListe.[AskTelephone]=d.[AskTelephone]) AND
				// (AskListe.[AskEmail]=d.[AskEmail]).
				string JoinCondition=string.Empty;
				for(int i=0 ; i<FieldsName.Count ; i++)
				{
					if (JoinCondition!=string.Empty)
						JoinCondition+=" AND ";

					JoinCondition+=string.Format("({0}.[{1}]=d.[{1}])", ListFactory.LIST_TABLE_NAME, FieldsName[i].ToString());					
				}

				// Joining the table to the groups that occur more than once returns every member
				// of each duplicate group, including the row RemoveDuplicates would keep. Rows
				// with a null key never satisfy the equality join.
				string SqlQuery=string.Format("SELECT {0}.* FROM {0} INNER JOIN ({1}) AS d ON ({2});", ListFactory.LIST_TABLE_NAME ,GetDuplicateQuery(FieldsName), JoinCondition);
				IDataReader Reader=_InputQuery.GetReader(SqlQuery);
				if (Reader==null)
				{
					_LastException=new Exception("Cannot execute the query\r\n" + _InputQuery.LastException.Message);
					return null;
				}
				DataTable Output=new DataTable();
				Output.Load(Reader);
				Reader.Close();				

				return Output;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="FieldsName"></param>
			/// <param name="Rules"></param>
			/// <returns></returns>
			public bool RemoveDuplicates(ArrayList FieldsName, eRemoveDuplicatesRules Rules)
			{
				FireEvent("Establish connection to the list ...");
				string ConnectionString=string.Format(Query.ACCESS_CNX, _strFileName);
				if(!ConnectToInputDb(ConnectionString))
				{
					return false;
				}

				// KeepFirstItem keeps the smallest id in each group. Every other rule value keeps
				// the largest.
				string AggFunct=string.Empty;
				switch(Rules)
				{
					case eRemoveDuplicatesRules.KeepFirstItem:
						AggFunct="Min";
						break;
					default:
						AggFunct="Max";
						break;
				}

				// JoinCondition ties list rows to the duplicate groups (d). LinkCondition is the
				// comma list of group columns selected and grouped on. GroupBy, despite its name,
				// is the ON condition that ties list rows to the aggregated groups (m).
				string JoinCondition=string.Empty;
				string LinkCondition=string.Empty;
				string GroupBy=string.Empty;
				for(int i=0 ; i<FieldsName.Count ; i++)
				{
					if (JoinCondition!=string.Empty)
						JoinCondition+=" AND ";

					JoinCondition+=string.Format("({0}.[{1}]=d.[{1}])", ListFactory.LIST_TABLE_NAME, FieldsName[i].ToString());	
					
					if (LinkCondition!=string.Empty)
						LinkCondition+=",";
					LinkCondition+=string.Format("d.[{0}]", FieldsName[i].ToString());

					if (GroupBy!=string.Empty)
						GroupBy+=" AND ";
					GroupBy+=string.Format("({0}.[{1}]=m.[{1}])", ListFactory.LIST_TABLE_NAME, FieldsName[i].ToString());
				}

				// The aggregate query yields one row per duplicate group carrying the id to keep.
				// For AskTelephone with Min it reads SELECT Min(AskListe.[AskInterview]) AS
				// MinOfId, d.[AskTelephone] FROM AskListe INNER JOIN (...) AS d ON ... GROUP BY
				// d.[AskTelephone].
				string AggQuery=string.Format("SELECT {0}({1}.[{2}]) AS {0}OfId, {3} FROM {1} INNER JOIN ({4}) AS d ON {5} GROUP BY {3}", AggFunct, ListFactory.LIST_TABLE_NAME, ListFactory.FIELD_LIST_ID, LinkCondition, GetDuplicateQuery(FieldsName), JoinCondition);
				// This selects every row of a duplicate group except the kept one. For example,
				// ids 4, 7 and 9 share a phone; with Min, 4 is kept and 7 and 9 are selected.
				string SqlQuery=string.Format("SELECT [AskInterview] FROM AskListe INNER JOIN ({0}) AS m ON {1} WHERE AskListe.[AskInterview]<>m.{2}OfId", AggQuery, GroupBy, AggFunct);
				IDataReader Reader=_InputQuery.GetReader(SqlQuery);			
				// A failure is reported only when the query recorded an exception.
				if (Reader==null && _InputQuery.LastException!=null)
				{
					_LastException=new Exception("Cannot remove the items\r\n" + _InputQuery.LastException.Message);
					return false;
				}				
				
				// The DELETE statements are collected while reading and run together in one
				// Execute call after the reader is closed, so no reader is open on the table while
				// rows are removed.
				QueryTransaction Transaction=new QueryTransaction();
				while(Reader.Read())
				{
					Transaction.Add(string.Format("DELETE FROM {0} WHERE [{1}]={2}", ListFactory.LIST_TABLE_NAME, ListFactory.FIELD_LIST_ID, Reader[ListFactory.FIELD_LIST_ID]));
				}
				Reader.Close();

				if (!_InputQuery.Execute(Transaction))
				{
					_LastException=new Exception("Cannot remove the items\r\n" + _InputQuery.LastException.Message);
					return false;
				}

				return true;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="FieldsName"></param>
			/// <returns></returns>
			private string GetDuplicateQuery(ArrayList FieldsName)
			{
				// This builds the grouping subquery shared by SearchDuplicates and
				// RemoveDuplicates. For [AskTelephone] it produces SELECT [AskTelephone],
				// Count([AskTelephone]) AS CountOfAskTelephone FROM AskListe GROUP BY
				// [AskTelephone] HAVING (Count([AskTelephone])>1).
				string Select=string.Empty;
				string GroupBy=string.Empty;
				string Having=string.Empty;

				for(int i=0 ; i<FieldsName.Count ; i++)
				{
					if (Select!=string.Empty)
						Select+=",";
					
					Select+=string.Format("[{0}], Count([{0}]) AS CountOf{0}", FieldsName[i].ToString());

					if (GroupBy!=string.Empty)
						GroupBy+=",";
					GroupBy+="[" + FieldsName[i].ToString() + "]";

					if(Having!=string.Empty)
						Having+=" AND ";					
					// Every field's count must exceed one, so a group is kept only when it holds
					// at least two non-null values in each selected field.
					Having+=string.Format("(Count([{0}])>1)", FieldsName[i].ToString());					
				}

				return string.Format("SELECT {0} FROM {1} GROUP BY {2} HAVING {3}", Select, ListFactory.LIST_TABLE_NAME ,GroupBy, Having);
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="Record"></param>
			/// <returns></returns>
			public bool AddRecord(IDbFieldCollection Record)
			{
				FireEvent("Establish connection to the list ...");
				string ConnectionString=string.Format(Query.ACCESS_CNX, _strFileName);
				if(!ConnectToInputDb(ConnectionString))
				{
					return false;
				}
				// The result and working-priority fields are removed from the collection passed in
				// before the insert, so these columns are never written here. The same five
				// removals guard every AddRecord and UpdateRecord path.
				Record.RemoveAt(ListFactory.FIELD_LAST_TELEPHONY_RESULT);
				Record.RemoveAt(ListFactory.FIELD_LAST_TELEPHONE_SUB_RESULT);
				Record.RemoveAt(ListFactory.FIELD_LAST_WEB_RESULT);
				Record.RemoveAt(ListFactory.FIELD_TELEPHONY_WORKING_PRIORITY);
				Record.RemoveAt(ListFactory.FIELD_WEB_WORKING_PRIORITY);
				// The INSERT is built from whatever fields remain in the record.
				string InsertQuery=Query.GetInsertQuery(ListFactory.LIST_TABLE_NAME, Record);
				if(!_InputQuery.Execute(InsertQuery))
				{
					_LastException=new Exception("Cannot add record.\r\n"+_InputQuery.LastException.Message);
					return false;
				}
				
				return true;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="Records"></param>
			/// <returns></returns>
			public bool AddRecord(ArrayList Records)			
			{
				FireEvent("Establish connection to the list ...");
				string ConnectionString=string.Format(Query.ACCESS_CNX, _strFileName);
				if(!ConnectToInputDb(ConnectionString))
				{
					return false;
				}
				int _nIndex=0;
				// Each element must be an IDbFieldCollection. Inserts run one by one, the first
				// failure stops the loop, and rows inserted before it stay.
				for(int i=0 ; i<Records.Count ; i++)
				{
					IDbFieldCollection Record=(IDbFieldCollection)Records[i];
					Record.RemoveAt(ListFactory.FIELD_LAST_TELEPHONY_RESULT);
					Record.RemoveAt(ListFactory.FIELD_LAST_TELEPHONE_SUB_RESULT);
					Record.RemoveAt(ListFactory.FIELD_LAST_WEB_RESULT);
					Record.RemoveAt(ListFactory.FIELD_TELEPHONY_WORKING_PRIORITY);
					Record.RemoveAt(ListFactory.FIELD_WEB_WORKING_PRIORITY);
					string InsertQuery=Query.GetInsertQuery(ListFactory.LIST_TABLE_NAME, Record);
					if(!_InputQuery.Execute(InsertQuery))
					{
						_LastException=new Exception("Cannot add the record.\r\n"+_InputQuery.LastException.Message);
						return false;
					}
					_nIndex++;
					FireEvent(CalculatePercentage(_nIndex, Records.Count), string.Format("The record was added ({0}/{1})", _nIndex, Records.Count));
				}
				return true;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="Record"></param>
			/// <returns></returns>
			public bool UpdateRecord(IDbFieldCollection Record)
			{				
				FireEvent("Establish connection to the list ...");
				string ConnectionString=string.Format(Query.ACCESS_CNX, _strFileName);
				if(!ConnectToInputDb(ConnectionString))
				{
					return false;
				}

				// Stripping the same five fields keeps an update from overwriting result or
				// working-priority values.
				Record.RemoveAt(ListFactory.FIELD_LAST_TELEPHONY_RESULT);
				Record.RemoveAt(ListFactory.FIELD_LAST_TELEPHONE_SUB_RESULT);
				Record.RemoveAt(ListFactory.FIELD_LAST_WEB_RESULT);
				Record.RemoveAt(ListFactory.FIELD_TELEPHONY_WORKING_PRIORITY);
				Record.RemoveAt(ListFactory.FIELD_WEB_WORKING_PRIORITY);
				// The row is matched by its id, so the record must contain AskInterview with a
				// non-null value. Id 42 gives " WHERE AskInterview=42".
				string _strWhere=" WHERE " + ListFactory.FIELD_LIST_ID + "=" + Record[ListFactory.FIELD_LIST_ID].Value.ToString();
				string UpdateQuery=Query.GetUpdateQuery(ListFactory.LIST_TABLE_NAME, Record, _strWhere);
				if(!_InputQuery.Execute(UpdateQuery))
				{
					_LastException=new Exception("Cannot update record.\r\n"+_InputQuery.LastException.Message);
					return false;
				}
				return true;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="Records"></param>
			/// <returns></returns>
			public bool UpdateRecord(ArrayList Records)
			{
				FireEvent("Establish connection to the list ...");
				string ConnectionString=string.Format(Query.ACCESS_CNX, _strFileName);
				if(!ConnectToInputDb(ConnectionString))
				{
					return false;
				}
				int _nIndex=0;
				for(int i=0 ; i<Records.Count ; i++)
				{
					IDbFieldCollection Record=(IDbFieldCollection)Records[i];
					Record.RemoveAt(ListFactory.FIELD_LAST_TELEPHONY_RESULT);
					Record.RemoveAt(ListFactory.FIELD_LAST_TELEPHONE_SUB_RESULT);
					Record.RemoveAt(ListFactory.FIELD_LAST_WEB_RESULT);
					Record.RemoveAt(ListFactory.FIELD_TELEPHONY_WORKING_PRIORITY);
					Record.RemoveAt(ListFactory.FIELD_WEB_WORKING_PRIORITY);
					string _strWhere=" WHERE " + ListFactory.FIELD_LIST_ID + "=" + Record[ListFactory.FIELD_LIST_ID].Value.ToString();
					string UpdateQuery=Query.GetUpdateQuery(ListFactory.LIST_TABLE_NAME, Record, _strWhere);
					if(!_InputQuery.Execute(UpdateQuery))
					{
						_LastException=new Exception("Cannot update the record.\r\n"+_InputQuery.LastException.Message);
						return false;
					}
					_nIndex++;
					FireEvent(CalculatePercentage(_nIndex, Records.Count), string.Format("The record (id:{0}) was updated ({1}/{2})", Record[ListFactory.FIELD_LIST_ID].Value, _nIndex, Records.Count));
				}
				return true;
			}
			
			/// <summary>
			/// 
			/// </summary>
			/// <param name="Id"></param>
			/// <returns></returns>
			public bool DeleteRecord(int Id)
			{
				FireEvent("Establish connection to the list ...");
				string ConnectionString=string.Format(Query.ACCESS_CNX, _strFileName);
				if(!ConnectToInputDb(ConnectionString))
				{
					return false;
				}
				// The id is formatted into DELETE_FORMAT. A missing id is not reported as an error
				// by this code; only a failed Execute is.
				string SqlQuery=string.Format(DELETE_FORMAT, Id.ToString());
				if(!_InputQuery.Execute(SqlQuery))
				{
					_LastException=new Exception("Cannot remove the record.\r\n"+_InputQuery.LastException.Message);
					return false;
				}
				return true;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="Ids"></param>
			/// <returns></returns>
			public bool DeleteRecord(ArrayList Ids)
			{
				FireEvent("Establish connection to the list ...");
				string ConnectionString=string.Format(Query.ACCESS_CNX, _strFileName);
				if(!ConnectToInputDb(ConnectionString))
				{
					return false;
				}
				int _nIndex=0;
				// Ids are deleted one statement at a time. The first failure stops the loop, and
				// earlier deletions remain.
				for(int i=0 ; i<Ids.Count ; i++)
				{
					string SqlQuery=string.Format(DELETE_FORMAT, Ids[i].ToString());
					if(!_InputQuery.Execute(SqlQuery))
					{
						_LastException=new Exception("Cannot remove the record.\r\n"+_InputQuery.LastException.Message);
						return false;
					}
					_nIndex++;
					FireEvent(CalculatePercentage(_nIndex, Ids.Count), string.Format("The record (id:{0}) was removed ({1}/{2})", Ids[i].ToString(), _nIndex, Ids.Count));
				}
				return true;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <returns></returns>
			public ICallStates GetReport()
			{
				// The report runs its grouping queries at construction time against this
				// connection. The returned items keep the connection for later sub-state queries.
				string ConnectionString=string.Format(Query.ACCESS_CNX, _strFileName);
				if(!ConnectToInputDb(ConnectionString))
				{
					return null;
				}
				return new CallStates(_InputQuery);
			}

			#region ListEditor

				/// <summary>
				/// Close any connection to the file
				/// </summary>
				public void Close()
				{					
					// Nothing is done when no operation has connected yet.
					if (_InputQuery==null)
						return;

					try
					{
						// The Query held by QueryFactory for this connection string is removed
						// first, then the file is compacted. Any error in either step is ignored.
						QueryFactory.RemoveCacheQuery(_InputQuery.ConnectionString);
						if (_strFileName!=String.Empty)
							DbFile.Compact(_strFileName);
					}
					catch{}
				}
				
				/// <summary>
				/// Removes the call, and all dynamic properties
				/// </summary>
				/// <returns></returns>
				public bool Clean()
				{
					//Clean all
					FireEvent("Establish connection to the list ...");
					string ConnectionString=string.Format(Query.ACCESS_CNX, _strFileName);
					if(!ConnectToInputDb(ConnectionString))
					{
						return false;
					}


					// The table maps column names to the literal SQL text for their reset value.
					// The result and working-priority columns become Null, priority becomes 1 and
					// the over-callback flag becomes 0.
					Hashtable _Formats=new Hashtable();
					_Formats.Add(ListFactory.FIELD_LAST_TELEPHONY_RESULT, "Null");
					_Formats.Add(ListFactory.FIELD_LAST_TELEPHONE_SUB_RESULT, "Null");
					_Formats.Add(ListFactory.FIELD_LAST_WEB_RESULT, "Null");
					_Formats.Add(ListFactory.FIELD_TELEPHONY_WORKING_PRIORITY, "Null");
					_Formats.Add(ListFactory.FIELD_WEB_WORKING_PRIORITY, "Null");
					_Formats.Add(ListFactory.FIELD_PRIORITY, "1");
					_Formats.Add(ListFactory.FIELD_IS_OVER_CALL_BACK, "0");

					// Every other default field except telephone, email and the id is reset to the
					// literal its GetValueForQuery gives. Keys already present are not replaced,
					// so the explicit values above take precedence.
					IDbFieldCollection DefaultFields=ListFactory.GetDefaultAskList().Fields;
					foreach (IDbField f in DefaultFields)
					{
						if(!(f.Name==ListFactory.FIELD_TELEPHONE || f.Name==ListFactory.FIELD_EMAIL || f.Name==ListFactory.FIELD_LIST_ID || _Formats.ContainsKey(f.Name)))
						{							
							_Formats.Add(f.Name, f.GetValueForQuery());
						}
					}

					string _strQuery=string.Empty;
					// Only columns present in this file's schema go into the SET list, so a file
					// lacking a default column does not make the update fail.
					IDbFieldCollection CurrentFields=_Db[ListFactory.LIST_TABLE_NAME].Fields;
					foreach(object o in _Formats.Keys)
					{
						if(CurrentFields.ContainsKey(o.ToString()))
						{
							if(_strQuery!=string.Empty)
								_strQuery+=", ";
							// The assignments are comma-joined, for example AskPriority=1,
							// AskLastWebResult=Null, in the Hashtable's own key order.
							_strQuery+=	string.Format("{0}={1}", o.ToString(), _Formats[o].ToString());
						}
					}
					// The UPDATE has no WHERE clause, so every list row is reset in one statement.
					string SqlQuery=string.Format("Update {0} set {1};", ListFactory.LIST_TABLE_NAME, _strQuery);
					if(!_InputQuery.Execute(SqlQuery))
					{
						_LastException=new Exception("Cannot clean up the record in list.\r\n"+_InputQuery.LastException.Message);
						return false;
					}	

					//Traditional calls
					SqlQuery=string.Format("Update {0} set {1};", ListFactory.LIST_TABLE_NAME, string.Format("{0}={1}", ListFactory.FIELD_DEPRECATED_SURVEY_INTERVIEW, 0));
					_InputQuery.Execute(SqlQuery);

					// All call rows are deleted, whichever list row they belonged to.
					SqlQuery="DELETE FROM AskAppel;";
					if(!_InputQuery.Execute(SqlQuery))
					{
						_LastException=new Exception("Cannot clean up the calls.\r\n"+_InputQuery.LastException.Message);
						return false;
					}

					return true;
				}

				#region Upgrade file

					/// <summary>
					/// 
					/// </summary>
					/// <returns></returns>
					public bool IsUpToDate()
					{
						// The only test is whether the deprecated appointment-time column is
						// present. Any file without it counts as current.
						if(_Db[ListFactory.LIST_TABLE_NAME].Fields.ContainsKey(ListFactory.FIELD_DEPRECATED_APPOINTMENT_TIME))
							return false;

						return true;
					}

					/// <summary>
					/// 
					/// </summary>
					/// <returns></returns>
					public ISyvonixList UpgradeListFormat()
					{
						//Make connection to the old list
						FireEvent("Establish connection to the list ...");
						// The upgrade writes a new file next to the old one and leaves the old
						// file as it was.
						string ConnectionString=string.Format(Query.ACCESS_CNX, _strFileName);
						if(!ConnectToInputDb(ConnectionString))
						{
							return null;
						}

						//Made the list of field to export
						if (_SyvonixFields==null)
							_SyvonixFields=ListFactory.GetDefaultAskList().Fields;

						FireEvent("Initialize the fields to export...");
						// Path.ChangeExtension with null strips the extension. For example,
						// C:\lists\a.lst becomes C:\lists\a (Converted).lst.
						string FileName=Path.ChangeExtension(_strFileName, null) + " (Converted).lst";
						ArrayList FieldsName=new ArrayList();
						// Only user columns are listed here, meaning those neither deprecated nor
						// default. ExportToList adds the default fields itself and fills them from
						// deprecated columns through its rename map.
						foreach(IDbField f in _Db[LIST_TABLE_NAME].Fields)
						{
							if(!this.IsDeprecatedField(f.Name)	&& !_SyvonixFields.ContainsKey(f.Key) )
							{
								FieldsName.Add(f.Name);
							}
						}

						//Creates the readers
						FireEvent("Creates readers...");
						IDataReader _CountReader=_InputQuery.GetReader("SELECT count(AskInterview) AS CountOfItem FROM AskListe");
						if (_CountReader == null)
						{
							_LastException=new Exception("Cannot determines the count of record in list table\r\n"+_InputQuery.LastException.Message);
							return null;
						}
						// An empty count result is treated as a failure, and the message is taken
						// from the query's last exception.
						if (!_CountReader.Read())
						{
							_LastException=new Exception("Cannot determines the count of record in list table\r\n"+_InputQuery.LastException.Message);
							return null;
						}
						int Count = (int)_CountReader["CountOfItem"];
						_CountReader.Close();

						IDataReader _listReader=_InputQuery.GetReader("SELECT * FROM AskListe ORDER BY AskInterview");
						if (_listReader == null)
						{
							_LastException=new Exception("Cannot create reader to the list table.\r\n"+_InputQuery.LastException.Message);
							return null;
						}
						
						//Determines the number of call
						int CallCount=0;
						// The call count only feeds progress. If it cannot be read it stays 0 and
						// the upgrade goes on.
						IDataReader _CallCountReader=_InputQuery.GetReader("SELECT Count(*) AS CountOfItem FROM AskAppel");
						if (_CallCountReader!=null)
						{
							if(_CallCountReader.Read())
								CallCount = (int)_CallCountReader["CountOfItem"];
							_CallCountReader.Close();
						}

						IDataReader _CallReader=_InputQuery.GetReader("SELECT * FROM AskAppel");
						if (_CallReader == null)
						{
							_LastException=new Exception("Cannot create reader to the call table.\r\n"+_InputQuery.LastException.Message);
							// The list reader opened above is closed before failing, since nothing
							// else will consume it.
							_listReader.Close();
							return null;
						}

						// Calls are always carried across during an upgrade, and telephone numbers
						// are not prefixed with zero.
						if(!ExportToList(FileName, FieldsName, _listReader, Count, true, _CallReader, CallCount, false))
						{
							return null;
						}
						// A fresh object is opened on the converted file, so its _Db reflects the
						// new structure.
						return new SyvonixList(FileName);
					}
				#endregion


			#endregion

			#region Private methods

			/// <summary>
			/// Connection to the input database
			/// </summary>
			/// <param name="ConnectionString">Specifies the input's connection string</param>
			/// <returns>Return true if the connection success, otherwise return false</returns>
			private bool ConnectToInputDb(string ConnectionString)
			{
				// The stored percentage is reset so that text-only FireEvent calls at the start of
				// each operation report 0. _InputQuery is replaced on every call, including when
				// it points at the list file itself.
				_lastPercentage=0;
				_InputQuery=QueryFactory.GetQuery(ConnectionString);
				if (_InputQuery==null)
				{
					_LastException=new Exception("Cannot connect to the input data source");
					return false;
				}	

				return true;
			}

			/// <summary>
			/// Creates the output data structure
			/// </summary>
			/// <param name="TableName">Specifies the name of the input table to import</param>
			/// <param name="ColumnNames">Specifies the columns of the input table to import</param>
			/// <param name="ColumnTypes">Specifies the types of the input table to import</param>
			/// <returns>Return true if success, otherwise return false</returns>
			private bool CreateDBStructure(string TableName, ArrayList ColumnNames, ArrayList ColumnTypes)
			{
				// The source table's own field definitions provide each imported column's name and
				// original type.
				IDbFieldCollection Fields=_InputQuery.GetFields(TableName);
				if (Fields==null)
				{
					_LastException=new Exception("Cannot read the structure of source data");
					return false;
				}

				
				// Every requested column must exist in the source. The first missing name fails
				// the whole creation before the file is made.
				for(int i=0 ; i<ColumnNames.Count ; i++)
				{
					if(!Fields.ContainsKey(ColumnNames[i].ToString()))
					{
						_LastException=new Exception("Cannot found the column '" + ColumnNames[i].ToString()+ "' into the selected database");
						return false;
					}

					IDbField Field=Fields[ColumnNames[i].ToString()];					
					// ColumnTypes is optional and matched by position. A shorter list leaves the
					// remaining columns with their source types.
					if (ColumnTypes!=null && ColumnTypes.Count>i)
						Field.Type=(eFieldType)ColumnTypes[i];
						
					_Db[LIST_TABLE_NAME].Fields.Add(Field);
				}

				// The file is created from the whole schema, defaults plus imported columns, at
				// _strFileName.
				if (!_Db.CreateDatabase(_strFileName))
				{
					_LastException=_Db.LastException;
					return false;
				}
				return true;
			}

			/// <summary>
			/// Gets the output record based on the default format and a specific input record
			/// </summary>
			/// <param name="FieldsFormat"></param>
			/// <param name="Record">Specifies the input record</param>
			/// <param name="ColumnLinks">Defines the </param>
			/// <returns>Return the output record corresponding to the entry record</returns>
			private IDbFieldCollection GetRecord(IDbFieldCollection FieldsFormat, IDataReader Record, Hashtable ColumnLinks)
			{
				// The reader's schema lets the code check that a source column exists before
				// reading it, since indexing a missing column on a data reader throws.
				Hashtable Schema=Query.GetSchemaTable(Record);
				IDbFieldCollection Fields=DbObjectFactory.GetFieldCollection();
				foreach(IDbField field in FieldsFormat)
				{
					// Each output field copies name, type, index, auto-increment and nullability
					// from the format but starts without a value.
					IDbField _field=DbObjectFactory.GetField(field.Name, field.Type);
					_field.IndexName=field.IndexName;
					_field.IsAutoIncrement=field.IsAutoIncrement;
					_field.Nullable=field.Nullable;

					// The id is always marked auto-increment in the insert record, whatever the
					// format says.
					if (_field.Name==ListFactory.FIELD_LIST_ID)
						_field.IsAutoIncrement=true;

					bool FieldFilled=false;
					// Without links, only non-default fields are copied, from a source column of
					// the same name. With links, every field is eligible, but only through its
					// mapped source column; an unlinked field gets an empty name and stays
					// unfilled.
					if (!_SyvonixFields.ContainsKey(_field.Key) || ColumnLinks!=null)
					{
						string SourceColumnName=_field.Name;
						if(ColumnLinks!=null)
						{
							if (ColumnLinks.ContainsKey(SourceColumnName))
								SourceColumnName=ColumnLinks[SourceColumnName].ToString();
							else
								SourceColumnName=String.Empty;
						}

						// A source null leaves the field unfilled, so it takes the defaults below
						// instead of an explicit null.
						if(SourceColumnName!=String.Empty && Schema.ContainsKey(SourceColumnName) && Record[SourceColumnName]!=System.DBNull.Value)
						{
							_field.Value=Record[SourceColumnName];
							FieldFilled=true;
						}					
					}

					// Unfilled result, working-priority, Peneo, SkillPeneo and acknowledgement
					// fields are left out of the record entirely, so the INSERT omits them. The
					// quota flag is set to false and priority to 1. Any other unfilled field is
					// added with no value set.
					if(!FieldFilled)
					{
						if(field.Name==ListFactory.FIELD_LAST_TELEPHONY_RESULT || field.Name==ListFactory.FIELD_LAST_TELEPHONE_SUB_RESULT || field.Name==ListFactory.FIELD_LAST_WEB_RESULT || 
							field.Name==ListFactory.FIELD_TELEPHONY_WORKING_PRIORITY || field.Name==ListFactory.FIELD_WEB_WORKING_PRIORITY || 
							field.Name==ListFactory.FIELD_PENEO || field.Name==ListFactory.FIELD_SKILL_PENEO || field.Name==ListFactory.FIELD_ACKNOWLEDGE_MESSAGE)
							continue;
						if(field.Name==ListFactory.FIELD_QUOTA_REACHED)
							_field.Value=false;
						if(field.Name==ListFactory.FIELD_PRIORITY)
							_field.Value=1;
					}

					Fields.Add(_field);
				}
				return Fields;
			}

				

			/// <summary>
			/// 
			/// </summary>
			/// <param name="TableName"></param>
			/// <param name="TelephoneColumn"></param>
			/// <param name="EmailColumn"></param>
			/// <param name="ColumnLinks"></param>
			/// <param name="PrefixWithZero"></param>
			/// <returns></returns>
			private bool FillData(string TableName, string TelephoneColumn, string EmailColumn, Hashtable ColumnLinks, bool PrefixWithZero)
			{
				//get entry data source and make connection
				int RecordCount=0;
				// The source rows are counted first. The count drives progress and must be
				// positive.
				string SqlQuery="SELECT Count(*) AS CountOfRecord FROM [" + TableName + "];";
				IDataReader CountReader=_InputQuery.GetReader(SqlQuery);
				if (CountReader==null)
				{
					_LastException=_InputQuery.LastException;
					// Every failure path drops the cached input Query, and the output one too once
					// it exists.
					QueryFactory.RemoveCacheQuery(_InputQuery.ConnectionString);					
					return false;
				}
					
				if(CountReader.Read())
					RecordCount=(int)CountReader["CountOfRecord"];
				CountReader.Close();
				// An empty source table, or a count that cannot be read, is reported as a failure.
				if (RecordCount==0)
				{
					_LastException=new Exception("Cannot obtain the number of record");
					QueryFactory.RemoveCacheQuery(_InputQuery.ConnectionString);					
					return false;
				}
					
				Query OutputQuery=QueryFactory.GetQuery(String.Format(Query.ACCESS_CNX, _strFileName));
				if (OutputQuery==null)
				{
					_LastException=new Exception("Cannot connect to the target list file");
					QueryFactory.RemoveCacheQuery(_InputQuery.ConnectionString);					
					return false;
				}
				// A Query that comes back carrying an exception counts as a failed connection.
				if(OutputQuery.LastException!=null)
				{
					_LastException=OutputQuery.LastException;
					QueryFactory.RemoveCacheQuery(_InputQuery.ConnectionString);
					QueryFactory.RemoveCacheQuery(OutputQuery.ConnectionString);
					return false;
				}
								
				string ExportQuery="SELECT * FROM [" + TableName + "]";
				IDataReader ResultReader=_InputQuery.GetReader(ExportQuery);

				//Export data
				IDbFieldCollection Fields=_Db[LIST_TABLE_NAME].Fields;
				if (!FillData(OutputQuery, ResultReader, TelephoneColumn, EmailColumn, RecordCount, Fields, ColumnLinks, PrefixWithZero))
				{
					QueryFactory.RemoveCacheQuery(_InputQuery.ConnectionString);
					QueryFactory.RemoveCacheQuery(OutputQuery.ConnectionString);
					return false;
				}

				//Closes connection
				QueryFactory.RemoveCacheQuery(_InputQuery.ConnectionString);
				QueryFactory.RemoveCacheQuery(OutputQuery.ConnectionString);
				DbFile.Compact(_strFileName);

				//Terminate the exportation
				FireEvent(100, "The importation was successfully done.");			
				return true;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="Output"></param>
			/// <param name="Reader"></param>
			/// <param name="TelephoneColumn"></param>
			/// <param name="EmailColumn"></param>
			/// <param name="RecordCount"></param>
			/// <param name="ColumnLinks"></param>
			/// <param name="FieldsFormat"></param>
			/// <param name="PrefixWithZero"></param>
			/// <returns></returns>
			private bool FillData(Query Output, IDataReader Reader, string TelephoneColumn, string EmailColumn, int RecordCount, IDbFieldCollection FieldsFormat, Hashtable ColumnLinks, bool PrefixWithZero)
			{
				int Index=0;
				FireEvent("Import data...");
				
				// One row is read, converted by GetRecord, adjusted and inserted at a time, so
				// memory use does not grow with the size of the source.
				while(Reader.Read())
				{
					IDbFieldCollection Record=GetRecord(FieldsFormat, Reader, ColumnLinks);
					if(TelephoneColumn!=String.Empty)
					{
						string _strPhone=Reader[TelephoneColumn].ToString();
						// Zero is prefixed only when requested, for a non-empty number that does
						// not already start with 0. For example, 612345678 becomes 0612345678.
						if(PrefixWithZero && _strPhone!=String.Empty && !_strPhone.StartsWith("0"))
						{
							_strPhone=_strPhone.Insert(0, "0");
						}
						Record[ListFactory.FIELD_TELEPHONE].Value=_strPhone;
					}
					// The email value is copied as it is, including a source null.
					if(EmailColumn!=String.Empty)
						Record[ListFactory.FIELD_EMAIL].Value=Reader[EmailColumn];
					
					Index++;
					// Progress is raised before the insert. Row 1 of 4 reports 25.
					FireEvent(CalculatePercentage(Index, RecordCount), string.Format("Importing data ({0}/{1})", Index, RecordCount));

					string InsertQuery=Query.GetInsertQuery(ListFactory.LIST_TABLE_NAME, Record);
					// The first failed insert closes the reader and stops. Rows already inserted
					// stay in the output.
					if(!Output.Execute(InsertQuery))
					{
						_LastException=Output.LastException;
						Reader.Close();
						return false;
					}
				}
				
				Reader.Close();
				return true;
			}

			/// <summary>
			/// Calculate the percentage
			/// </summary>
			/// <param name="Current">Specifies the current mark</param>
			/// <param name="Total">Specifies the total value</param>
			/// <returns>The calculate result</returns>
			private int CalculatePercentage(int Current, int Total)
			{
				// Integer arithmetic truncates. For example, 1 of 3 gives 33 and 2 of 3 gives 66.
				return (Current*100)/Total;
			}

			#region Export

			/// <summary>
			/// 
			/// </summary>
			/// <param name="FileName"></param>
			/// <param name="FieldsName"></param>
			/// <param name="Reader"></param>
			/// <param name="RecordCount"></param>
			/// <returns></returns>
			private bool ExportToExcel(string FileName, ArrayList FieldsName, IDataReader Reader, int RecordCount)
			{
				FireEvent("Creates the output file...");
				
				// The workbook is created at the target path with a single sheet named after the
				// list table.
				xlsgen.CoXlsEngine XlsEngine=new xlsgen.CoXlsEngineClass();
				xlsgen.IXlsWorkbook Workbook=XlsEngine.New(FileName);
				xlsgen.IXlsWorksheet Sheet=Workbook.AddWorksheet(LIST_TABLE_NAME);

				FireEvent("Writes the row header...");
				for(int i=0 ; i<FieldsName.Count ; i++)
				{
					// Row 1 holds the header. Sheet rows and columns are 1-based, so field i goes
					// to column i+1.
					Sheet.set_Label(1, i+1, FieldsName[i].ToString());
				}
				// Data starts on row 2, so Index-1 is the record number used for progress.
				int Index=2;
				IDbFieldCollection Fields=_Db[LIST_TABLE_NAME].Fields;
				while(Reader.Read())
				{
					FireEvent(CalculatePercentage(Index-1, RecordCount), string.Format("Exporting records ({0}/{1})", Index-1, RecordCount));
					for(int j=0 ; j<FieldsName.Count ; j++)
					{
						// Each exported name must be a field of the list schema, because its type
						// chooses how the cell is written.
						IDbField Field=Fields[FieldsName[j].ToString()];

						// Null values leave the cell empty.
						if (Reader[FieldsName[j].ToString()]==System.DBNull.Value)
							continue;

						switch (Field.Type)
						{
							case eFieldType.LONG :
								string IntValue=Reader[FieldsName[j].ToString()].ToString();
								// Whole numbers pass through their string form to Int32, and
								// doubles likewise to Double.
								Sheet.set_Number(Index, j+1, System.Convert.ToInt32(IntValue));
								break;
							case eFieldType.DOUBLE :
								string DoubleValue=Reader[FieldsName[j].ToString()].ToString();
								Sheet.set_Float(Index, j+1, System.Convert.ToDouble(DoubleValue));
								break;
							case eFieldType.DATE :
								// Dates are written as dates when the engine accepts the text.
								// Otherwise the same text is written as a label.
								try
								{
									Sheet.set_Date(Index, j+1, Reader[FieldsName[j].ToString()].ToString());
								}
								catch
								{
									Sheet.set_Label(Index, j+1, Reader[FieldsName[j].ToString()].ToString());
								}
								break;
							// Booleans are written as text, using their ToString form.
							case eFieldType.BOOLEAN:
							case eFieldType.TEXT : 
							case eFieldType.MEMO :
								Sheet.set_Label(Index, j+1, Reader[FieldsName[j].ToString()].ToString());
								break;
						}
					}					
					Index++;
				}
				
				FireEvent(100, "End export, closing connections");
				Reader.Close();
				Workbook.Close();
				return true;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="FileName"></param>
			/// <param name="FieldsName"></param>
			/// <param name="Reader"></param>
			/// <param name="RecordCount"></param>
			/// <returns></returns>
			private bool ExportToAccess(string FileName, ArrayList FieldsName, IDataReader Reader, int RecordCount)
			{
				// The target database gets a single table with only the chosen fields. Each is
				// built fresh from name and type, so no index or auto-increment is carried over.
				IDbFieldCollection ImportFields=_Db[LIST_TABLE_NAME].Fields;
				IDbDatabase OutputDb=DbObjectFactory.GetDatabaseStructure();
				IDbTable OutputTable=DbObjectFactory.GetTable(ListFactory.LIST_TABLE_NAME);
				
				for(int i=0 ; i<FieldsName.Count ; i++)
				{
					IDbField Field=ImportFields[FieldsName[i].ToString()];
					OutputTable.Fields.Add(DbObjectFactory.GetField(FieldsName[i].ToString(), Field.Type));
				}
				OutputDb.Add(OutputTable);

				FireEvent("Creating file ...");
				OutputDb.CreateDatabase(FileName);
				string ConnectionString=string.Format(Query.ACCESS_CNX, FileName);
				Query OutputQuery=QueryFactory.GetQuery(ConnectionString);

				int Index=1;
				while(Reader.Read())
				{
					// Progress counts from 1, so the first row of 10 reports 10.
					FireEvent(CalculatePercentage(Index, RecordCount), string.Format("Exporting records ({0}/{1})", Index, RecordCount));
					IDbFieldCollection FieldCollection=DbObjectFactory.GetFieldCollection();
					for(int i=0 ; i<FieldsName.Count ; i++)
					{
						string FieldName=FieldsName[i].ToString();
						// The value is placed on the schema field, and a clone of that field is
						// added to this row's collection.
						ImportFields[FieldName].Value=Reader[FieldName];						
						FieldCollection.Add(ImportFields[FieldName].Clone());						
					}
					string ImportQuery=Query.GetInsertQuery(ListFactory.LIST_TABLE_NAME, FieldCollection);
					// The first failed insert closes the reader and disposes the output
					// connection.
					if(!OutputQuery.Execute(ImportQuery))
					{
						_LastException=OutputQuery.LastException;
						Reader.Close();
						OutputQuery.Dispose();
						return false;
					}
					Index++;
				}
				FireEvent(100, "Closing file");		
				OutputQuery.Dispose();
								
				Reader.Close();
				
				System.GC.Collect();

				// Compaction runs last. Its failure is reported through DbFile's own last
				// exception.
				if(!DbFile.Compact(FileName))
				{
					_LastException=DbFile.LastException;
					return false;
				}

				return true;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="FileName"></param>
			/// <param name="FieldsName"></param>
			/// <param name="ListReader"></param>
			/// <param name="RecordCount"></param>
			/// <param name="ExportCall"></param>
			/// <param name="CallReader"></param>
			/// <param name="CallRecordCount"></param>
			/// <param name="PrefixWithZero"></param>
			/// <returns></returns>
			private bool ExportToList(string FileName, ArrayList FieldsName, IDataReader ListReader, int RecordCount, bool ExportCall, IDataReader CallReader, int CallRecordCount, bool PrefixWithZero)
			{
				//Map the old field name to the new
				Hashtable DeprecatedFields=CreateMapForUpgrade(_Db[ListFactory.LIST_TABLE_NAME].Fields);

				// The built-in fields are needed here as the base of the output table, even when
				// this object was never used for an import.
				if (_SyvonixFields==null)
					_SyvonixFields=ListFactory.GetDefaultAskList().Fields;

				FireEvent("Initialize the fields to export...");
				Hashtable FieldsNameLink=new Hashtable();				
				// FieldsNameLink maps each output field name to the source column it reads from.
				// Default fields map to themselves unless the source still has the deprecated
				// name. For example, a source with AskDateRappel links AskAppTime to
				// AskDateRappel.
				foreach(IDbField af in _SyvonixFields)
				{
					string SourceFieldName=af.Name;
					if(DeprecatedFields.ContainsKey(af.Name))
						SourceFieldName=DeprecatedFields[af.Name].ToString();
					
					FieldsNameLink.Add(af.Name, SourceFieldName);
				}
				// Keeping each row's old id in an extra column lets the calls be re-linked once
				// the new file has given the rows new ids.
				if (ExportCall)
					FieldsNameLink.Add(FIELD_OLD_ASK_INTERVIEW, ListFactory.FIELD_LIST_ID);				

				// Chosen fields are added under their own names, read through the same
				// deprecated-name map, and skipped if already linked.
				foreach(Object f in FieldsName)
				{
					if (!FieldsNameLink.ContainsKey(f.ToString()))
					{						
						string SourceFieldName=f.ToString();
						if(DeprecatedFields.ContainsKey(f.ToString()))
							SourceFieldName=DeprecatedFields[f.ToString()].ToString();

						FieldsNameLink.Add(f.ToString(), SourceFieldName);
					}
				}
				//make the fields to export
				FireEvent("Creates the new output database...");

				IDbFieldCollection from=_Db[LIST_TABLE_NAME].Fields;
				IDbTable OutputTable=DbObjectFactory.GetTable(LIST_TABLE_NAME);

				// The output table has the default fields first, then source fields that are
				// linked and not yet present, so custom columns follow the built-in ones.
				foreach(IDbField f in _SyvonixFields)
				{
					OutputTable.Fields.Add(f.Clone());					
				}

				foreach(IDbField f in from)
				{
					if(FieldsNameLink.ContainsKey(f.Key) && !OutputTable.Fields.ContainsKey(f.Key))
					{
						IDbField Field=f.Clone();
						if(Field.Name==FIELD_LIST_ID)
						{
							Field.IsAutoIncrement=true;
							Field.IndexName="PRIMARYKEY";
						}
						OutputTable.Fields.Add(Field);
					}
				}

				if(ExportCall)
				{
					// The old-id column is a plain LONG. AddCallsData drops it again once calls
					// are re-linked.
					OutputTable.Fields.Add(DbObjectFactory.GetField(FIELD_OLD_ASK_INTERVIEW, eFieldType.LONG));
				}

				IDbDatabase Output=DbObjectFactory.GetDatabaseStructure();
				Output.Add(OutputTable);
				// An empty call table is always created. The temporary call table, with the same
				// fields, exists only when calls are exported.
				Output.Add(ListFactory.GetDefaultAskCall());

				if (ExportCall)
				{
					IDbTable TempCall=DbObjectFactory.GetTable(TEMPORARY_CALL_TABLE_NAME);
					TempCall.Fields=ListFactory.GetDefaultAskCall().Fields;					
					Output.Add(TempCall);
				}

				//Creates new database
				if (!Output.CreateDatabase(FileName))
				{
					_LastException=new Exception("Cannot creates the output database.\r\n" + Output.LastException.Message);
					return false;
				}

				//Fill the new database
				FireEvent("Fill data...");
				// The rows are written against the new file's table layout. Telephone and email
				// come from the source's own AskTelephone and AskEmail columns, so the source
				// reader must contain both.
				IDbFieldCollection OutputFields=Output[LIST_TABLE_NAME].Fields;
				string ConnectionString=String.Format(Query.ACCESS_CNX, FileName);
				Query OutputQuery=QueryFactory.GetQuery(ConnectionString);
				if (!FillData(OutputQuery, ListReader, ListFactory.FIELD_TELEPHONE, ListFactory.FIELD_EMAIL, RecordCount, OutputFields, FieldsNameLink, PrefixWithZero))
				{
					QueryFactory.RemoveCacheQuery(OutputQuery.ConnectionString);
					return false;
				}

				if(ExportCall)
				{
					// Calls are added only after all list rows exist, because re-linking needs the
					// new rows and their stored old ids.
					if(!AddCallsData(OutputQuery, CallReader, CallRecordCount))
					{
						return false;
					}
				}

				// The output connection is released before compacting the new file.
				QueryFactory.RemoveCacheQuery(OutputQuery.ConnectionString);
				FireEvent("Compact database...");
				DbFile.Compact(FileName);

				FireEvent(100, "The exportation was successfully done.");			
				return true;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="Output"></param>
			/// <param name="Reader"></param>
			/// <param name="RecordCount"></param>
			/// <returns></returns>
			private bool AddCallsData(Query Output, IDataReader Reader, int RecordCount)
			{
				FireEvent("Export the calls temporary...");
				// Calls are copied in two passes. They first go into the temporary table with
				// their old list ids, those ids are rewritten to the new ones, and then the rows
				// are copied into the real call table.
				IDbFieldCollection defaultCallFields=ListFactory.GetDefaultAskCall().Fields;
				int _nIndex=0;
				Hashtable _schema=Query.GetSchemaTable(Reader);
				while(Reader.Read())
				{
					// Each row starts from a clone of the default call fields, and only columns
					// the source reader has are filled.
					IDbFieldCollection _record=defaultCallFields.Clone();
					for(int i=0 ; i<_record.Count ; i++)
					{
						if (_schema.ContainsKey(_record[i].Name))
							_record[i].Value=Reader[_record[i].Name];
					}
					if(!Output.Execute(Query.GetInsertQuery(ListFactory.TEMPORARY_CALL_TABLE_NAME, _record)))
					{
						_LastException=Output.LastException;
						return false;
					}
					_nIndex+=1;
					FireEvent(CalculatePercentage(_nIndex, RecordCount), string.Format("Add temporary calls ({0}/{1})", _nIndex, RecordCount));
				}
				Reader.Close();
				
				FireEvent("Updating reference of temporary calls...");
				// The join on the stored old id replaces each temporary call's list id. For
				// example, list row 15 that became row 3 has its calls' AskInterview changed from
				// 15 to 3.
				string _strUpdatingReferenceQuery=string.Format("UPDATE {0} INNER JOIN {1} ON {0}.AskInterview = {1}.AskOldAskInterview SET {0}.AskInterview = [{1}]![AskInterview];", ListFactory.TEMPORARY_CALL_TABLE_NAME, ListFactory.LIST_TABLE_NAME);
				if (!Output.Execute(_strUpdatingReferenceQuery))
				{
					_LastException=new Exception("Cannot update the temporary calls with the new reference.\r\n" + Output.LastException.Message);
					return false;
				}

				FireEvent("Import definitive calls ...");
				_nIndex=0;
				string _tempCallQuery="SELECT * FROM tmpAskAppel";
				// The temporary table has exactly the default call fields, so every field is read
				// without a schema check.
				IDataReader _tempReader=Output.GetReader(_tempCallQuery);
				while(_tempReader.Read())
				{
					IDbFieldCollection _record=defaultCallFields.Clone();
					for(int i=0 ; i<_record.Count ; i++)
					{
						_record[i].Value=_tempReader[_record[i].Name];
					}
					if(!Output.Execute(Query.GetInsertQuery(ListFactory.CALL_TABLE_NAME, _record)))
					{
						_LastException=Output.LastException;
						return false;
					}
					_nIndex+=1;
					// The second pass reports progress against the same call count as the first.
					FireEvent(CalculatePercentage(_nIndex, RecordCount), string.Format("Add calls ({0}/{1})", _nIndex, RecordCount));
				}
				_tempReader.Close();

				FireEvent("Removes the temporary calls table...");
				_tempCallQuery="DROP TABLE tmpAskAppel";
				// Dropping the temporary table and the old-id column are best-effort steps. Their
				// results are not checked, and the method still returns true.
				Output.Execute(_tempCallQuery);

				FireEvent("Removes the old reference field...");
				_tempCallQuery="ALTER TABLE AskListe DROP COLUMN AskOldAskInterview";
				Output.Execute(_tempCallQuery);

				return true;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="FileName"></param>
			/// <param name="FieldsName"></param>
			/// <param name="Reader"></param>
			/// <param name="RecordCount"></param>
			/// <returns></returns>
			private bool ExportToCSV(string FileName, ArrayList FieldsName, IDataReader Reader, int RecordCount)
			{
				FireEvent("Write export file...");
				// The file is overwritten and written as UTF-8 through a StreamWriter.
				StreamWriter Writer=new StreamWriter(FileName, false, System.Text.Encoding.UTF8);
				string HeaderRow=string.Empty;
				FireEvent("Write header row...");
				// Header names are joined with commas and are not quoted.
				for(int i=0 ; i<FieldsName.Count ; i++)
				{
					if (HeaderRow!=string.Empty)
						HeaderRow+=",";
					HeaderRow+=FieldsName[i].ToString();
				}
				Writer.WriteLine(HeaderRow);
				IDbFieldCollection Fields=_Db[LIST_TABLE_NAME].Fields;
				int Index=2;
				while(Reader.Read())
				{
					string RowValues=string.Empty;
					
					// As in the Excel export, Index starts at 2, so Index-1 is the record number
					// shown.
					FireEvent(CalculatePercentage(Index-1, RecordCount), string.Format("Exporting records({0}/{1})", Index-1, RecordCount));
					
					for(int j=0 ; j<FieldsName.Count ; j++)
					{
						IDbField Field=Fields[FieldsName[j].ToString()];
						if(RowValues!=string.Empty)
							RowValues+=",";
						// A null value leaves an empty slot between the commas.
						if (Reader[FieldsName[j].ToString()]==System.DBNull.Value)
						{
							RowValues+=string.Empty;
						}
						else
						{
							switch (Field.Type)
							{
								// Numbers, dates and booleans are written with their ToString
								// form, which follows the current culture.
								case eFieldType.LONG :
									RowValues+=Reader[FieldsName[j].ToString()].ToString();
									break;
								case eFieldType.DOUBLE :
									RowValues+=Reader[FieldsName[j].ToString()].ToString();
									break;
								case eFieldType.DATE :
									RowValues+=Reader[FieldsName[j].ToString()].ToString();
									break;
								case eFieldType.BOOLEAN:
									RowValues+=Reader[FieldsName[j].ToString()].ToString();
									break;
								case eFieldType.TEXT : 
								case eFieldType.MEMO :
									// Text and memo values are quoted, with embedded quotes
									// doubled. For example, He said "hi" becomes "He said ""hi""".
									RowValues+="\"" + Reader[FieldsName[j].ToString()].ToString().Replace("\"", "\"\"")+ "\"";
									break;
							}
						}
						
					}
					Writer.WriteLine(RowValues);
					Index++;
				}
								
				FireEvent(100, "End export, closing file");
				Reader.Close();
				Writer.Close();
				return true;
			}
			#endregion


			#region Upgrading

			/// <summary>
			/// 
			/// </summary>
			/// <param name="OldFields"></param>
			/// <returns></returns>
			private Hashtable CreateMapForUpgrade(IDbFieldCollection OldFields)
			{
				//Creates the map
				Hashtable _mapper=new Hashtable();
				// The map is keyed by the current name and holds the deprecated column actually
				// present in the file. An old file with AskLastState gives AskLastTelephonyResult
				// mapped to AskLastState.
				foreach(IDbField _f in OldFields)
				{
					string _strExportedField=string.Empty;
					
					switch(_f.Name)
					{
						case ListFactory.FIELD_DEPRECATED_APPOINTMENT_IMPORTANCE:
							_strExportedField=ListFactory.FIELD_APPOINTMENT_IMPORTANCE;
							break;
						case ListFactory.FIELD_DEPRECATED_APPOINTMENT_MESSAGE:
							_strExportedField=ListFactory.FIELD_APPOINTMENT_MESSAGE;
							break;
						case ListFactory.FIELD_DEPRECATED_APPOINTMENT_TIME:
							_strExportedField=ListFactory.FIELD_APPOINTMENT_TIME;
							break;
						case ListFactory.FIELD_DEPRECATED_CALL_NOW:
							_strExportedField=ListFactory.FIELD_CALL_NOW;
							break;
						case ListFactory.FIELD_DEPRECATED_LAST_TELEPHONE_SUB_RESULT:
							_strExportedField=ListFactory.FIELD_LAST_TELEPHONE_SUB_RESULT;
							break;
						case ListFactory.FIELD_DEPRECATED_LAST_TELEPHONY_RESULT:
							_strExportedField=ListFactory.FIELD_LAST_TELEPHONY_RESULT;
							break;						
						case ListFactory.FIELD_DEPRECATED_SURVEY_INTERVIEW:
							_strExportedField=ListFactory.FIELD_SURVEY_INTERVIEW;
							break;
					}
					if (_strExportedField!=string.Empty)
						_mapper.Add(_strExportedField, _f.Name);
				}

				return _mapper;
			}


			/// <summary>
			/// The same seven deprecated names that CreateMapForUpgrade renames are excluded when
			/// UpgradeListFormat collects user columns, so their data moves only under the current
			/// names.
			/// </summary>
			private bool IsDeprecatedField(string FieldName)
			{
				switch(FieldName)
				{
					case ListFactory.FIELD_DEPRECATED_APPOINTMENT_IMPORTANCE:
					case ListFactory.FIELD_DEPRECATED_APPOINTMENT_MESSAGE:
					case ListFactory.FIELD_DEPRECATED_APPOINTMENT_TIME:
					case ListFactory.FIELD_DEPRECATED_CALL_NOW:					
					case ListFactory.FIELD_DEPRECATED_LAST_TELEPHONE_SUB_RESULT:
					case ListFactory.FIELD_DEPRECATED_LAST_TELEPHONY_RESULT:
					case ListFactory.FIELD_DEPRECATED_SURVEY_INTERVIEW:
						return true;
					default:
						return false;
				}				
			}
			#endregion		

			#endregion

			#region IExceptionable Members
		
			/// <summary>
			/// Gets the last exception that occurred
			/// </summary>
			public Exception LastException
			{
				get{return _LastException;}
			}

			#endregion

			#region IEventProgress Members

			/// <summary>
			/// 
			/// </summary>
			public event OnProgress Progress=delegate{};

			/// <summary>
			/// 
			/// </summary>
			/// <param name="Text"></param>
			public void FireEvent(string Text)
			{
				// The text-only overload reuses the last percentage, and the percentage-only
				// overload reuses the last text.
				FireEvent(_lastPercentage, Text);
			}
			
			/// <summary>
			/// 
			/// </summary>
			/// <param name="Percentage"></param>
			public void FireEvent(int Percentage)
			{
				FireEvent(Percentage, _lastStatus);
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="Percentage"></param>
			/// <param name="Text"></param>
			public void FireEvent(int Percentage, string Text)
			{
				// Both values are stored before raising, so the next partial call continues from
				// them. Progress starts with an empty handler, so it can be raised with no
				// subscribers.
				_lastStatus=Text;
				_lastPercentage=Percentage;
				Progress(this, new EventProgressArgs(Percentage, Text));
			}

			
			#endregion
		}

		#region Call states

		/// <summary>
		/// 
		/// </summary>
		private class CallStates:BasicListBase<ICallStateItem>, ICallStates
		{
			/// <summary>
			/// 
			/// </summary>
			private const string CALL_STATES_FILE_NAME="ListerCallStates.xml";

			/// <summary>
			/// 
			/// </summary>
			private const string XML_ROOT="CallStates";

			/// <summary>
			/// 
			/// </summary>
			private const string XML_VERSION="Version";

			/// <summary>
			/// 
			/// </summary>
			private const string XML_STATE="State";
			
			/// <summary>
			/// 
			/// </summary>
			private const string XML_ATT_ID="Id";

			/// <summary>
			/// 
			/// </summary>
			private const string XML_ATT_NAME="Name";

			/// <summary>
			/// 
			/// </summary>
			private const string XML_ATT_TYPE="Type";
			
			/// <summary>
			/// 
			/// </summary>
			private Query _MyQuery;
			
			/// <summary>
			/// 
			/// </summary>
			public CallStates()
			{
				// Catalogue mode loads state names from the XML file beside the program, falling
				// back to built-in defaults.
				Init();
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="ListQuery"></param>
			public CallStates(Query ListQuery)
			{
				// Report mode does not read the XML file. It fills the list with one counted item
				// per distinct last result in the given list file.
				_MyQuery=ListQuery;
				CreateReport();
			}
			
			/// <summary>
			/// 
			/// </summary>
			private void Init()
			{
				string FilePath=AppDomain.CurrentDomain.BaseDirectory + "\\" + CALL_STATES_FILE_NAME;
				if (File.Exists(FilePath))
				{
					XmlDocument document=new XmlDocument();
					// As with the structure file, external DTDs and entities are not resolved.
					document.XmlResolver=null;
					try
					{
						document.Load(FilePath);
						ParseRoot(document.DocumentElement);					
					}
					catch{}
				}

				// An empty catalogue gets the defaults and is written back, so a missing or
				// unreadable file is replaced.
				if (Count==0)
				{
					InitDefault();
					Save(FilePath);
				}
			}

			/// <summary>
			/// 
			/// </summary>
			private void InitDefault()
			{
				// The defaults are telephony codes 0 to 28, web code 0 and web codes 1000 to 1004.
				// Names are translated from keys of the form callState{n}, so code 1002 uses
				// callState1002 and both code-0 states share callState0.
				for(int i=0 ; i<29 ; i++)
				{
					Add(i, eStateType.Telephony, Translations.t(string.Format(ListFactory.TRANSLATION_KEY_FORMAT ,i)));
				}

				Add(0, eStateType.Web, Translations.t(string.Format(ListFactory.TRANSLATION_KEY_FORMAT, 0)));
				for(int i=1000 ; i<1005 ; i++)
				{
					Add(i, eStateType.Web, Translations.t(string.Format(ListFactory.TRANSLATION_KEY_FORMAT ,i)));					
				}
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="Root"></param>
			private void ParseRoot(XmlNode Root)
			{
				// Each child node is parsed first, then the catalogue is brought up to the latest
				// version.
				foreach(XmlNode n in Root.ChildNodes)
				{
					ParseNode(n);					
				}

				// A root without a version attribute is treated as version 520.
				string Version=eVersion.VERSION_520;
				if(Root.Attributes[XML_VERSION]!=null)
				{
					Version=Root.Attributes[XML_VERSION].Value;
				}

				// The upgrade steps chain. A 520 file gets telephony states 22 to 24 and becomes
				// 521, then gets 25 to 28 and becomes 522. Any version other than the latest
				// causes a rewrite with the latest version, even an unrecognised one that adds
				// nothing.
				if(Version!=eVersion.LATEST_VERSION)
				{
					if(Version==eVersion.VERSION_520)
					{
						Add(22, eStateType.Telephony, Translations.t(string.Format(ListFactory.TRANSLATION_KEY_FORMAT ,22)));
						Add(23, eStateType.Telephony, Translations.t(string.Format(ListFactory.TRANSLATION_KEY_FORMAT ,23)));
						Add(24, eStateType.Telephony, Translations.t(string.Format(ListFactory.TRANSLATION_KEY_FORMAT ,24)));
						Version=eVersion.VERSION_521;
					}
					if(Version==eVersion.VERSION_521)
					{
						Add(25, eStateType.Telephony, Translations.t(string.Format(ListFactory.TRANSLATION_KEY_FORMAT ,25)));
						Add(26, eStateType.Telephony, Translations.t(string.Format(ListFactory.TRANSLATION_KEY_FORMAT ,26)));
						Add(27, eStateType.Telephony, Translations.t(string.Format(ListFactory.TRANSLATION_KEY_FORMAT ,27)));
						Add(28, eStateType.Telephony, Translations.t(string.Format(ListFactory.TRANSLATION_KEY_FORMAT ,28)));
						Version=eVersion.VERSION_522;
					}
					Save(AppDomain.CurrentDomain.BaseDirectory + "\\" + CALL_STATES_FILE_NAME);
				}
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="Node"></param>
			private void ParseNode(XmlNode Node)
			{
				// A node missing any of the id, name or type attributes is ignored.
				if (Node.Attributes[XML_ATT_ID]==null)
					return;

				if (Node.Attributes[XML_ATT_NAME]==null)
					return;
				
				if (Node.Attributes[XML_ATT_TYPE]==null)
					return;

				// A non-numeric id or type throws here. Inside Init that ends parsing, and the
				// nodes already added are kept.
				int StateCode=Convert.ToInt32(Node.Attributes[XML_ATT_ID].Value);					
				string Name=Node.Attributes[XML_ATT_NAME].Value;
				// The type attribute holds the enum's integer value, matching what Save writes.
				eStateType Type=(eStateType)Convert.ToInt32(Node.Attributes[XML_ATT_TYPE].Value);

					
				Add(StateCode, Type, Name);
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="FilePath"></param>
			private void Save(string FilePath)
			{
				System.Text.StringBuilder _strXml=new System.Text.StringBuilder();
				// The root always carries the latest version, so a saved file is not upgraded
				// again on the next load.
				_strXml.Append("<" + XML_ROOT + " " + XML_VERSION + "=\"" + eVersion.LATEST_VERSION + "\" >");
				foreach(ICallStateItem csi in this)
				{
					_strXml.Append("<" + XML_STATE + " ");
					_strXml.Append(XML_ATT_ID + "=\"" + csi.StateCode.ToString() + "\" ");
					_strXml.Append(XML_ATT_TYPE + "=\"" + ((int)csi.Type).ToString() + "\" ");
					// The name is passed through XmlHelper.CleanAttribute before being placed
					// between quotes, while ids and types are written as integers.
					_strXml.Append(XML_ATT_NAME + "=\"" + XmlHelper.CleanAttribute(csi.Name) + "\" ");
					_strXml.Append(@"/>");
				}
				_strXml.Append("</" + XML_ROOT + ">");
				// The whole file is overwritten in one write, as UTF-8.
				StreamWriter Writer=new StreamWriter(FilePath, false, System.Text.Encoding.UTF8);
				Writer.Write(_strXml.ToString());
				Writer.Close();				
			}

			/// <summary>
			/// 
			/// </summary>
			private void CreateReport()
			{
				// Names are looked up by code alone, and the first catalogue item for a code wins.
				// Code 0 therefore takes the telephony name, since InitDefault adds it before the
				// web one.
				Hashtable Infos=new Hashtable();
				foreach(ICallStateItem csi in GetStates())
				{
					if (!Infos.ContainsKey(csi.StateCode))
					{
						Infos.Add(csi.StateCode, csi);
					}
				}
				
				// One row is returned per distinct last telephony result, with the number of list
				// rows holding it, ordered by result.
				string SelectQuery="SELECT " + ListFactory.FIELD_LAST_TELEPHONY_RESULT + ", Count(" + ListFactory.FIELD_LIST_ID +") AS CountOfStateTel " +
					" FROM " + ListFactory.LIST_TABLE_NAME + " GROUP BY " + ListFactory.FIELD_LAST_TELEPHONY_RESULT +
					" ORDER BY " + ListFactory.FIELD_LAST_TELEPHONY_RESULT;

				IDataReader Reader=_MyQuery.GetReader(SelectQuery);
				if (Reader!=null)
				{
					while(Reader.Read())
					{
						ICallStateItem csi=null;
						// Rows never given a result are grouped under code -1 with a fixed name.
						if (Reader[ListFactory.FIELD_LAST_TELEPHONY_RESULT]==System.DBNull.Value)
						{
							csi=new CallStateItem(-1, eStateType.Telephony, "Never call");
						}
						else
						{
							// A result code with no catalogue entry is named by its own number.
							csi=(ICallStateItem)Infos[Reader[ListFactory.FIELD_LAST_TELEPHONY_RESULT]];
							if (csi==null)
								csi=new CallStateItem((int)Reader[ListFactory.FIELD_LAST_TELEPHONY_RESULT], eStateType.Telephony, Reader[ListFactory.FIELD_LAST_TELEPHONY_RESULT].ToString());
						}
						// Each report item keeps the count and the connection, so GetSubStates can
						// query the file later.
						Add(new CallStateItem(csi.StateCode, eStateType.Telephony, csi.Name, (int)Reader["CountOfStateTel"], _MyQuery));
					}
					Reader.Close();
				}
				
				// The web results get the same grouping, with nulls shown under code -1 as never
				// connected.
				SelectQuery="SELECT " + ListFactory.FIELD_LAST_WEB_RESULT + ", Count(" + ListFactory.FIELD_LIST_ID +") AS CountOfStateWeb " +
					" FROM " + ListFactory.LIST_TABLE_NAME + " GROUP BY " + ListFactory.FIELD_LAST_WEB_RESULT +
					" ORDER BY " +ListFactory.FIELD_LAST_WEB_RESULT;
				
					
				Reader=_MyQuery.GetReader(SelectQuery);
				if(Reader!=null)
				{
					while(Reader.Read())
					{
						ICallStateItem csi=null;
						if (Reader[ListFactory.FIELD_LAST_WEB_RESULT]==System.DBNull.Value)
						{
							csi=new CallStateItem(-1, eStateType.Web, "Never connected");
						}
						else
						{
							csi=(ICallStateItem)Infos[Reader[ListFactory.FIELD_LAST_WEB_RESULT]];
							if (csi==null)
								csi=new CallStateItem((int)Reader[ListFactory.FIELD_LAST_WEB_RESULT], eStateType.Web, Reader[ListFactory.FIELD_LAST_WEB_RESULT].ToString());
						}
						Add(new CallStateItem(csi.StateCode, eStateType.Web, csi.Name, (int)Reader["CountOfStateWeb"], _MyQuery));
					}
					Reader.Close();
				}
			}

			/// <summary>
			/// 
			/// </summary>
			/// <param name="StateCode"></param>
			/// <param name="Type"></param>
			/// <param name="Name"></param>
			public void Add(int StateCode, eStateType Type, string Name)
			{
				// Catalogue entries carry no count and no connection.
				Add(new CallStateItem(StateCode,Type, Name));
			}

			/// <summary>
			/// Versions of the call states file
			/// </summary>
			private sealed class eVersion
			{
				/// <summary>
				/// Versions are compared as strings, so only an exact match counts.
				/// </summary>
				public const string VERSION_520="520";
				public const string VERSION_521="521";
				public const string VERSION_522="522";
				public const string LATEST_VERSION=VERSION_522;
			}
		}		

		/// <summary>
		/// 
		/// </summary>
		private class CallStateItem:ICallStateItem
		{
			/// <summary>
			/// 
			/// </summary>
			private Query _MyQuery;

			/// <summary>
			/// 
			/// </summary>
			private int _nStateCode;

			/// <summary>
			/// 
			/// </summary>
			private eStateType _nType;

			/// <summary>
			/// 
			/// </summary>
			private string _strName=String.Empty;

			/// <summary>
			/// 
			/// </summary>
			private int _ReportCount;
			
			/// <summary>
			/// 
			/// </summary>
			/// <param name="StateCode"></param>
			/// <param name="Type"></param>
			/// <param name="Name"></param>
			public CallStateItem(int StateCode, eStateType Type, string Name)
			{
				// This constructor is used for catalogue entries. It leaves the count at 0 and the
				// connection null.
				_nStateCode=StateCode;
				_nType=Type;		
				_strName=Name;
			}
			
			/// <summary>
			/// 
			/// </summary>
			/// <param name="StateCode"></param>
			/// <param name="Type"></param>
			/// <param name="Name"></param>
			/// <param name="ReportCount"></param>
			/// <param name="ListQuery"></param>
			public CallStateItem(int StateCode, eStateType Type, string Name, int ReportCount, Query ListQuery)
			{
				// This constructor is used for report entries, which carry a row count and the
				// list connection used by GetSubStates.
				_nStateCode=StateCode;
				_nType=Type;				
				_strName=Name;
				_ReportCount=ReportCount;
				_MyQuery=ListQuery;
			}

			/// <summary>
			/// 
			/// </summary>
			public int StateCode
			{
				get{return _nStateCode;}
			}

			/// <summary>
			/// 
			/// </summary>
			public eStateType Type
			{
				get{return _nType;}
			}

			/// <summary>
			/// 
			/// </summary>
			public string Name
			{
				get{return _strName;}
			}

			/// <summary>
			/// 
			/// </summary>
			public int ReportCount
			{
				get{ return _ReportCount; }
			}

			/// <summary>
			/// 
			/// </summary>
			/// <returns></returns>
			public ICallSubStates GetSubStates()
			{					
				// Only telephony states have sub-states, and anything else gets null.
				if (_nType !=eStateType.Telephony)
					return null;

				string SelectQuery=string.Empty;
				if (_nType ==eStateType.Telephony)
				{
					// This groups by result and sub-result, keeping only this state's code. For
					// code 5 the clause is HAVING (AskLastTelephonyResult=5).
					SelectQuery=string.Format("SELECT {0},{1}, Count({1}) AS CountOfSub FROM {2} GROUP BY {0}, {1} HAVING ({0}={3}) ORDER BY {0}, {1};",
						ListFactory.FIELD_LAST_TELEPHONY_RESULT,
						ListFactory.FIELD_LAST_TELEPHONE_SUB_RESULT,
						ListFactory.LIST_TABLE_NAME,
						_nStateCode);
				}
				if (SelectQuery==string.Empty)
					return null;
				IDataReader Reader=_MyQuery.GetReader(SelectQuery);
				if (Reader==null)
					return null;

				CallSubStates Output=new CallSubStates();

				while(Reader.Read())
				{
					// Rows with a null sub-result are not included.
					if(Reader[ListFactory.FIELD_LAST_TELEPHONE_SUB_RESULT]!=DBNull.Value)
					{
						Output.Add(new CallSubStateItem((int)Reader[ListFactory.FIELD_LAST_TELEPHONE_SUB_RESULT], (int)Reader["CountOfSub"]));
					}
				}

				Reader.Close();
				// A breakdown is returned only when there are at least two distinct non-null
				// sub-results. Zero or one gives null.
				if (Output.Count<=1)
					return null;
					    
				return Output;
			}

			/// <summary>
			/// 
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				// The display form joins code and name, for example 5. Busy.
				return _nStateCode.ToString() + ". " + _strName;
			}		
		}	

		/// <summary>
		/// 
		/// </summary>
		private class CallSubStates: BasicListBase<ICallSubStateItem>, ICallSubStates
		{
		}

		/// <summary>
		/// 
		/// </summary>
		private class CallSubStateItem:ICallSubStateItem
		{
			/// <summary>
			/// 
			/// </summary>
			private int _nCode;
			
			/// <summary>
			/// 
			/// </summary>
			private int _nReportCount;
			
			/// <summary>
			/// 
			/// </summary>
			/// <param name="SubStateCode"></param>
			/// <param name="ReportCount"></param>
			public CallSubStateItem(int SubStateCode, int ReportCount)
			{
				_nCode=SubStateCode;
				_nReportCount=ReportCount;				
			}
			
			/// <summary>
			/// 
			/// </summary>
			public int SubStateCode
			{
				get{return _nCode;}
			}


			/// <summary>
			/// 
			/// </summary>
			public int ReportCount
			{
				get{ return _nReportCount; }
			}
		}
		#endregion	
	}	
}
