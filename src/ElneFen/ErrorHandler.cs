/*
 * Logs messages and exceptions for the application. LogErrorAndException folds an optional
 * exception's message, stack trace and source into the caller's text, then passes it to writeEvent
 * as a Warning, or as an Error when an exception is given. writeEvent tries a Windows event log
 * entry and then always appends the text to ListError.txt in the application directory. Any event
 * log failure is appended to that file too, and errors while writing the file are swallowed.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ElneFen
{
	public abstract class ErrorHandler
	{
		#region Private constants
		private const string TRACE_FILE	= "ListError.txt"; 
		#endregion
		#region Private variables
		private static EventLog m_MyEvent = new EventLog();
		#endregion


		// Inscrit une entre de log pour cette application ds l'observeur d'els
		private static void writeEvent(string Message, EventLogEntryType Type)
		{
			try
			{
				writeEvent(String.Empty, Message, Type);
			}
			catch (Exception exp)
			{
				writeEventInLogFile(exp.Message + "\r\n" + exp.StackTrace);
			}
		}

		private static void writeEvent(string Source, string Message, EventLogEntryType Type)
		{
			try
			{
				EventLog.WriteEntry(Source,Message,Type);
			}
			catch (Exception exp)
			{
				writeEventInLogFile(exp.Message + "\r\n" + exp.StackTrace);
			}

			writeEventInLogFile(Message + "\r\n" + Source);
		}

		private static void writeEventInLogFile(string Message)
		{
			//do not crash the programm if something is wrong during the savin of event 
			try
			{
				string sLogPath = System.AppDomain.CurrentDomain.BaseDirectory + TRACE_FILE;
				StreamWriter sw = new StreamWriter(sLogPath,true);
				sw.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
				sw.WriteLine(Message);
				sw.WriteLine("--------------------------------------------------------------------------------------------------------------");
				sw.Close();
			}
			catch{}
		}

		public static void LogErrorAndException(string Message, string Source, Exception Ex)
		{
			string exMessage = Message;
			string exSource = Source;

			EventLogEntryType type = EventLogEntryType.Warning;
			if (Ex != null)
			{

				// Exception details join the caller's text with a newline unless that text is the
				// empty string, so an empty Message yields just Ex.Message followed by the stack
				// trace.
				if (exMessage != string.Empty) exMessage += "\n";
				exMessage += Ex.Message + "\n" + Ex.StackTrace;

				if (exSource != string.Empty) exSource += "\n";
				exSource += Ex.Source;
				type = EventLogEntryType.Error;
			}

			if (exSource != string.Empty)
				writeEvent(exSource, exMessage, type);
			else
				writeEvent(exMessage, type);
		}
	}
}
