/*
 * Maps CLR types to OLE DB parameter types and turns strings or objects into booleans.
 */
using System;
using System.Data.OleDb;

namespace ElneFen
{
	public sealed class Convertor
	{
		public static OleDbType GetOleDbType(Type Type)
		{
			if (Type == System.Type.GetType("System.String")) { return OleDbType.VarChar; }
			if (Type == System.Type.GetType("System.DateTime")) { return OleDbType.Date; }
			if (Type == System.Type.GetType("System.Double")) { return OleDbType.Double; }
			// Any other type, including integers, falls back to VarChar.
			return OleDbType.VarChar;
		}
		public static bool ToBoolean(string Value)
		{
			if (Value == null) { return false; }
			if (Value == String.Empty) { return false; }
			// Only "false" is compared without regard to case, so any other text such as "no"
			// gives true.
			if (Value.ToLower() == "false") { return false; }
			if (Value == "0") { return false; }
			return true;
		}
		public static bool ToBoolean(object Value)
		{
			if (Value == null) { return false; }
			// Non-null values go through Convert.ToBoolean, which throws for values it cannot
			// convert.
			return System.Convert.ToBoolean(Value);
		}
	}
}
