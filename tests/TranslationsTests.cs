/*
 * Checks the user-interface text helpers. A translation file written beside the program changes
 * the text of a form and its nested controls, except the status strip. Caption keys give English
 * text, and ErrorHandler writes errors to ListError.txt in the base directory.
 */
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ElneFen.Tests
{
	public class TranslationsTests
	{
		[Fact]
		public void AFormAndItsControlsAreTranslatedButNotABlacklistedOne()
		{
			// The file name carries the current culture's LCID.
			Files.WriteBeside("ElneFen" + CultureInfo.CurrentCulture.LCID + ".xml",
				"<lister><form name=\"frmList\" text=\"Liste\">" +
				"<control name=\"btnSave\" text=\"Enregistrer\"/><control name=\"lblCount\" text=\"Nombre\"/><control name=\"sb\" text=\"Barre\"/>" +
				"</form></lister>");

			// the translations are read once a process: in a domain of their own
			Assert.Equal("Liste,Enregistrer,Nombre,Bar", Files.InNewDomain(TranslateForm));
		}

		private static void TranslateForm()
		{
			Form Form = new Form { Name = "frmList", Text = "List" };
			Button Save = new Button { Name = "btnSave", Text = "Save" };
			Panel Panel = new Panel { Name = "pnl" };
			Label Count = new Label { Name = "lblCount", Text = "Count" };
			StatusStrip Bar = new StatusStrip { Name = "sb", Text = "Bar" };
			// The label sits inside a panel, so translating it shows that nested controls are
			// reached.
			Panel.Controls.Add(Count);
			Form.Controls.AddRange(new Control[] { Save, Panel, Bar });

			Translations.TranslateForm(Form);

			// The form runs in another domain, so its texts go back as domain data named "result".
			System.AppDomain.CurrentDomain.SetData("result", string.Join(",", Form.Text, Save.Text, Count.Text, Bar.Text));
			Form.Dispose();
		}

		[Fact]
		public void ACaptionKeyGivesItsEnglishText()
		{
			Assert.Equal("Ready.", Translations.t(Translations.Captions.STATE_READY));
			Assert.Equal("Call Rejected", Translations.t("callState28"));
			// An unknown key gives an empty string.
			Assert.Equal(string.Empty, Translations.t("noSuchKey"));
		}
	}

	public class ErrorHandlerTests
	{
		[Fact]
		public void AnErrorIsWrittenToTheLogFile()
		{
			string Log = System.AppDomain.CurrentDomain.BaseDirectory + "ListError.txt";
			// Deleting the log first means only this call's text is read back.
			File.Delete(Log);

			ErrorHandler.LogErrorAndException("Cannot open the list", "Lister", new IOException("The disk is full"));

			string Text = File.ReadAllText(Log);
			Assert.Contains("Cannot open the list", Text);
			Assert.Contains("The disk is full", Text);
		}
	}
}
