/*
 * Carries one progress report, a percentage and a text, both set once by the constructor and then
 * only readable.
 */
using System;

namespace ElneFen
{
	/// <summary>
	/// Progress information: percentage and text.
	/// </summary>
	public class EventProgressArgs
	{
		private int _nPercentage;
		private string _strText = string.Empty;

		/// <summary>
		/// Stores both values as given, so Percentage is not range-checked and Text can be null.
		/// </summary>
		public EventProgressArgs(int Percentage, string Text)
		{
			_nPercentage = Percentage;
			_strText = Text;
		}

		public int Percentage
		{
			get { return _nPercentage; }
		}

		public string Text
		{
			get { return _strText; }
		}
	}
}
