using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;

using ICSharpCode.SharpZipLib.Zip;

using ElneFen.SyvonixDAL;

namespace ElneFen
{
    /// <summary>
    /// Handler type for IEventProgress.Progress.
    /// </summary>
    public delegate void OnProgress(object sender, EventProgressArgs e);

    /// <summary>
    /// Numbering starts at 1, so 0 is not an import type.
    /// </summary>
    public enum ImportType
    {
        ACCESS = 1,
        EXCEL = 2,
        CSV = 3,
        SQL = 4,
    }

    public enum eStateType
    {
        /// <summary>
        /// -1 marks a state with no type; real types start at 0.
        /// </summary>
        Undefined = -1,
        Telephony = 0,
        Web = 1,
    }

    public enum eRemoveDuplicatesRules
    {
        KeepFirstItem,
        KeepLastItem
    }

    public interface IEventProgress
    {
        event OnProgress Progress;
    }

    public interface IExceptionable
    {
        System.Exception LastException { get; }
    }

    public interface IXmlSerializable
    {
        string ToXml();
    }

    public interface ICloneable<T>
    {
        T Clone();
    }

    /// <summary>
    /// Positional list contract, implemented by BasicListBase.
    /// </summary>
    public interface IBasicList<T> : ICollectionBase
    {
        T this[int Index] { get; set; }

        void Add(T Item);

        void Insert(int Index, T Item);

        int IndexOf(T Item);

        int IndexOf(T Item, int StartIndex);

        void Remove(T Item);

        void RemoveAt(int Index);

        /// <summary>
        /// A public GetEnumerator is enough for foreach, which binds to it by pattern, so
        /// implementers need not implement IEnumerable&lt;T&gt;.
        /// </summary>
        System.Collections.Generic.IEnumerator<T> GetEnumerator();
    }

    public interface ICollectionBase
    {
        int Count { get; }
        void Clear();
    }

    /// <summary>
    /// The key used by HashListGeneric for lookup and duplicate checks. It must not change while
    /// the item is in such a list.
    /// </summary>
    public interface IHashListItem
    {
        string Key { get; }
    }

    /// <summary>
    /// The HashListGeneric implementation ignores Add for an existing key. It does nothing when
    /// Replace or RemoveAt gets an unknown key.
    /// </summary>
    public interface IHashListGeneric<T> 
    {
        void Add(T Item);

        void RemoveAt(string Key);

        void Replace(string Key, T Item);

        void Clear();

        bool ContainsKey(string Key);

        int Count { get; }

        T this[int Index] { get; set; }
        
        T this[string Key] { get; set; }

        /// <summary>
        /// Enumerates in insertion order, the same order as the integer indexer.
        /// </summary>
        System.Collections.Generic.IEnumerator<T> GetEnumerator();
    }

    public interface ICallStates : IBasicList<ICallStateItem>, ICollectionBase
    {
        void Add(int StateCode, eStateType Type, string Name);
    }

    public interface ICallSubStates : IBasicList<ICallSubStateItem>
    {
    }

    public interface ICallStateItem
    {
        int StateCode { get; }

        eStateType Type { get; }

        string Name { get; }

        int ReportCount { get; }

        ICallSubStates GetSubStates();
    }

    public interface ICallSubStateItem
    {
        int SubStateCode { get; }

        int ReportCount { get; }
    }

    public interface ISyvonixList : IEventProgress, IExceptionable
    {
        string FileName { get; }

        IDbDatabase Database { get; }

        bool CreateNew(string OutputFileName, string InputConnectionString, string TableName,
            ArrayList ColumnNames, ArrayList ColumnTypes, string TelephoneColumnName, string EmailColumnName, bool PrefixTelWithZero);

        DataTable GetRecords();

        bool MergeList(string ConnectionString, string TableName, Hashtable ColumnLinks, bool PrefixTelWithZero);

        bool Export(string FileName, ArrayList FieldsName, string SQLQuery, string SQLQueryForCount, bool AddCallWhenList, bool PrefixTelWithZero);

        bool AddFields(IDbFieldCollection Fields);

        bool RenameFields(Hashtable FieldsName);

        bool RemoveFields(ArrayList FieldsName);

        System.Data.DataTable SearchDuplicates(ArrayList FieldsName);

        bool RemoveDuplicates(ArrayList FieldsName, eRemoveDuplicatesRules Rules);

        bool AddRecord(IDbFieldCollection Record);

        bool AddRecord(System.Collections.ArrayList Records);

        /// <summary>
        /// update the specified record
        /// </summary>
        bool UpdateRecord(IDbFieldCollection Record);

        /// <summary>
        /// update records specified by its ids (can be change by the caller method)
        /// </summary>
        /// <param name="Records">a list of IDbFieldCollection</param>
        bool UpdateRecord(System.Collections.ArrayList Records);

        /// <summary>
        /// delete the record specified by its id
        /// </summary>
        bool DeleteRecord(int Id);

        /// <summary>
        /// delete records specified by their ids
        /// </summary>
        bool DeleteRecord(System.Collections.ArrayList Ids);

        /// <summary>
        /// return the last report (based on the current call)
        /// </summary>
        /// <returns></returns>
        ICallStates GetReport();

        /// <summary>
        /// check if the list structure is the lastest version
        /// </summary>
        bool IsUpToDate();

        /// <summary>
        /// allow the user to move the old file structure to the new format
        /// </summary>
        ISyvonixList UpgradeListFormat();

        /// <summary>
        /// close the current file
        /// </summary>
        void Close();

        /// <summary>
        /// remove empty rows from the list
        /// </summary>
        /// <returns></returns>
        bool Clean();
    }
}
