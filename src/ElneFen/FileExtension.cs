/*
 * Holds file extension constants, each with its leading dot, for spreadsheet, database, database
 * lock, CSV, ZIP, XML and list files.
 */
namespace ElneFen
{
	public sealed class FileExtension
	{
		public const string EXCEL	= ".xls";
		public const string EXCEL_X	= ".xlsx";
		public const string ACCESS	= ".mdb";
		public const string ACCESS_X= ".accdb";
		public const string ACCESS_LOCKED= ".ldb";
		public const string CSV		= ".csv";
		public const string ZIP		= ".zip";
		public const string XML		= ".xml";
		public const string LIST	= ".lst";
	}
}
