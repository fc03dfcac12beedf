/*
 * Keeps a database schema in memory and turns it into Access DDL and SQL literals. DbObjectFactory
 * builds a DbDatabase in one of three ways: empty, from the tables and fields a Query reports for
 * a live connection, or from XML. A DbDatabase holds DbTable objects keyed by table name, and each
 * DbTable holds a DbFieldCollection keyed by field name. ToXml walks the same tree and writes it
 * back as nested Database, Table, Fields and Field elements, which the XmlNode constructors can
 * read again. CreateDatabase makes the file and then runs each table's CREATE TABLE and CREATE
 * INDEX statements, which the tables build from their fields' definitions.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using ADODB;
using ADOX;


namespace ElneFen.SyvonixDAL
{
    /// <summary>
    /// The integer values are written into the Field element's Type attribute and parsed back with
    /// Convert.ToInt32, so renumbering them changes how stored XML is read; GetFieldType maps each
    /// one to an Access column type.
    /// </summary>
    public enum eFieldType
    {
        LONG = 0,
        DOUBLE = 1,
        BOOLEAN = 2,
        DATE = 3,
        TEXT = 4,
        MEMO = 5,
    }

    /// <summary>
    /// Tables are looked up through the hash list by their Key, which DbTable sets to the table
    /// name.
    /// </summary>
    public interface IDbDatabase : IXmlSerializable, IHashListGeneric<IDbTable>, IExceptionable
    {
        bool CreateDatabase(string FilePath);
    }

    /// <summary>
    /// Key is the field name, so a field collection is indexed by field name.
    /// </summary>
    public interface IDbField : IXmlSerializable, IHashListItem, ICloneable<IDbField>
    {
        string GetValueForQuery();

        string GetFieldDefinition();

        bool IsAutoIncrement { get; set; }

        string Name { get; set; }

        string IndexName { get; set; }

        eFieldType Type { get; set; }

        object Value { get; set; }

        bool ValueAsBool { get; set; }

        double ValueAsDouble { get; set; }

        int ValueAsInt { get; set; }

        string ValueAsString { get; set; }

        bool Nullable { get; set; }
    }

    public interface IDbTable : IXmlSerializable, IExceptionable, IHashListItem
    {
        string TableName { get; }

        IDbFieldCollection Fields { get; set; }

        string GetCreateQuery();

        string GetCreateIndexQuery();

        string GetDropQuery();
    }

    public interface IDbFieldCollection : IXmlSerializable, IHashListGeneric<IDbField>, ICloneable<IDbFieldCollection>
    {
    }

    /// <summary>
    /// convenient way to create all the database objects
    /// </summary>
    public sealed class DbObjectFactory
    {
        /// <summary>
        /// The table and field structure is read from the live database through Query.GetTables and
        /// Query.GetFields; no row data is loaded.
        /// </summary>
        public static IDbDatabase GetDatabaseStructure(string ConnectionString)
        {
            return new DbDatabase(ConnectionString);
        }

        /// <summary>
        /// create an empty database
        /// </summary>
        public static IDbDatabase GetDatabaseStructure()
        {
            return new DbDatabase();
        }

        /// <summary>
        /// Root must be a Database element carrying a Version attribute, or the returned database
        /// has no tables.
        /// </summary>
        public static IDbDatabase GetDatabaseStructure(XmlNode Root)
        {
            return new DbDatabase(Root);
        }

        public static IDbTable GetTable(string TableName, IDbFieldCollection Fields)
        {
            return new DbTable(TableName, Fields);
        }

        /// <summary>
        /// create an empty table
        /// </summary>
        public static IDbTable GetTable(string TableName)
        {
            return new DbTable(TableName);
        }

        /// <summary>
        /// create an empty fieldcollection
        /// </summary>
        public static IDbFieldCollection GetFieldCollection()
        {
            return new DbFieldCollection();
        }

        public static IDbFieldCollection GetFieldCollection(XmlNode Node)
        {
            return new DbFieldCollection(Node);
        }

        public static IDbField GetField(string Name, eFieldType Type)
        {
            return new DbField(Name, Type);
        }

        #region "Database"
        /// <summary>
        /// Hash list of tables keyed by table name; it can be filled from a live connection or from
        /// XML, and it can create a new Access file from its own contents.
        /// </summary>
        class DbDatabase : HashListGeneric<IDbTable>, IDbDatabase
        {
            public const string XML_ROOT = "Database";

            public const string XML_VERSION = "Version";

            /// <summary>
            /// Set only when CreateDatabase fails and never cleared, so after a later success it
            /// still holds the old error.
            /// </summary>
            private Exception _LastException;

            /// <summary>
            /// create an empty database
            /// </summary>
            public DbDatabase()
            {
            }

            /// <summary>
            /// create a database structure from an existing database
            /// </summary>
            /// <param name="ConnectionString"></param>
            public DbDatabase(string ConnectionString)
            {
                Query qr = QueryFactory.GetQuery(ConnectionString);
                string[] Tables = qr.GetTables();
                IDbTable newTable;
                // Each table in the order GetTables returns gets a DbTable holding the field
                // collection built by GetFields for that name.
                foreach (string TableName in Tables)
                {
                    newTable = new DbTable(TableName, qr.GetFields(TableName));
                    this.Add(newTable);
                }
            }

            /// <summary>
            /// create a database structure from an xml node
            /// </summary>
            /// <param name="Root"></param>
            public DbDatabase(XmlNode Root)
            {
                // A wrong element name or a missing Version attribute leaves the database empty
                // without an error; the version value itself is never read here.
                if (Root.Name != XML_ROOT) return;
                if (Root.Attributes[XML_VERSION] == null) return;

                XmlNode TableNode;
                for (int i = 0; i < Root.ChildNodes.Count; i++)
                {
                    TableNode = Root.ChildNodes[i];
                    // Only Table children are parsed; any other child element or text node is
                    // skipped.
                    if (TableNode.Name != DbTable.XML_ROOT) continue;
                    this.Add(new DbTable(TableNode));
                }

            }

            public string ToXml()
            {
                StringBuilder Xml = new StringBuilder();
                Xml.Append("<" + XML_ROOT);
                // The version written is always LATEST_VERSION, even for a structure loaded from
                // older XML, e.g. <Database Version="…"><Table Name="T">…</Table></Database>.
                Xml.Append(" " + XML_VERSION + "=\"" + ((int)ListFactory.eListVersion.LATEST_VERSION).ToString() + "\"" + ">");
                IEnumerator<IDbTable> e = GetEnumerator();
                while (e.MoveNext())
                {
                    Xml.Append(e.Current.ToXml());
                }
                Xml.Append("</" + XML_ROOT + ">");
                return Xml.ToString();
            }

            public Exception LastException
            {
                get { return _LastException; }
            }
                        
            /// <summary>
            /// create a new access database with every table define in the structure
            /// </summary>
            /// <param name="FilePath"></param>
            /// <returns></returns>
            public bool CreateDatabase(string FilePath)
            {
                // QueryFactory.CreateDatabase must create the empty file first; if it fails, no
                // statements are run and only a generic exception is recorded.
                if (!QueryFactory.CreateDatabase(FilePath))
                {
                    _LastException = new Exception("Cannot create database");
                    return false;
                }

                // The file path is substituted into the Access connection-string template so the
                // statements below run against the new file.
                string ConnectionString = string.Format(Query.ACCESS_CNX, FilePath);
                Query qr = QueryFactory.GetQuery(ConnectionString);
                IEnumerator<IDbTable> e = GetEnumerator();

                // Tables are created in enumeration order, each followed by its indexes. The first
                // failing statement stores qr.LastException, deletes the partly built file (any
                // error from the delete is swallowed) and returns false, so a false result leaves
                // no file on disk unless that delete failed.
                while (e.MoveNext())
                {
                    if (!qr.Execute(e.Current.GetCreateQuery()))
                    {
                        _LastException = qr.LastException;
                        try
                        {
                            System.IO.File.Delete(FilePath);
                        }
                        catch { }
                        return false;
                    }

                    // GetCreateIndexQuery joins its statements with ';'. Splitting with
                    // RemoveEmptyEntries means a table with no indexed fields runs nothing, rather
                    // than an empty statement.
                    foreach (string Query in e.Current.GetCreateIndexQuery().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!qr.Execute(Query))
                        {
                            _LastException = qr.LastException;
                            try
                            {
                                System.IO.File.Delete(FilePath);
                            }
                            catch { }
                            return false;
                        }
                    }
                }
                return true;
            }
        }
        #endregion

        #region "Table"
        /// <summary>
        /// One table of the schema: a name plus a field collection, able to emit its own CREATE
        /// TABLE, CREATE INDEX and DROP TABLE statements and its XML.
        /// </summary>
        class DbTable : IDbTable
        {
            public const string XML_ROOT = "Table";

            private const string XML_NAME = "Name";

            private Exception _LastException;

            private string _strTableName = string.Empty;
            /// <summary>
            /// Starts as an empty collection, so Fields is non-null unless a caller assigns null.
            /// </summary>
            private IDbFieldCollection _Fields = new DbFieldCollection();

            /// <summary>
            /// create an empty table
            /// </summary>
            public DbTable(string TableName)
            {
                _strTableName = TableName;
            }

            public DbTable(XmlNode Node)
            {
                // The node must be a Table element with a Name attribute; otherwise the table
                // keeps an empty name and no fields.
                if (Node.Name != DbTable.XML_ROOT) return;
                if (Node.Attributes[XML_NAME] == null) return;

                _strTableName = Node.Attributes[XML_NAME].Value;

                XmlNode Field;
                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    Field = Node.ChildNodes[i];
                    // Accepts both a Fields wrapper, as ToXml writes it, and bare Field children.
                    // A Fields element replaces the whole collection, so bare Field elements read
                    // before it are dropped, and ones read after it are added to it.
                    if (Field.Name == DbFieldCollection.XML_ROOT) _Fields = new DbFieldCollection(Field);
                    if (Field.Name != DbField.XML_ROOT) continue;
                    _Fields.Add(new DbField(Field));
                }
            }

            /// <summary>
            /// create a table with the specified fields
            /// </summary>
            public DbTable(string TableName, IDbFieldCollection Fields)
            {
                _strTableName = TableName;
                // Stores the caller's collection reference, so later changes made through either
                // the caller or Fields are seen by both.
                _Fields = Fields;
            }

            public string TableName
            {
                get { return _strTableName; }
            }

            public IDbFieldCollection Fields
            {
                get { return _Fields; }
                set { _Fields = value; }
            }

            public string GetCreateQuery()
            {
                // Definitions are joined with " ," placed before every field but the first. For
                // example, table T with an autoincrement field ID and a TEXT field Name gives
                // "CREATE TABLE [T]([ID] AUTOINCREMENT ,[Name] TEXT(255));".
                StringBuilder Fields = new StringBuilder();
                IEnumerator<IDbField> e = _Fields.GetEnumerator();

                string FieldSeparator = string.Empty;
                while (e.MoveNext())
                {
                    Fields.Append(FieldSeparator + e.Current.GetFieldDefinition());
                    FieldSeparator = " ,";
                }

                return string.Format("CREATE TABLE [{0}]({1});", _strTableName, Fields.ToString());
            }

            /// <summary>
            /// one CREATE INDEX a field that has an index name, separated by ";"
            /// </summary>
            public string GetCreateIndexQuery()
            {
                StringBuilder Queries = new StringBuilder();
                IEnumerator<IDbField> e = _Fields.GetEnumerator();
                while (e.MoveNext())
                {
                    // Fields whose IndexName is empty (the default) get no index.
                    if (e.Current.IndexName != string.Empty)
                    {
                        // The column name is not bracketed, unlike the index and table names. For
                        // example, table T with fields A (index IX_A), B (none) and C (index IX_C)
                        // gives "CREATE INDEX [IX_A] ON [T](A);CREATE INDEX [IX_C] ON [T](C)",
                        // with no trailing ';'.
                        Queries.Append((Queries.Length == 0 ? "" : ";") + string.Format("CREATE INDEX [{0}] ON [{1}]({2})",
                            e.Current.IndexName, _strTableName, e.Current.Name));
                    }
                }
                return Queries.ToString();
            }
            
            public string GetDropQuery()
            {
                return string.Format("DROP TABLE [{0}];", _strTableName);
            }

            public Exception LastException
            {
                get { return _LastException; }
            }

            public string ToXml()
            {
                StringBuilder Xml = new StringBuilder();
                Xml.Append("<" + XML_ROOT);
                // The table name passes through XmlHelper.CleanAttribute before being placed
                // inside the quoted attribute.
                Xml.AppendFormat(" {0}=\"{1}\"", XML_NAME, XmlHelper.CleanAttribute(_strTableName));
                Xml.Append(">");
                Xml.Append(_Fields.ToXml());
                Xml.Append("</" + XML_ROOT + ">");
                return Xml.ToString();
            }

            /// <summary>
            /// The hash-list key is the table name, so DbDatabase looks tables up by name.
            /// </summary>
            public string Key
            {
                get { return _strTableName; }
            }
        }
        #endregion

        #region "FieldCollection"
        /// <summary>
        /// Hash list of fields keyed by field name, serialized as a Fields element.
        /// </summary>
        class DbFieldCollection : HashListGeneric<IDbField>, IDbFieldCollection
        {
            public const string XML_ROOT = "Fields";

            public DbFieldCollection()
            {
            }

            public DbFieldCollection(XmlNode Node)
            {
                // A node that is not a Fields element yields an empty collection, and only Field
                // children are read.
                if (Node.Name != XML_ROOT) return;
                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    if (Node.ChildNodes[i].Name == DbField.XML_ROOT)
                    {
                        this.Add(new DbField(Node.ChildNodes[i]));
                    }
                }
            }

            public string ToXml()
            {
                StringBuilder Xml = new StringBuilder();
                Xml.Append("<" + XML_ROOT + ">");
                IEnumerator<IDbField> e = GetEnumerator();
                while (e.MoveNext())
                {
                    Xml.Append(e.Current.ToXml());
                }
                Xml.Append("</" + XML_ROOT + ">");
                return Xml.ToString();
            }

            /// <summary>
            /// Each field is cloned individually; DbField.Clone copies the Value reference, so a
            /// mutable value object would be shared between the two collections.
            /// </summary>
            public IDbFieldCollection Clone()
            {
                DbFieldCollection c = new DbFieldCollection();
                IEnumerator<IDbField> e = GetEnumerator();
                while (e.MoveNext())
                {
                    c.Add(e.Current.Clone());
                }
                return c;
            }
        }
        #endregion

        #region "Field"
        class DbField : IDbField
        {
            /// <summary>
            /// Boolean literals for SQL, matching the way Access stores True as -1 and False as 0.
            /// </summary>
            private const string TRUE_AS_STRING = "-1";

            private const string FALSE_AS_STRING = "0";

            public const string XML_ROOT = "Field";

            private const string XML_NAME = "Name";
            private const string XML_TYPE = "Type";
            private const string XML_AUTO_INCREMENT = "AutoIncrement";
            private const string XML_INDEX_NAME = "IndexName";
            private const string XML_NULLABLE = "Nullable";

            object m_oValue;
            eFieldType m_nType;
            bool m_isAutoIncrement;
            bool m_isNullable;
            
            private string m_strName = string.Empty;
            private string m_strIndexName = string.Empty;

            public DbField()
            {
            }

            public DbField(string Name, eFieldType Type, object Value)
            {
                m_strName = Name;
                m_nType = Type;
                m_oValue = Value;
            }

            public DbField(string Name, eFieldType Type)
            {
                m_strName = Name;
                m_nType = Type;
            }

            /// <summary>
            /// Name and Type are required; if either is missing, the field keeps an empty name and
            /// type LONG, the enum default of 0. AutoIncrement, IndexName and Nullable are
            /// optional, and when absent they stay false or empty.
            /// </summary>
            public DbField(XmlNode Node)
            {
                if (Node.Name != XML_ROOT) return;

                XmlAttributeCollection Attrs = Node.Attributes;
                if (Attrs[XML_NAME] == null) return;
                if (Attrs[XML_TYPE] == null) return;
                
                m_strName = Attrs[XML_NAME].Value;
                // Type must be an integer string; Convert.ToInt32 throws FormatException on
                // anything else.
                m_nType = (eFieldType)Convert.ToInt32(Attrs[XML_TYPE].Value);
                if (Attrs[XML_AUTO_INCREMENT] != null)
                {
                    m_isAutoIncrement = Convertor.ToBoolean(Attrs[XML_AUTO_INCREMENT].Value);
                }

                if (Attrs[XML_INDEX_NAME] != null)
                {
                    m_strIndexName = Attrs[XML_INDEX_NAME].Value;
                }

                if (Attrs[XML_NULLABLE] != null)
                {
                    m_isNullable = Convertor.ToBoolean(Attrs[XML_NULLABLE].Value);
                }
            }

            public string Name
            {
                get { return m_strName; }
                set { m_strName = value; }
            }

            public string IndexName
            {
                get { return m_strIndexName; }
                set { m_strIndexName = value; }
            }

            public eFieldType Type
            {
                get { return m_nType; }
                set { m_nType = value; }
            }

            public object Value
            {
                get { return m_oValue; }
                set { m_oValue = value; }
            }

            public int ValueAsInt
            {
                // Convert.ToInt32 returns 0 for a null value; the setters of these typed
                // properties all store the raw value unchanged.
                get { return Convert.ToInt32(m_oValue); }
                set { m_oValue = value; }
            }

            public double ValueAsDouble
            {
                // Parses through ToString, so a null value throws and the string is read with the
                // current culture.
                get { return Convert.ToDouble(m_oValue.ToString()); }
                set { m_oValue = value; }
            }

            public string ValueAsString
            {
                // Throws NullReferenceException when the value is null.
                get { return m_oValue.ToString(); }
                set { m_oValue = value; }
            }

            public bool ValueAsBool
            {
                // Convert.ToBoolean returns false for a null value.
                get { return Convert.ToBoolean(m_oValue); }
                set { m_oValue = value; }
            }

            public bool IsAutoIncrement
            {
                get { return m_isAutoIncrement; }
                set { m_isAutoIncrement = value; }
            }

            /// <summary>
            /// Renders the value as a SQL literal. CorrectValue runs first, so a null non-nullable
            /// TEXT, MEMO, LONG, DOUBLE or BOOLEAN field is rendered as '' or 0 instead of null.
            /// </summary>
            public string GetValueForQuery()
            {
                CorrectValue();

                if (m_oValue == null)
                {
                    return "null";
                }
                
                string Value = m_oValue.ToString();
                switch (m_nType)
                {
                    case eFieldType.DATE:
                    case eFieldType.TEXT:
                    case eFieldType.MEMO:
                        // An empty DATE becomes null rather than the quoted empty string that TEXT
                        // and MEMO produce.
                        if (m_nType == eFieldType.DATE && Value == string.Empty)
                        {
                            return "null";
                        }
                        // Query.FormatString is applied before quoting. For example, the TEXT
                        // value abc becomes 'abc'.
                        Value = Query.FormatString(Value);
                        Value = "'" + Value + "'";
                        return Value;
                    case eFieldType.LONG:
                    case eFieldType.DOUBLE:
                        // An empty numeric string is treated as 0. The value is parsed as a double
                        // in the current culture, and any comma in the result is turned into a
                        // dot, so under a decimal-comma culture 2.5 prints as "2,5" and is sent as
                        // "2.5".
                        if (Value == string.Empty)
                        {
                            Value = "0";
                        }
                        double d = Convert.ToDouble(Value);
                        return d.ToString().Replace(",", ".");
                    case eFieldType.BOOLEAN:
                        // For example, a BOOLEAN value of true gives -1 and a value of 0 gives 0.
                        bool b = Convert.ToBoolean(m_oValue);
                        Value = b ? TRUE_AS_STRING : FALSE_AS_STRING;
                        return Value;
                    default:
                        return Value;
                }
            }

            /// <summary>
            /// An empty string is returned when the type has no mapping, instead of a definition
            /// with no type.
            /// </summary>
            public string GetFieldDefinition()
            {
                string FType = GetFieldType();
                if (FType == string.Empty)
                {
                    return string.Empty;
                }
                return string.Format("[{0}] {1}", m_strName, FType);
            }

            private string GetFieldType()
            {
                // Autoincrement takes priority: the column is declared as AUTOINCREMENT alone,
                // whatever the declared type.
                if (m_isAutoIncrement)
                {
                    return "AUTOINCREMENT";
                }

                switch (m_nType)
                {
                    case eFieldType.BOOLEAN:
                        return "BIT";
                    case eFieldType.DATE:
                        return "DATE";
                    case eFieldType.DOUBLE:
                        return "DOUBLE";
                    case eFieldType.LONG:
                        return "LONG";
                    case eFieldType.MEMO:
                        return "MEMO";
                    case eFieldType.TEXT:
                        // TEXT columns are always created with a length of 255.
                        return "TEXT(255)";
                    default:
                        return string.Empty;
                }
            }

            /// <summary>
            /// Only changes a value that is null, on a field that is not nullable and not DATE.
            /// TEXT and MEMO get an empty string; LONG, DOUBLE and BOOLEAN get 0. So a null DATE,
            /// or a null on a nullable field, still renders as null.
            /// </summary>
            private void CorrectValue()
            {
                if (m_isNullable)
                {
                    return;
                }

                if (m_nType == eFieldType.DATE)
                {
                    return;
                }

                if (m_oValue != null)
                {
                    return;
                }

                switch (m_nType)
                {
                    case eFieldType.DATE:
                    case eFieldType.TEXT:
                    case eFieldType.MEMO:
                        m_oValue = string.Empty;
                        break;
                    case eFieldType.LONG:
                    case eFieldType.DOUBLE:
                    case eFieldType.BOOLEAN:
                        m_oValue = 0;
                        break;
                }
            }

            public bool Nullable 
            {
                get { return m_isNullable; }
                set { m_isNullable = value; }
            }

            /// <summary>
            /// The collection key is the field name, which DbFieldCollection and the Clone copies
            /// use for lookups.
            /// </summary>
            public string Key
            {
                get { return m_strName; }
            }

            /// <summary>
            /// Optional attributes are written only when set, and the reader treats missing ones as
            /// false or empty. For example, an autoincrement LONG named Id gives &lt;Field
            /// Name="Id" Type="0" AutoIncrement="1"/&gt;.
            /// </summary>
            public string ToXml()
            {
                StringBuilder Xml = new StringBuilder();
                Xml.Append("<" + XML_ROOT);
                Xml.AppendFormat(" {0}=\"{1}\"", XML_NAME, XmlHelper.CleanAttribute(m_strName));
                Xml.AppendFormat(" {0}=\"{1}\"", XML_TYPE, ((int)m_nType).ToString());
                if (m_isAutoIncrement)
                {
                    Xml.AppendFormat(" {0}=\"{1}\"", XML_AUTO_INCREMENT, 1);
                }
                if (m_strIndexName.Length != 0)
                {
                    Xml.AppendFormat(" {0}=\"{1}\"", XML_INDEX_NAME, XmlHelper.CleanAttribute(m_strIndexName));
                }
                if (m_isNullable)
                {
                    Xml.AppendFormat(" {0}=\"{1}\"", XML_NULLABLE, 1);
                }
                Xml.Append("/>");
                return Xml.ToString();
            }

            /// <summary>
            /// Copies all six members into a fresh field; the Value reference is copied rather than
            /// duplicated.
            /// </summary>
            public IDbField Clone()
            {
                DbField c = new DbField();
                c.m_isAutoIncrement = this.m_isAutoIncrement;
                c.m_isNullable = this.m_isNullable;
                c.m_nType = this.m_nType;
                c.m_oValue = this.m_oValue;
                c.m_strIndexName = this.m_strIndexName;
                c.m_strName = this.m_strName;
                return c;
            }
        }
        #endregion
    }
}
