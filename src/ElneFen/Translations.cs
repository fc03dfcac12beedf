/*
 * Localizes Windows Forms at run time from an XML file in the application directory named after
 * the current culture's LCID. The first lookup loads that file once. Form and control texts go
 * into a dictionary keyed by form name or "form#control", while caption entries overwrite the
 * built-in English texts held by the nested Captions class. TranslateForm then walks a form's
 * controls, their children and their menu items, replacing texts and tooltips found in the
 * dictionary unless the key is in a fixed exclusion list. When the file is missing, unreadable or
 * empty, the language counts as native and forms are left unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Xml;
using System.Windows.Forms;


namespace ElneFen
{
	/// <summary>
	/// Gestion des traductions
	/// exemple d'utilisation
	/// pour une initialisation automatique
	/// Gestion facilité : const. + C'est moins lourd à l'exécution
	/// 
	///    Translations.TranslateForm(this)
	/// on peut aussi utiliser les tooltips en ajoutant le controle en paramètre
	/// 
	///    strCurrentVersion = Translations.t(Translations.Captions.APPLICATION_VERSION)
	/// 
	/// </summary>
	public sealed class Translations
	{
		#region Constants
		/// <summary>
		/// Expected file shape: a root element holding "form" elements, each with "control"
		/// children, and a "captions" element with "caption" children, where every entry carries
		/// "name" and "text" attributes. The root's own name is not checked when reading.
		/// </summary>
		private const string XML_ROOT		= "lister";
		private const string XML_FORM		= "form";
		private const string XML_CONTROL	= "control";

		private const string XML_CAPTIONS	= "captions";
		private const string XML_CAPTION	= "caption";

		private const string XML_ATT_NAME	= "name";
		private const string XML_ATT_TEXT	= "text";

		// constant pour retrouver les tooltips des controles
		private const string TOOLTIP_PREFIX	= "tt";
		#endregion

		#region Private variables
		/// <summary>
		/// When true, TranslateForm first appends each form's current native texts to a dump file
		/// through WriteTranslation, and only then translates.
		/// </summary>
		private static bool DEBUG_SYMBOL_GENERATE_TRANSLATION = false;
		/// <summary>
		/// Set once loading fails or finds no entries; GetTranslation then returns null and
		/// TranslateForm returns before any control is visited, so TranslateControl and
		/// TranslateMenu never receive a null dictionary.
		/// </summary>
		private static bool _IsNativeLanguage = false;
		/// <summary>
		/// Stays null until the first GetTranslation call. Keys are the form name for a window
		/// title, "form#control" for a control or menu item, and "form#tt" plus the control name
		/// for a tooltip.
		/// </summary>
		private static IDictionary<string,string> _CurrentTranslations = null;

		/// <summary>
		/// Keys shaped "form#control" whose texts are never translated or dumped; filled once by
		/// InitBlackList.
		/// </summary>
		private static Hashtable _BlackList = new Hashtable();
		/// <summary>
		/// Names of forms already dumped in this process, so each form is written only once and the
		/// dump file is reset only before the first one.
		/// </summary>
		private static Hashtable _FormAlreadyTreat = new Hashtable();
		#endregion


		#region Private methods

		/// <summary>
		/// Lazy loader shared by every lookup. It can return null right after the first load if
		/// that load switched to native language.
		/// </summary>
		private static IDictionary<string,string> GetTranslation()
		{
			if(_IsNativeLanguage)
				return null;

			if(_CurrentTranslations == null)
				InitTranslations();

			return _CurrentTranslations;
		}

		private static void InitTranslations()
		{
			// A culture with LCID 1033, for example, looks for "ElneFen1033.xml".
			string sLCID	= System.Globalization.CultureInfo.CurrentCulture.LCID.ToString();
			string sFile	= System.AppDomain.CurrentDomain.BaseDirectory + @"\" + String.Format("ElneFen{0}.xml", sLCID);
			
			// la langue courante correspond à la langue native de l'app => aucune traduction à effectuer
			if(!System.IO.File.Exists(sFile))
			{
				// Loading is still attempted below; it throws for the missing file and the catch
				// returns.
				_IsNativeLanguage = true;
			}

			// initialisation de la liste en-cas où le fichier serai vide
			_CurrentTranslations = new Dictionary<string,string>();

			// The dictionary is created before loading so the null check in GetTranslation is not
			// retried after a failed load. With no resolver, external DTDs or entities named in
			// the file are not fetched.
			XmlDocument xlTranslationFile = new XmlDocument();
			xlTranslationFile.XmlResolver = null;

			try{
				// chargement du fichier de traduction
				xlTranslationFile.Load(sFile);
			}catch{
				// Any load failure, including malformed XML, falls back to the untranslated texts.
				_IsNativeLanguage = true;
				return;
			}

			// pas d'enfant dans le fichier de traduction
			// le fichier xml est probablement corrompu
			if(xlTranslationFile.DocumentElement.ChildNodes.Count == 0)
			{
				_IsNativeLanguage = true;
				return;
			}

			// parcours les enfants
			foreach(XmlNode xlChild in xlTranslationFile.DocumentElement.ChildNodes)
			{
				// Children are handled in document order. Caption entries update the Captions
				// table rather than this dictionary, and elements with other names are ignored.
				if(xlChild.Name == Translations.XML_CAPTIONS)
				{
					Captions.InitCaptions(xlChild);
				}
				else if(xlChild.Name == Translations.XML_FORM)
				{
					InitTranslationsForm(xlChild);
				}
			}

		}

		/// <summary>
		/// Reads one form element. For example, &lt;form name="frmMain" text="Principal"&gt;
		/// holding &lt;control name="btnOk" text="Valider"/&gt; adds "frmMain" → "Principal" and
		/// "frmMain#btnOk" → "Valider". A missing or empty form name skips the whole element.
		/// </summary>
		private static void InitTranslationsForm(XmlNode Root)
		{
			// obligation d'avoir un nom et un text pour la node 'form'
			if(Root.Attributes[XML_ATT_NAME] == null)
				return;
			if(Root.Attributes[XML_ATT_TEXT] == null)
				return;

			string sFormName = Root.Attributes[XML_ATT_NAME].Value;
			if(sFormName == String.Empty)
				return;

			string sFormText = Root.Attributes[XML_ATT_TEXT].Value;
			// An empty form text skips only the title; the control entries are still read.
			if(sFormText != String.Empty)
				AddTranslation(sFormName, sFormText);

			// lecture des controles
			string sControlName;
			string sControlText;
			string sKey;
			foreach(XmlNode xlControl in Root.ChildNodes)
			{
				if(xlControl.Name != XML_CONTROL) continue;

				// récupère les propriétés nom et text pour la node control
				// on ignore les controles que nous ne traduisont pas
				// avec ces attributs faisant défault
				if(xlControl.Attributes[XML_ATT_NAME] == null)
					continue;
				if(xlControl.Attributes[XML_ATT_TEXT] == null)
					continue;

				sControlName = xlControl.Attributes[XML_ATT_NAME].Value;
				if(sControlName == String.Empty)
					continue;

				sControlText = xlControl.Attributes[XML_ATT_TEXT].Value;
				if(sControlText == String.Empty)
					continue;

				// Nested controls are keyed by the form name alone, not by their parent control,
				// matching the key built in TranslateControl.
				sKey = sFormName + "#" + sControlName;
				AddTranslation(sKey, sControlText);

			}
		}

		/// <summary>
		/// A later entry with the same key replaces the earlier one. The literal two-character
		/// sequences backslash-r and backslash-n become a real CRLF, reversing the encoding done by
		/// XmlHelper.CleanAttribute.
		/// </summary>
		private static void AddTranslation(string key, string translation)
		{
			if(_CurrentTranslations.ContainsKey(key))
			{
				_CurrentTranslations[key] = translation.Replace("\\r\\n","\r\n");
				return;
			}

			_CurrentTranslations.Add(key,translation.Replace("\\r\\n","\r\n"));
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Traduit la form sans les tooltips
		/// </summary>
		/// <param name="form"></param>
		public static void TranslateForm(ContainerControl form)
		{
			// Without a ToolTip, entries with the "tt" prefix are ignored.
			TranslateForm(form,null);
		}

		/// <summary>
		/// Traduit la form courante en parcourant tout ses contrôles
		/// </summary>
		/// <param name="form"></param>
		/// <param name="ToolTip"></param>
		public static void TranslateForm(ContainerControl form, ToolTip toolTip)
		{
			//   DEBUG on genère le fichier de traduction pour la form
			if(DEBUG_SYMBOL_GENERATE_TRANSLATION)
				WriteTranslation(form,toolTip);

			// This call must come before the flag test: on the first call it loads the file, and
			// only then is _IsNativeLanguage settled.
			IDictionary<string,string> 	dctTranslation = GetTranslation();

			// pas de traduction à effectuer
			// langage natif
			if(_IsNativeLanguage)
				return;

			// translation du titre de la fenetre
			if(dctTranslation.ContainsKey(form.Name))
				form.Text = dctTranslation[form.Name];

			// translation des controles fils de la fenêtre
			foreach(Control control in form.Controls)
				TranslateControl(form,control,toolTip);
		}

		/// <summary>
		/// Recursive depth-first walk. Every descendant is keyed by the top form's name, so a
		/// button "btnOk" inside a panel on "frmMain" is looked up as "frmMain#btnOk" whatever its
		/// nesting depth.
		/// </summary>
		private static void TranslateControl(ContainerControl form, Control control, ToolTip toolTip)
		{
			IDictionary<string,string> 	dctTranslation = GetTranslation();

			// clé définissant l'associatition du controle e la traduction
			string sControlKey	= form.Name + "#" + control.Name;

			if(dctTranslation.ContainsKey(sControlKey) && !IsBlackListed(form.Name,control.Name))
			{
				// traduction du text du controle
				control.Text = dctTranslation[sControlKey];
			}


			// traduction du tooltip de ce controle
			if(toolTip != null)
			{
				// clé définissant l'association du tooltip à la traduction
				string sToolTipKey = form.Name + "#" + TOOLTIP_PREFIX + control.Name;
				
				// Tooltips have their own exclusion key with the "tt" prefix, so excluding a
				// control's text does not exclude its tooltip.
				if(dctTranslation.ContainsKey(sToolTipKey) && !IsBlackListed(form.Name,Translations.TOOLTIP_PREFIX + control.Name))
				{
					toolTip.SetToolTip(control,dctTranslation[sToolTipKey]);
				}
			}

			// controle possèdant des fils
			// il faut donc en faire de même pour chacunn deux
			if(control.Controls.Count > 0)
			{
				foreach(Control subControl in control.Controls)
				{
					TranslateControl(form,subControl,toolTip);
				}
			}

			// menu
			if(control.GetType().ToString() == "System.Windows.Forms.MenuStrip")
			{
				MenuStrip menu = (MenuStrip)control;
				TranslateMenu(form,menu.Items);
			}

		}
		#endregion


		/// <summary>
		/// Translates menu items and, recursively, their drop-down items, all keyed under the form.
		/// Items whose exact type is not ToolStripMenuItem, such as separators, are skipped
		/// together with anything below them.
		/// </summary>
		private static void TranslateMenu(ContainerControl form, ToolStripItemCollection menus)
		{
			IDictionary<string,string> 	dctTranslation = GetTranslation();

			foreach(object obj in menus)
			{
				if(obj.GetType().ToString() != "System.Windows.Forms.ToolStripMenuItem")
					continue;

				ToolStripMenuItem item = (ToolStripMenuItem)obj;

				// clé définissant l'associatition du controle e la traduction
				string sControlKey	= form.Name + "#" + item.Name;

				if(dctTranslation.ContainsKey(sControlKey) && !IsBlackListed(form.Name,item.Name))
				{
					// traduction du text du controle
					item.Text = dctTranslation[sControlKey];
				}

				TranslateMenu(form,item.DropDownItems);
			}

		}

		/// <summary>
		/// Permet de ne pas traduire certain controle excepté-ment
		/// </summary>
		/// <param name="FormName"></param>
		/// <param name="ControlName"></param>
		/// <returns></returns>
		private static bool IsBlackListed(string FormName, string ControlName)
		{
			// Fills the list on first use, so callers need no setup.
			InitBlackList();
			return _BlackList.ContainsKey(FormName + "#" + ControlName);
		}

		/// <summary>
		/// Initialisation de la liste 
		/// des controles ne devant pas êtres traduit
		/// </summary>
		private static void InitBlackList()
		{
			// initialisation unique de la liste
			if(_BlackList.Count != 0)
				return;

			// il est nécessaire de répertorier ici
			// tous les controles ne devant pas êtres traduit
			_BlackList.Add("frmMain#mnuMain", true);
			_BlackList.Add("frmList#navigator", true);
			_BlackList.Add("frmList#sb", true);
			_BlackList.Add("frmImports#lblPercImport", true);
			_BlackList.Add("frmImports#cmbDelimit", true);
			_BlackList.Add("frmImports#lblDivide", true);
			_BlackList.Add("ConditionItem#lnkField", true);

		}

		/// <summary>
		/// Returns the caption for Key: the file's text if it overrode the key, otherwise the
		/// built-in English text, or an empty string for an unknown key.
		/// </summary>
		public static string t(string Key)
		{
			// the translation file's captions, if any, are read first
			GetTranslation();
			return Captions.GetCaption(Key);
		}

		/// <summary>
		/// Appends one form's native texts to the dump file. The first call in a process deletes
		/// the file, which File.Delete allows even if it is absent. An empty file is seeded with
		/// the root and all default captions, and each new form element is inserted before the
		/// closing root tag, so forms appear in the order they were first shown.
		/// </summary>
		private static void WriteTranslation(ContainerControl form, ToolTip toolTip)
		{
			// workaround pour ne pas génerrer les controles prenant part aux mdi childs
			// car les forms ne sont pas initialisé sous forme de cont
			if(_FormAlreadyTreat.ContainsKey(form.Name)) return;

			//recupère le fichier .net
			string data = "";

			string filePath = System.AppDomain.CurrentDomain.BaseDirectory + @"\AskiaListerNative.xml" ;
			if (_FormAlreadyTreat.Count == 0) System.IO.File.Delete(filePath) ;
			if(System.IO.File.Exists(filePath))
			{
				System.IO.StreamReader sr = new System.IO.StreamReader(filePath);
				data = sr.ReadToEnd() ;
				sr.Close() ;
			}

			if(data == String.Empty)
				data = "<lister>\r\n" + Captions.ToXml() + "</lister>" ;

			string xlNatFormNode = GetXmlNativeForm(form, toolTip);
			xlNatFormNode += "</lister>";

			// For example, "<lister>\r\n  <captions>…</captions>\r\n</lister>" becomes
			// "…</captions>\r\n  <form …>…</form>\r\n</lister>", because the replacement text
			// carries its own closing tag.
			data = data.Replace("</lister>",xlNatFormNode) ;


			//écriture dans le fichier
			System.IO.StreamWriter sw = new System.IO.StreamWriter(filePath, false, System.Text.Encoding.UTF8);
			//écriture dans le fichier
			sw.Write(data);

			//fermeture du fichier
			sw.Close();
			
			//ajotu de la forme créé à la liste des forms faites
			_FormAlreadyTreat.Add(form.Name,true);
		}

		/// <summary>
		/// The form element is always written, even with no controls, and a null title becomes an
		/// empty string so CleanAttribute can process it.
		/// </summary>
		private static string GetXmlNativeForm(ContainerControl form, ToolTip toolTip)
		{
			string FormName = form.Name;
			string FormText = form.Text;

			if(String.IsNullOrEmpty(FormText)) 
				FormText = String.Empty;

			string xlFormNode = String.Format("  <form name=\"{0}\" text=\"{1}\" >\r\n",XmlHelper.CleanAttribute(FormName), XmlHelper.CleanAttribute(FormText));

			foreach (Control c in form.Controls)
				xlFormNode+= GetXmlNativeControl(form, c, toolTip);

			xlFormNode += "  </form>\r\n";

			return xlFormNode;
		}

		/// <summary>
		/// Mirrors TranslateControl's walk, so every name written here is the key the reader will
		/// look up. A tooltip is written as a separate control entry whose name carries the "tt"
		/// prefix.
		/// </summary>
		private static string GetXmlNativeControl(ContainerControl form, Control control, ToolTip toolTip)
		{
			string xlControlNode = GetXmlNativeControl(form,control.Name,control.Text);
			
			if(toolTip != null)
			{
				string toolTipText	= toolTip.GetToolTip(control);
				if(!String.IsNullOrEmpty(toolTipText))
					xlControlNode += GetXmlNativeControl(form,TOOLTIP_PREFIX + control.Name,toolTipText);
			}

			if(control.Controls.Count > 0)
			{
				foreach(Control subControl in control.Controls)
				{
					xlControlNode += GetXmlNativeControl(form,subControl,toolTip);
				}
			}

			// menu
			if(control.GetType().ToString() == "System.Windows.Forms.MenuStrip")
			{
				MenuStrip xlMenu = (MenuStrip)control;
				xlControlNode += GetXmlNativeMenu(form,xlMenu.Items);
			}

			return xlControlNode;
		}

		/// <summary>
		/// retourne les menus des menus
		/// </summary>
		/// <param name="form"></param>
		/// <param name="menus"></param>
		private static string GetXmlNativeMenu(ContainerControl form, ToolStripItemCollection menus)
		{
			string xlMenuLoad = string.Empty;

			foreach(object obj in menus)
			{
				if(obj.GetType().ToString() != "System.Windows.Forms.ToolStripMenuItem")
					continue;

				ToolStripMenuItem item = (ToolStripMenuItem)obj;

				xlMenuLoad += GetXmlNativeControl(form,item.Name,item.Text);

				xlMenuLoad += GetXmlNativeMenu(form,item.DropDownItems);
			}

			return xlMenuLoad;
		}

		/// <summary>
		/// Entries with an empty name or text are dropped, just as InitTranslationsForm would skip
		/// them on reading, and excluded controls are left out of the dump.
		/// </summary>
		private static string GetXmlNativeControl(ContainerControl form, string Name, string Text)
		{
			if(String.IsNullOrEmpty(Name))
				return string.Empty;

			if(String.IsNullOrEmpty(Text))
				return string.Empty;

			if(IsBlackListed(form.Name,Name))
				return string.Empty;
					
			return String.Format("    <control name=\"{0}\" text=\"{1}\" />\r\n",XmlHelper.CleanAttribute(Name), XmlHelper.CleanAttribute(Text));
		}


		#region Inner Class Captions

		/// <summary>
		/// Holds the message strings used outside of form controls. Each constant is a lookup key
		/// whose English default is registered in InitCaptions. A translation file can only
		/// override keys already registered there.
		/// </summary>
		public sealed class Captions
		{
			public const string FILTER_OPEN_LIST = "FilterOpenList";
			public const string FILTER_IMPORT_FILE = "FilterImportFile";
			public const string MSG_OPEN_OLD_LIST = "MsgOpenOldList";
			public const string STATE_INITIALIZING = "StateInitializing";
			public const string STATE_PRCT_DONE = "StatePrctDone";
			public const string ERROR_DURING_UPDATE = "ErrDuringUpd";
			public const string STATE_MODIFIED_CLICK_TO_SAVE = "StateLstModifiedClickSave";
			public const string MSG_SAVE_MODIFICATIONS = "MsgSaveModifications?";
			public const string ERROR_CANNOT_INIT_DATA = "ErrCannotInitData";
			public const string STATE_READY = "StateReady";
			public const string MSG_REPORT = "MsgReport";
			public const string MSG_TELEPHONY = "MsgTelephony";
			public const string MSG_WEB = "MsgWeb";
			public const string MSG_SUB_STATE = "MsgSubState";

			public const string STATE_PREPARE_PROCESSES = "StatePrepareProcesses";
			public const string STATE_UPDATING_RECORDS = "StateUpdatingRecords";
			public const string STATE_ADDING_RECORDS = "StateAddingRecords";
			public const string STATE_DELETING_RECORDS = "StateDeletingRecords";
			public const string STATE_SAVED = "StateSaved";
			public const string ERROR_NO_ASK_INTERVIEW_FOUND = "ErrNoAskIntvwFound";
			public const string MSG_CONFIRM_REMOVE_CALLS = "MsgConfirmRemoveCalls";
			public const string STATE_REFRESHING = "StateRefreshing";
			public const string ERROR_CNX_STRING_EMPTY = "ErrCnxStringEmpty";
			public const string TITLE_IMPORT_SQL_DB = "TitleImportSQLDB";
			public const string TITLE_IMPORT_ACCESS_DB = "TitleImportAccessDB";
			public const string TITLE_IMPORT_EXCEL = "TitleImportExcel";
			public const string TITLE_IMPORT_CSV = "TitleImportCsv";
			public const string MSG_FIELDS = "MsgFields";
			public const string MSG_RECORDS = "MsgRecords";
			public const string ERROR_DURING_IMPORT = "ErrDuringImport";
			public const string	TITLE_ERROR_DURING_IMPORT = "TitleErrDuringImport";
			public const string ERROR_INCOMPLETE_INFORMATION = "ErrIncompleteInfo";
			public const string MSG_SELECT_AT_LEAST_ONE_FIELD = "MsgSelAtLeastOneField";
			public const string MSG_SELECT_TEL_OR_EMAIL_FIELD = "MsgSelTelOrEmail";
			public const string STATE_PREPARE_IMPORT = "StatePrepareImport";
			public const string ERROR_CANNOT_REPLACE_FILE = "ErrCannotReplaceFile";

			public const string MSG_CONFIRM_DELETE_FIELD = "MsgConfirmDeleteField";
			public const string TITLE_CONFIRM = "TitleConfirm";
			public const string ERROR_DURING_FIELD_DELETION = "ErrDuringFieldDeletion";
			public const string ERROR_DURING_FIELD_CREATION = "ErrDuringFieldCreation";
			public const string ERROR_DURING_FIELD_RENAMING = "ErrDuringFieldRenaming";

			public const string ITEM_NEVER_CALL	= "ItemNeverCall";
			public const string ITEM_NO_SUCCESS	= "ItemNoSuccess";
			public const string	ITEM_SUCCESS = "ItemSuccess";

			public const string MSG_NAME_OF_ITEM	= "MsgNameOfItem";
			public const string TITLE_NAME_OF_ITEM	= "TitleNameOfItem";
			public const string TEXT_NEW			= "TxtNew";

			public const string FILTER_EXPORT = "FilterExport";
			public const string STATE_PREPARE_EXPORT = "StatePrepareExport";
			public const string ITEM_KEEP_FIRST = "ItemKeepFirst";
			public const string ITEM_KEEP_LAST = "ItemKeepLast";

			public const string MSG_CONFIRM_DELETE_ITEMS = "MsgConfirmRemoveItems";
			public const string MSG_CONFIRM_DELETE_DUPLICATE = "MsgConfirmRemoveDuplicate";
			public const string ITEM_LONG = "ItemLong";
			public const string ITEM_DOUBLE = "ItemDouble";
			public const string ITEM_TEXT = "ItemText";
			public const string ITEM_MEMO = "ItemMemo";
			public const string ITEM_BOOL = "ItemBool";
			public const string ITEM_DATE_TIME = "ItemDateTime";

			public const string ERROR_INCORRECT_FIELD_NAME = "ErrIncorrectFieldName";

			public const string MSG_ABOUT = "MsgAbout";

			public const string CALL_STATE_SUCCESS = "callState0";
			public const string CALL_STATE_NO_TONE = "callState1";
			public const string CALL_STATE_BUSY = "callState2";
			public const string CALL_STATE_NO_ANSWER = "callState3";
			public const string CALL_STATE_HANG_UP = "callState4";
			public const string CALL_STATE_ANSW_MACHINE = "callState5";
			public const string CALL_STATE_PERSON_ABSENT = "callState6";
			public const string CALL_STATE_REFUSED = "callState7";
			public const string CALL_STATE_WRONG_ADD = "callState8";
			public const string CALL_STATE_APP = "callState9";
			public const string CALL_STATE_QUOTA_REACHED = "callState10";
			public const string CALL_STATE_FAX_MODEM = "callState11";
			public const string CALL_STATE_DUPLICATE = "callState12";
			public const string CALL_STATE_NOT_IN_TARGET = "callState13";
			public const string CALL_STATE_CANNOT_COMM = "callState14";
			public const string CALL_STATE_CLIENT_DISC = "callState15";
			public const string CALL_STATE_UNKNOWN_ERR = "callState16";
			public const string CALL_STATE_USER_DEFINED1 = "callState17";
			public const string CALL_STATE_USER_DEFINED2 = "callState18";
			public const string CALL_STATE_USER_DEFINED3 = "callState19";
			public const string CALL_STATE_USER_DEFINED4 = "callState20";
			public const string CALL_STATE_USER_DEFINED5 = "callState21";
			public const string CALL_STATE_ABAN_BY_DIAL = "callState22";
			public const string CALL_STATE_NUISANCE_CALL = "callState23";
			public const string CALL_STATE_REFUSED_BY_AGENTS = "callState24";
			public const string CALL_STATE_AGENT_PHONE_UNAVAILABLE = "callState25";
			public const string CALL_STATE_PHONE_NETWORK_OUT_OF_ORDER = "callState26";
			public const string CALL_STATE_PHONE_NUMBER_CHANGED = "callState27";
			public const string CALL_STATE_CALL_REJECTED = "callState28";

			public const string CALL_STATE_STARTED = "callState1000";
			public const string CALL_STATE_ABANDONNED = "callState1001";
			public const string CALL_STATE_QUOTA_FULL = "callState1002";
			public const string CALL_STATE_SURVEY_OFFLINE = "callState1003";
			public const string CALL_STATE_FINISHED_W_SAVING = "callState1004";

			public const string ITEM_AND	= "ItemAND";
			public const string ITEM_OR	= "ItemOR";
			public const string ITEM_EQUAL_TO	= "ItemEqualTo" ;
			public const string ITEM_DIFFERENT_TO  = "ItemDifferentTo";
			public const string ITEM_GREATHER_THAN  = "ItemGreatherThan";
			public const string ITEM_GREATHER_OR_EQUAL_THAN = "ItemGreatherOrEqualThan";
			public const string ITEM_LOWER_THAN = "ItemLowerThan";
			public const string ITEM_LOWER_OR_EQUAL_THAN = "ItemLowerOrEqualThan";
			public const string ITEM_FALSE = "ItemFALSE";
			public const string ITEM_TRUE = "ItemTRUE";
			public const string ITEM_NULL = "ItemNULL";
			public const string	MSG_ENTER_VALID_NUMBER = "MsgEnterValidNumber";

			#region gestion des captions

			/// <summary>
			/// Key → current text; starts with the English defaults and may be overwritten by the
			/// translation file.
			/// </summary>
			private static Hashtable _Captions;
			/// <summary>
			/// Keys in registration order, because ToXml needs a stable order that the Hashtable's
			/// enumeration does not give.
			/// </summary>
			private static ArrayList _CaptionsIdx;

			/// <summary>
			/// Registers every default once. A repeated key would make Hashtable.Add throw on first
			/// use, so each constant value must be distinct.
			/// </summary>
			private static void InitCaptions()
			{
				// chargement unique
				if(_Captions != null) return;

				_Captions		= new Hashtable();
				_CaptionsIdx	= new ArrayList();

				Add(FILTER_OPEN_LIST, "Lists (*.lst)|*.lst|All Files (*.*)|*.*");
				Add(FILTER_IMPORT_FILE, "Supported File types(*.lst;*.mdb;*.xls;*.csv)|*.lst;*.mdb;*.accdb;*.xls;*.xlsx;*.csv|All Files (*.*)|*.*");
				Add(MSG_OPEN_OLD_LIST, "The current list appears to be out of date or missing fields. Would you like to import to the new format?");
				Add(STATE_INITIALIZING , "Initializing...");
				Add(STATE_PRCT_DONE, "% done");
				Add(ERROR_DURING_UPDATE, "Error during update: ");
				Add(STATE_MODIFIED_CLICK_TO_SAVE, "Modified. Click on save to update the list.");
				Add(MSG_SAVE_MODIFICATIONS, "Do you want to save the modifications?");
				Add(ERROR_CANNOT_INIT_DATA, "Error: Cannot init the data");
				Add(STATE_READY, "Ready.");
				Add(MSG_REPORT, "Report");
				Add(MSG_TELEPHONY, "Telephony");
				Add(MSG_WEB, "Web");
				Add(MSG_SUB_STATE, "- Sub-state ");

				Add(STATE_PREPARE_PROCESSES, "Preparing processes...");
				Add(STATE_UPDATING_RECORDS, "Updating records ...");
				Add(STATE_ADDING_RECORDS, "Adding records ...");
				Add(STATE_DELETING_RECORDS , "Deleting records ...");
				Add(STATE_SAVED, "Saved.");
				Add(ERROR_NO_ASK_INTERVIEW_FOUND, "An error occured, cannot found the 'AskInterview' field in database.\r\nPlease re-open your list");
				Add(MSG_CONFIRM_REMOVE_CALLS, "Do you really want to remove all calls?\r\nTHIS OPERATION IS IRREVERSIBLE");
				Add(STATE_REFRESHING, "Refreshing...");
				Add(ERROR_CNX_STRING_EMPTY, "The connection string is empty");
				Add(TITLE_IMPORT_SQL_DB, "Import SQL Database");
				Add(TITLE_IMPORT_ACCESS_DB, "Import MS Access database");
				Add(TITLE_IMPORT_EXCEL, "Import MS Excel file");
				Add(TITLE_IMPORT_CSV, "Import CSV file");
				Add(MSG_FIELDS, " fields.");
				Add(MSG_RECORDS, " records.");
				Add(ERROR_DURING_IMPORT, "Error during the importation:\r\nThe last error message is\r\n");
				Add(TITLE_ERROR_DURING_IMPORT, "Error during the importation");
				Add(ERROR_INCOMPLETE_INFORMATION, "Incomplete information");
				Add(MSG_SELECT_AT_LEAST_ONE_FIELD, "Please select at least one field.");
				Add(MSG_SELECT_TEL_OR_EMAIL_FIELD, "Please indicates the telephone field or the email field.");
				Add(STATE_PREPARE_IMPORT, "Preparing importation...");
				Add(ERROR_CANNOT_REPLACE_FILE, "Cannot replace the file");

				Add(MSG_CONFIRM_DELETE_FIELD, "Do you really want to remove this field?");
				Add(TITLE_CONFIRM, "Confirmation");
				Add(ERROR_DURING_FIELD_DELETION, "An error occured during the suppression of fields\r\n");
				Add(ERROR_DURING_FIELD_CREATION, "An error occured during the creation of new fields\r\n");
				Add(ERROR_DURING_FIELD_RENAMING, "An error occured during the field renaming\r\n");

				Add(ITEM_NEVER_CALL, "Never call");
				Add(ITEM_NO_SUCCESS, "No success");
				Add(ITEM_SUCCESS, "Success");
				Add(MSG_NAME_OF_ITEM, "Specify the name of item");
				Add(TITLE_NAME_OF_ITEM, "Name of item");
				Add(TEXT_NEW, "New");
				Add(FILTER_EXPORT, "List (.lst)|*.lst|Access database(.mdb,.accdb)|*.mdb;*.accdb|Excel file(.xls, .xlsx)|*.xls;*.xlsx|CSV (.csv)|*.csv|All Files (.*)|*.*");
				Add(STATE_PREPARE_EXPORT, "Preparing export...");
				Add(ITEM_KEEP_FIRST, "Keep the first item");
				Add(ITEM_KEEP_LAST, "Keep the last item");

				Add(MSG_CONFIRM_DELETE_ITEMS, "Do you really want to remove this item(s)?");
				Add(MSG_CONFIRM_DELETE_DUPLICATE, "WARNING THIS OPERATION IS IRREVERSIBLE\r\nDo you really want to remove the duplicates items?");
				Add(ITEM_LONG, "Long");
				Add(ITEM_DOUBLE, "Double");
				Add(ITEM_TEXT, "Text");
				Add(ITEM_MEMO, "Memo");
				Add(ITEM_BOOL, "Boolean");
				Add(ITEM_DATE_TIME, "Date-Time");

				Add(ERROR_INCORRECT_FIELD_NAME , "Incorrect field name format.\r\nThe field name only accept letter, number and underscore _");


				Add(MSG_ABOUT , "About");

				Add(CALL_STATE_SUCCESS , "Success");
				Add(CALL_STATE_NO_TONE , "No tone");
				Add(CALL_STATE_BUSY , "Busy");
				Add(CALL_STATE_NO_ANSWER , "No Answer");
				Add(CALL_STATE_HANG_UP , "Hang up");
				Add(CALL_STATE_ANSW_MACHINE , "Answer machine");
				Add(CALL_STATE_PERSON_ABSENT , "Person absent");
				Add(CALL_STATE_REFUSED , "Refused");
				Add(CALL_STATE_WRONG_ADD , "Wrong address");
				Add(CALL_STATE_APP , "Appointment");
				Add(CALL_STATE_QUOTA_REACHED , "Quota reached");
				Add(CALL_STATE_FAX_MODEM , "Fax or modem");
				Add(CALL_STATE_DUPLICATE , "Duplicate");
				Add(CALL_STATE_NOT_IN_TARGET , "Not in target");
				Add(CALL_STATE_CANNOT_COMM , "Cannot communicate");
				Add(CALL_STATE_CLIENT_DISC , "Client disconnection");
				Add(CALL_STATE_UNKNOWN_ERR , "Unknown error");
				Add(CALL_STATE_USER_DEFINED1 , "User defined1");
				Add(CALL_STATE_USER_DEFINED2 , "User defined2");
				Add(CALL_STATE_USER_DEFINED3 , "User defined3");
				Add(CALL_STATE_USER_DEFINED4 , "User defined4");
				Add(CALL_STATE_USER_DEFINED5 , "User defined5");
				Add(CALL_STATE_ABAN_BY_DIAL , "Abandonned by dialler");
				Add(CALL_STATE_NUISANCE_CALL , "Nuisance Call");
				Add(CALL_STATE_REFUSED_BY_AGENTS , "Refused by agents");

				Add(CALL_STATE_STARTED , "Started");
				Add(CALL_STATE_ABANDONNED , "Abandoned");
				Add(CALL_STATE_QUOTA_FULL , "Quota full");
				Add(CALL_STATE_SURVEY_OFFLINE , "Survey offline");
				Add(CALL_STATE_FINISHED_W_SAVING , "Finished without saving");
				Add(CALL_STATE_AGENT_PHONE_UNAVAILABLE , "Agent Phone Unavailable");
				Add(CALL_STATE_PHONE_NETWORK_OUT_OF_ORDER , "Phone Network Out Of Order");
				Add(CALL_STATE_PHONE_NUMBER_CHANGED , "Phone Number Changed");
				Add(CALL_STATE_CALL_REJECTED , "Call Rejected");


				Add(ITEM_AND , "AND");
				Add(ITEM_OR , "OR");
				Add(ITEM_EQUAL_TO , "EQUAL TO");
				Add(ITEM_DIFFERENT_TO , "DIFFERENT TO");
				Add(ITEM_GREATHER_THAN , "GREATHER THAN");
				Add(ITEM_GREATHER_OR_EQUAL_THAN , "GREATHER OR EQUAL THAN");
				Add(ITEM_LOWER_THAN , "LOWER THAN");
				Add(ITEM_LOWER_OR_EQUAL_THAN , "LOWER OR EQUAL THAN");
				Add(ITEM_FALSE , "FALSE");
				Add(ITEM_TRUE , "TRUE");
				Add(ITEM_NULL , "NULL");

				Add(MSG_ENTER_VALID_NUMBER , "Please enter a valid number");
			}

			private static void Add(string Key, string Text)
			{
				_Captions.Add(Key, Text);
				_CaptionsIdx.Add(Key);
			}

			/// <summary>
			/// Initialisation des traductions
			/// pour les captions
			/// </summary>
			/// <param name="Root"></param>
			public static void InitCaptions(XmlNode Root)
			{
				InitCaptions();

				// lecture des méssages
				string sKey,sText;
				foreach(XmlNode xlCaption in Root.ChildNodes)
				{
					if(xlCaption.Name != Translations.XML_CAPTION) continue;

					// récupère les propriétés nom et text pour la node captions
					if(xlCaption.Attributes[XML_ATT_NAME] == null)
						continue;
					if(xlCaption.Attributes[XML_ATT_TEXT] == null)
						continue;

					sKey = xlCaption.Attributes[XML_ATT_NAME].Value;
					if(sKey == String.Empty)
						continue;

					sText = xlCaption.Attributes[XML_ATT_TEXT].Value;
					if(sText == String.Empty)
						continue;

					if(_Captions.ContainsKey(sKey))
						_Captions[sKey] = sText.Replace("\\r\\n","\r\n");
				}
			}

			/// <summary>
			/// Retourne la caption pour une cl donnée
			/// ou une chaine vide si la cl n'est pas repertorrié
			/// </summary>
			/// <param name="Key"></param>
			/// <returns></returns>
			public static string GetCaption(string Key)
			{
				// Every public entry point calls this first, so lookups work even when no
				// translation file was loaded.
				InitCaptions();

				if(!_Captions.ContainsKey(Key))
					return string.Empty;

				return _Captions[Key].ToString().Replace("\\r\\n","\r\n");
			}

			/// <summary>
			/// Emits all captions with their current texts, in registration order, as the captions
			/// block that seeds the dump file.
			/// </summary>
			public static string ToXml()
			{
				InitCaptions();

				string xlCaptions = "  <captions>\r\n";
				System.Collections.IEnumerator myEnumerator = _CaptionsIdx.GetEnumerator();
				while(myEnumerator.MoveNext())
				{
					xlCaptions += String.Format("    <caption name=\"{0}\" text=\"{1}\" />\r\n",XmlHelper.CleanAttribute(myEnumerator.Current.ToString()), XmlHelper.CleanAttribute(_Captions[myEnumerator.Current].ToString()));
				}
				xlCaptions += "  </captions>\r\n";

				return xlCaptions;
			}

			#endregion
		}
		#endregion

	}

	public sealed class XmlHelper
	{
		/// <summary>
		/// Encodes a value for a double-quoted XML attribute; Value must not be null. Tracing "A
		/// &amp; &lt;b&gt;": "&amp;" becomes the placeholder, HtmlEncode gives "A [+espe+]
		/// &amp;lt;b&amp;gt;", and the placeholder then becomes "&amp;amp;", giving "A &amp;amp;
		/// &amp;lt;b&amp;gt;". Quotes are also encoded by HtmlEncode.
		/// </summary>
		public static string CleanAttribute(string Value)
		{
			string str = Value;
			str = str.Replace("&", "[+espe+]");
			str = System.Web.HttpUtility.HtmlEncode(str);
			str = str.Replace("[+espe+]", "&amp;");
			// A CRLF is stored as a literal backslash-r backslash-n so the value stays on one
			// line; AddTranslation and the caption readers turn it back into a line break.
			str = str.Replace("\r\n", "\\r\\n");
			return str;
		}
	}
}
