// Stand-in for the xlsgen COM library (Excel file generator), which no registry serves:
// the workbook is handed on to NPOI's HSSF, which writes a real .xls file. Rows and columns count from 1.
using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace xlsgen
{
	public interface IXlsWorkbook
	{
		IXlsWorksheet AddWorksheet(string Name);

		/// <summary>
		/// Writes the file
		/// </summary>
		void Close();
	}

	public interface IXlsWorksheet
	{
		void set_Label(int Row, int Col, string Value);

		void set_Number(int Row, int Col, double Value);

		void set_Float(int Row, int Col, double Value);

		/// <summary>
		/// A value that is not a date throws
		/// </summary>
		void set_Date(int Row, int Col, string Value);
	}

	public class CoXlsEngine
	{
		public IXlsWorkbook New(string FileName)
		{
			return new Workbook(FileName);
		}
	}

	public class CoXlsEngineClass : CoXlsEngine
	{
	}

	class Workbook : IXlsWorkbook
	{
		private HSSFWorkbook m_oWorkbook = new HSSFWorkbook();
		private string m_strFileName;

		public Workbook(string FileName)
		{
			m_strFileName = FileName;
		}

		public IXlsWorksheet AddWorksheet(string Name)
		{
			return new Worksheet(m_oWorkbook.CreateSheet(Name));
		}

		public void Close()
		{
			using (FileStream Stream = new FileStream(m_strFileName, FileMode.Create, FileAccess.Write))
				m_oWorkbook.Write(Stream);
			m_oWorkbook.Close();
		}
	}

	class Worksheet : IXlsWorksheet
	{
		private ISheet m_oSheet;
		private ICellStyle m_oDateStyle;

		public Worksheet(ISheet Sheet)
		{
			m_oSheet = Sheet;
		}

		private ICell GetCell(int Row, int Col)
		{
			IRow SheetRow = m_oSheet.GetRow(Row - 1) ?? m_oSheet.CreateRow(Row - 1);
			return SheetRow.GetCell(Col - 1) ?? SheetRow.CreateCell(Col - 1);
		}

		public void set_Label(int Row, int Col, string Value)
		{
			GetCell(Row, Col).SetCellValue(Value);
		}

		public void set_Number(int Row, int Col, double Value)
		{
			GetCell(Row, Col).SetCellValue(Value);
		}

		public void set_Float(int Row, int Col, double Value)
		{
			GetCell(Row, Col).SetCellValue(Value);
		}

		public void set_Date(int Row, int Col, string Value)
		{
			DateTime Date = DateTime.Parse(Value);
			if (m_oDateStyle == null)
			{
				m_oDateStyle = m_oSheet.Workbook.CreateCellStyle();
				m_oDateStyle.DataFormat = m_oSheet.Workbook.CreateDataFormat().GetFormat("yyyy-mm-dd hh:mm:ss");
			}
			ICell Cell = GetCell(Row, Col);
			Cell.SetCellValue(Date);
			Cell.CellStyle = m_oDateStyle;
		}
	}
}
