using System;
using System.Collections;

namespace ElneFen.SyvonixDAL
{
	/// <summary>
	/// collections of query
	/// </summary>
	public class QueryTransaction : System.Collections.CollectionBase
	{	
		public QueryTransaction()
		{
		}
		
		/// <summary>
		/// To get or set a query
		/// </summary>
		public string this[int Index]
		{
			// A null stored through Add or the setter makes this getter throw
			// NullReferenceException.
			get { return List[Index].ToString(); }
			set { List[Index] = value; }
		}
		
		/// <summary>
		/// add a query within the transaction
		/// </summary>
		/// <param name="SQLQuery">query to add</param>
		public void Add(string SQLQuery)
		{
			List.Add(SQLQuery);
		}
	}
}
