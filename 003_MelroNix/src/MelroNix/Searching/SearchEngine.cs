/*
 * Searches mail folders for a text in subjects, attachment names, attachment contents and bodies,
 * and also reads mails whose content sits in an encrypted .mtm attachment by decrypting it through
 * RenroLor. A caller sets the SetSearch_ fields, gets an RDO session with PrepareSearch, fixes the
 * search text and folder list with PrepareObjectsForSearching, and then runs Searching. Searching
 * walks each folder newest mail first and adds at most one FoundItem per mail. Progress, hits and
 * the chosen folder are reported through the three events, and paused_folder with paused_mail let
 * a later Searching call continue where a pause stopped it. Attachment text is taken per file
 * type: Open XML and OpenDocument by reading the zip package, PDF through iTextSharp loaded by
 * reflection, and older Word, Excel and PowerPoint files through Office automation on temp files.
 */
using Microsoft.Office.Interop.Outlook;
using Redemption;
using MimeKit;
using System;
using RenroLor;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xl = Microsoft.Office.Interop.Excel;
using Pa = System.IO.Packaging;
using System.Xml;
using System.Reflection;
using System.Text;
using System.Windows.Forms.VisualStyles;
using Microsoft.Office.Interop.Excel;
using System.IO.Compression;
using Exception = System.Exception;

namespace MelroNix.Searching
{
	// ### vyhledávání
	internal partial class SearchEngine
	{
		#region public vars
		/// <summary>
		/// Exact looks for the whole trimmed search text. And needs every space-separated word to
		/// occur, and Or needs at least one. Only Exact skips the word split in isSearched.
		/// </summary>
		internal enum SearchModes
		{
			Exact = 0,
			And = 1,
			Or = 2
		}

		/// <summary>
		/// Current uses the explorer's current folder, and Select uses the folder chosen earlier by
		/// SelectFolderByManual. AllFolders uses every mail folder of the store that holds the
		/// current folder.
		/// </summary>
		internal enum SearchFolders
		{
			Current = 0,
			Select = 1,
			AllFolders = 2
		}

		/// <summary>
		/// Searching checks for Paused before each mail. It sets None when a run ends in any way
		/// other than a pause.
		/// </summary>
		internal enum SearchStatus
		{
			None = 0,
			Searching = 1,
			Paused = 2
		}

		/// <summary>
		/// Sum of Items.Count over the folders chosen by PrepareObjectsForSearching, so it counts
		/// every item in them, mail or not.
		/// </summary>
		internal int EmailsTotal = 0; // počet zpráv celkem
		/// <summary>
		/// Counts only mails that got past the attachment, sender and date filters in Searching,
		/// and is shown in the progress text.
		/// </summary>
		internal int EmailsSearched = 0;

		internal bool SetSearch_CaseSensitive = false;
		internal bool SetSearch_UseDiacritic = false;
		/// <summary>
		/// Copied into search_inAtts when Searching starts. It turns only the content search on or
		/// off; attachment names are searched either way.
		/// </summary>
		internal bool SetSearch_InAttachments = true;
		/// <summary>
		/// When false, only mails that have an .mtm attachment are searched. When true, every mail
		/// is searched, including mails without attachments.
		/// </summary>
		internal bool SetSearch_InAllEmails = false;
		/// <summary>
		/// When set, .mtm mails that IsAdvancedSettingsCount flags are listed as not searchable
		/// instead of being dropped.
		/// </summary>
		internal bool SetSearch_ShowEmailsAdvSet = false;
		/// <summary>
		/// When set, .mtm mails that fail to decrypt are listed with the translated error text
		/// instead of being dropped.
		/// </summary>
		internal bool SetSearch_ShowUnencryptableEmails = false;
		internal bool SetSearch_ShowDestroyableEmails = false;
		/// <summary>
		/// DateTime.MinValue means unset. The date range applies only when both From and To are
		/// set, and it compares the Date part of the received time.
		/// </summary>
		internal DateTime SetSearch_DateFrom = DateTime.MinValue;
		internal DateTime SetSearch_DateTo = DateTime.MinValue;
		/// <summary>
		/// Number of characters of context taken on each side of a hit by getContentAround.
		/// </summary>
		internal int SetSearch_FoundTextLength = 50;
		/// <summary>
		/// Null or empty turns the filter off. Otherwise a mail is kept only when this text occurs,
		/// ignoring case, somewhere in its To or From address string, so a part of a domain is
		/// enough.
		/// </summary>
		internal string SetSearch_ByRecipientOrSender = null;

		internal SearchFolders SetSearch_SelectFolder = SearchFolders.Current;
		internal SearchModes SetSearch_SearchMode = SearchModes.Exact;
		/// <summary>
		/// Changed only by SetNowStatus, CancelSearch and the end of Searching.
		/// </summary>
		internal SearchStatus NowStatus { get; private set; } = SearchStatus.None;

		/// <summary>
		/// Set for each mail from the index within the current folder, so it starts again at each
		/// folder. updateProgress sends it as the sender of OnSearchProgress.
		/// </summary>
		internal int GetProgressPerc = 0;
		internal string GetProgressText = string.Empty;
		internal string GetAppText = string.Empty;

		// events

		internal event EventHandler OnSearchProgress;

		/// <summary>
		/// Raised by addFoundItem with the FoundItem as sender.
		/// </summary>
		internal event EventHandler OnEmailFound;

		/// <summary>
		/// Raised with the folder's name string as sender.
		/// </summary>
		internal event EventHandler OnFolderSelected;

		#endregion

		#region private vars

		/// <summary>
		/// Each automation instance is created the first time an attachment of its type is read. It
		/// is then kept for the life of this object, so later attachments reuse it.
		/// </summary>
		private Microsoft.Office.Interop.Word._Application app_word = null;
		private Xl._Application app_excel = null;
		private Microsoft.Office.Interop.PowerPoint._Application app_powerpoint = null;

		// požadované výsledky
		private List<FoundItem> foundItems = new List<FoundItem>();

		// seznam složek co se mají prohledávat
		private List<Folder> all_folders = new List<Folder>();

		/// <summary>
		/// Built fresh by PrepareObjectsForSearching and read by index in Searching. paused_folder
		/// indexes into it, so it must stay the same between a pause and the resume.
		/// </summary>
		private List<Folder> folders = new List<Folder>();
		/// <summary>
		/// Set once by PrepareSearch. Searching calls GetMessageFromID on it, so PrepareSearch must
		/// run first.
		/// </summary>
		private Redemption.RDOSession session;

		/// <summary>
		/// Cleared by CancelSearch or by a pause. Searching checks it before each folder and each
		/// mail.
		/// </summary>
		private bool is_searching = false;

		// hledat text
		private string searching_text;

		private DateTime dt_last_progress = DateTime.MinValue;

		/// <summary>
		/// Set by SelectFolderByManual or in Current mode, and kept between searches, so a Select
		/// search reuses the last folder picked.
		/// </summary>
		private Folder folder_one = null;

		// hledání pokračovat od pozice
		private int emails_searched = 0;
		/// <summary>
		/// Holds the loop index i within the folder, not the Outlook item index. A resume starts at
		/// the same i, so the mail that was reached when the pause was seen is searched then.
		/// </summary>
		private int paused_mail = 0;
		private int paused_folder = 0;

		// rozdělená hledaná slova
		private static string[] cache_searched_words;
		/// <summary>
		/// These are static, so every instance shares them. They are rebuilt whenever
		/// searching_text differs from cache_text.
		/// </summary>
		private static string cache_text;

		// knihovna pro čtení PDF
		private bool pdf_dll_failed = false;
		/// <summary>
		/// Filled once by loadPdfLibrary. pdf_dll_failed stops any further loading attempt after
		/// the first failure.
		/// </summary>
		private Assembly pdf_dll = null;
		private Type pdfReader_type = null;
		private Type pdfTextExtractor_type = null;
		private Type simpleTextExtractionStrategy_type = null;
		private MethodInfo numberOfPages_method = null;
		private MethodInfo getTextFromPage_method = null;
		#endregion

		// konstruktor: událost při vytvoření třídy (instance)
		internal SearchEngine() { }

		/// <summary> destructor.. for vb6 style classes </summary>
		~SearchEngine() { }

		/// <summary> sets new status </summary>
		/// <returns> true when the status was changed </returns>
		internal bool SetNowStatus(SearchStatus set_status)
		{
			// Returns false when the status is already the same, so a caller can tell whether
			// anything changed.
			if (NowStatus == set_status)
				return false;

			NowStatus = set_status;
			return true;
		}

		/// <summary> updates progress indicator when all threads are completed </summary>
		private void updateProgress()
		{
			// set progress value in %
			OnSearchProgress?.Invoke(this.GetProgressPerc, new EventArgs());
		}

		internal List<FoundItem> GetFoundItems
		{
			get
			{
				return foundItems;
			}
		}

		private string tr(string text)
		{
			// Searching treats an empty result as a missing translation and builds its own
			// message.
			return RenroLor.Langs.GetQtText(text);
		}

		/// <summary> Prepare user if token is not logged in or it is still not connected
		///			This can be used for every action which needs to load token
		/// </summary>
		/// <returns> true on success </returns>
		internal bool PrepareUser()
		{
			// user is not logged in or token is removed from USB
			if (!RenroLor.myRenroLor.GetInstance().TokenConnected() || !RenroLor.myRenroLor.GetInstance().IsUserLogged(""))
			{
				// Runs only when the token is not connected or no user is logged in. Any result
				// other than Ok shows the message and returns false.
				if (RenroLor.TokenHelper.EnterTokenPassword("") != RenroLor.TokenHelper.EnterTokenResults.Ok)
				{
					string text8 = tr("$user_is_not_logged_in");
					Gui.FormMessageBox.ShowMe(null, "", text8, true);
					return false;
				}
			}
			return true;
		}

		/// <summary> gets items and folders to be searched in </summary>
		/// <returns> true on success </returns>
		internal bool PrepareSearch()
		{
			// The session is fetched only on the first call, and later calls reuse it.
			if (session == null)
			{
				session = Globals.WellemexAddIn.GetRdoSession(false);
				try
				{
					// The address is thrown away, and any exception from reading it is ignored, so
					// this method returns true either way.
					string currentAddress = session.CurrentUser.SMTPAddress;
				}
				catch
				{
				}
			}

			return true;
		}

		internal void CancelSearch()
		{
			// Only sets flags. Searching notices them at its next mail, and because the status is
			// no longer Paused, it clears the progress on exit.
			is_searching = false;
			NowStatus = SearchStatus.None;
		}

		/// <summary>
		/// Collects the folder and every folder below it, parents before their subfolders, into
		/// all_folders. A folder whose enumeration throws is logged and its subtree is skipped.
		/// </summary>
		private void GetFolders(Folder folder)
		{
			try
			{
				if (folder.Folders.Count == 0)
				{
					all_folders.Add(folder);
				}
				else
				{
					all_folders.Add(folder);
					foreach (Folder f in folder.Folders)
					{
						GetFolders(f);
					}
				}
			}
			catch (Exception ex)
			{
				RenroLor.myRenroLor.GetInstance().LogWrite("GetFolders#384", ex);
			}
		}

		internal void SelectFolderByManual()
		{
			// The cast gives null for a cancelled dialog or for something that is not a Folder. In
			// that case no event is raised and folder_one becomes null.
			folder_one = Globals.WellemexAddIn.Application.Session.PickFolder() as Folder;
			if (folder_one != null)
				OnFolderSelected?.Invoke(folder_one.Name, new EventArgs());
		}

		private void updateProgresTexts(string progressText, string appText=null)
		{
			// When appText is null or empty, the application text repeats the progress text.
			if (string.IsNullOrEmpty(appText))
				appText = progressText;
			this.GetProgressText = progressText;
			this.GetAppText = appText;

		}

		/// <summary> PrepareSearching - reset some variables and read list of folders to be searched </summary>
		/// <returns> true on success </returns>
		internal bool PrepareObjectsForSearching(string text)
		{
			// text must not be null, because Trim would throw. The stored form is what isSearched
			// compares against.
			searching_text = text.Trim();
			if (!SetSearch_UseDiacritic)
				searching_text = NLDiacritics.ToCestina(searching_text);

			if (!SetSearch_UseDiacritic)
				searching_text = NLDiacritics.ToCestina(searching_text);

			// folders is rebuilt on every call. all_folders is not, because it is only filled
			// while it is empty.
			folders = new List<Folder>();
			if (SetSearch_SelectFolder == SearchFolders.Current)
			{
				// Uses the active explorer's current folder and falls back to the pick dialog when
				// there is none.
				folder_one = (Folder)Globals.WellemexAddIn.Application.ActiveExplorer().CurrentFolder; // nevadi že je zastaralé
				if (folder_one == null)
					folder_one = Globals.WellemexAddIn.Application.Session.PickFolder() as Folder;
			}

			// do stromu přidám jen jednu složku
			if (folder_one != null && SetSearch_SelectFolder != SearchFolders.AllFolders)
			{
				// In Select mode folder_one comes from an earlier SelectFolderByManual. If it is
				// null, folders stays empty and Searching finds nothing.
				folders.Add(folder_one);
				OnFolderSelected?.Invoke(folder_one.Name, new EventArgs());
			}

			if (SetSearch_SelectFolder == SearchFolders.AllFolders)
			{
				// all_folders is read only while it is empty. The tree collected by the first
				// AllFolders search is reused by later ones, even if the current folder is then in
				// another store.
				if (all_folders.Count()==0)
				{
					Folder f = (Folder)Globals.WellemexAddIn.Application.ActiveExplorer().CurrentFolder;
					if (f == null)
						f = Globals.WellemexAddIn.Application.Session.PickFolder() as Folder;

					Store store = null;
					if (f != null)
					{
						// try to get store for this root folder
						foreach (Store s in Globals.WellemexAddIn.Application.Session.Stores)
							if (s.StoreID == f.StoreID)
							{
								// The store is matched to the folder by StoreID.
								store = s;
								break;
							}
					}

					// With no folder or no matching store, all_folders stays empty, and the next
					// AllFolders call tries again.
					if (store != null)
					{
						// vezmu jen ty pod aktuální účtem
						GetFolders((Folder)store.GetRootFolder());
					}
				}

				List<string> PodFolders = new List<string>();
				foreach (Folder f in all_folders)
				{
					if (f != null)
					{
						// Only folders whose default item type is mail are kept, so calendar,
						// contact and similar folders are left out.
						if (f.DefaultItemType == OlItemType.olMailItem)
						{
							PodFolders.Add(f.Name);
							folders.Add(f);
						}
					}
				}
			}

			// A folder whose Items throws when read is logged and adds nothing to the total.
			int fc = 0;
			try
			{
				foreach (Folder family in folders)
				{
					try // pomalé načítání?
					{
						if (family != null)
						{
							if (family.Items != null)
							{
								fc += family.Items.Count;
							}
						}
					}
					catch (Exception ex)
					{
						RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "Searching#233", ex.Message);
					}
				}
			}
			catch (Exception ex)
			{
				RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "Searching#239", ex.Message);
			}

			EmailsTotal = fc;
			EmailsSearched = 0;

			GetProgressPerc = 0;

			// Reports 0% so listeners clear their progress before the new run.
			updateProgress();

			// Clears the same list that GetFoundItems returns, so a caller still holding that list
			// sees it emptied.
			foundItems.Clear();

			// With the pause positions reset, the next Searching call starts at the first mail of
			// the first folder.
			this.paused_mail = 0;
			this.paused_folder = 0;
			this.emails_searched = 0;

			return true;
		}

		/// <summary>
		/// Uses the state set by PrepareObjectsForSearching. Each mail goes through the attachment,
		/// .mtm, sender and date filters, then its body and attachments are read. Subject,
		/// attachment names, attachment contents and body are tested in that order, and the first
		/// hit adds one FoundItem and ends the work on that mail. A per-mail exception is logged
		/// and the loop moves on. An exception outside it shows a message box and ends the run.
		/// </summary>
		internal void Searching()
		{

			MailItem item = null;
			Microsoft.Office.Interop.Outlook.Items items;

			// Always true, so attachment names are searched whatever SetSearch_InAttachments says.
			bool search_inFilename = true;  // hledat v názvech souborů
			bool search_inAtts = this.SetSearch_InAttachments; // hledat v přílohách
			string mtm_filename = "";
			Redemption.RDOAttachment rAtt = null; // attachment
			Redemption.RDOAttachment rdoMtmAtt = null; // mtm
			Redemption.RDOMail rMail = null;
			List<MimePart> parts = null;

			List<string> Subjects = new List<string>();
			DateTime DateFrom = DateTime.MinValue;
			bool on_enter_byDateFrom = true;
			// The cutoff that ends a folder lies two days before the user's from date. Example: a
			// from date of the 10th gives a cutoff of the 8th. A mail from the 9th is skipped, and
			// the first mail from the 7th ends the folder.
			if (SetSearch_DateFrom != DateTime.MinValue)
				DateFrom = SetSearch_DateFrom.AddDays(-2);

			// Resume positions from an earlier pause. Both are 0 after PrepareObjectsForSearching,
			// and a negative mail index is raised to 0.
			int PausedMail = this.paused_mail;
			int PausedFolder = this.paused_folder;
			if (PausedMail <= 0)
				PausedMail = 0;

			// vysledky:
			DateTime dt_start = DateTime.Now;
			int emails_total = 0;
			int errors_count = 0;
			int attachments_count = 0;
			TimeSpan attachments_total_time = TimeSpan.Zero;

			try
			{
				// pro každý folder
				is_searching = true;
				for (int folderIndex=PausedFolder; folderIndex< folders.Count; folderIndex++)
				{
					Folder family = folders.ElementAt(folderIndex);
					try
					{
						items = family.Items;
						// The sort is ascending (Descending is false). Together with
						// items[items.Count - i] below, this reads the mails newest first.
						items.Sort("ReceivedTime", false);
					}
					catch (Exception exSort)
					{
						RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "Searching#577", exSort.Message);
						items = null;
					}

					if (items != null) // prohledám prvky ve složce
					{
						// A pause or cancel seen in the previous folder stops the folder loop
						// here.
						if (!is_searching)
							break;

						// get items; only the paused folder resumes at the paused mail
						int firstMail = PausedMail;
						// Only the folder that was paused starts at the paused index, so every
						// later folder starts at 0.
						PausedMail = 0;
						for (int i = firstMail; i < items.Count; i++)
						{
							try
							{
								item = null;
								emails_searched++;

								// zastaven uživatelem - zůstane na pozici
								if (this.NowStatus== SearchStatus.Paused)
								{
									// Mail i has not been read yet, so resuming at i processes it.
									// Resuming needs NowStatus moved off Paused first, for example
									// by SetNowStatus; otherwise the first mail checked pauses
									// again.
									this.paused_mail = i;
									this.paused_folder = folderIndex;
									is_searching = false;
								}

								if (!is_searching)
									break;


								DateTime item_receivedDate = DateTime.MinValue;
								try
								{
									// Items is 1-based. With Count = 5, i = 0..4 reads items 5, 4,
									// 3, 2, 1, which is newest to oldest after the ascending sort.
									item = items[items.Count-i];
									emails_total++;
								}
								catch (Exception exItemGet)
								{
									errors_count++;
									this.writeDebug("email#{0}: {1}", i, exItemGet.Message);
									RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Warning, "Searching#613", exItemGet.Message);
									item = null; // přesto
								}

								if (item != null)
								{
									// zpráva
									item_receivedDate = item.ReceivedTime;
									// The percentage comes from the position within this folder
									// only.
									GetProgressPerc = NLTexts.GetPercent(i, items.Count);

									string showDateOfItem = string.Empty;
									// The date appears in the progress text until the first mail
									// older than the user's from date is met. From then on
									// on_enter_byDateFrom stays false for the rest of the run.
									if (on_enter_byDateFrom && item_receivedDate != DateTime.MinValue)
										showDateOfItem = string.Format(" ({0})", item_receivedDate.Date.ToShortDateString());

									// The found count leaves out items with IsAnyError set, such
									// as mails that failed to decrypt.
									updateProgresTexts(string.Format(tr("SearchedEmailsFound"), EmailsSearched, showDateOfItem, foundItems.Where(s => s.IsAnyError == false).Count()),
										string.Format("{1} ... {0}%", this.GetProgressPerc, tr("SearchingNow")));

									updateProgress();


									// Without InAllEmails, a mail with no Outlook attachments is
									// skipped before any RDO lookup.
									if (!SetSearch_InAllEmails)
									{
										if ((item.Attachments == null) || (item.Attachments.Count == 0))
										{
											continue;
										}
									}
									mtm_filename = ""; // jméno nalezeného mtm

									rAtt = null;
									rdoMtmAtt = null;

									// The RDO message is found by EntryID. If there is none, the
									// mail is skipped.
									rMail = session.GetMessageFromID(item.EntryID);
									if (rMail == null)
										continue;

									// RDO attachments are 1-based. The first attachment whose name
									// ends in .mtm, ignoring case, is taken, and the loop stops
									// there.
									for (int AttCount = 1; AttCount <= rMail.Attachments.Count; AttCount++)
									{
										rAtt = rMail.Attachments[AttCount];
										string filename = rAtt.FileName;
										if (filename.EndsWith(".mtm", StringComparison.OrdinalIgnoreCase))
										{
											mtm_filename = filename;
											rdoMtmAtt = rAtt;
											break;
										}
									}
									if (!SetSearch_InAllEmails && string.IsNullOrEmpty (mtm_filename))
									{
										continue;
									}

									// nalezená položka odpovídající požadavkům
									var foundItem = new FoundItem();
									foundItem.IsEncrypted = true;
									foundItem.InFolder = family.Name;
									foundItem.IsWellemexEmail = (rdoMtmAtt != null);
									foundItem.From = "";
									if (rMail.Sender != null)
									{
										foundItem.From = rMail.Sender.SMTPAddress;
									}

									foundItem.To = "";
									// The To string holds the recipients' SMTP addresses joined by
									// "; ", as built by Shared.GetSMTPAddressForRecipientsStr.
									if (item.Recipients.Count > 0)
										foundItem.To = Shared.GetSMTPAddressForRecipientsStr(item, 1, "; ");

									foundItem.EmailEntryId = item.EntryID;
									foundItem.Subject = item.Subject;
									foundItem.TimeReceived = item.ReceivedTime;
									foundItem.EmailError = 0;
									foundItem.IsSearchable = true;

									// vyhledávání odesílatele nebo příjemce
									if (!string.IsNullOrEmpty(SetSearch_ByRecipientOrSender))
									{
										// Skips the mail only when the text occurs in neither the
										// To string nor the From string.
										if ((foundItem.To.IndexOf(SetSearch_ByRecipientOrSender, StringComparison.OrdinalIgnoreCase) == -1)
											&&
											(foundItem.From.IndexOf(SetSearch_ByRecipientOrSender, StringComparison.OrdinalIgnoreCase) == -1))
											continue;
									}

									// check DATE RANGE
									if (SetSearch_DateFrom != DateTime.MinValue && SetSearch_DateTo != DateTime.MinValue)
									{
										if (DateFrom != DateTime.MinValue)
										{
											// Because items come newest first, the first item
											// older than DateFrom ends this folder; the next
											// folder is sorted on its own.
											if (foundItem.TimeReceived.Date < DateFrom)
											{
												// stop searching, because is too early
												break;
											}
										}
										// A mail newer than the To date is skipped, but the folder
										// goes on because older mails follow.
										if (foundItem.TimeReceived.Date > SetSearch_DateTo)
										{
											continue; // pokračuj ... dokud není DateFrom
										}
										// A mail between the two-day cutoff and the user's from
										// date is skipped without ending the folder.
										if (foundItem.TimeReceived.Date < SetSearch_DateFrom)
										{
											on_enter_byDateFrom = false;
											continue;
										}
									}


									// -- vyhledávání --------------------

									int searchPos = 0;
									string strEmailBodyText = null;

									// parts and Subjects are reset for each mail. Subjects becomes
									// the FoundItem's AttFiles.
									parts = new List<MimePart>();

									// ** } Clear the sub-collections
									Subjects.Clear();

									// Mails dropped by the filters above are not counted, but .mtm
									// mails dropped just below are counted.
									EmailsSearched++;

									if (rdoMtmAtt != null)
									{
										// decryption of WELLEMEX email
										byte[] att_data = (byte[])rdoMtmAtt.AsArray;
										// Checked on the still encrypted bytes. A flagged mail is
										// dropped, or listed as not searchable when
										// ShowEmailsAdvSet is set, and no decryption is tried.
										if (RenroLor.myRenroLor.GetInstance().IsAdvancedSettingsCount(att_data))
										{
											if (!SetSearch_ShowEmailsAdvSet)
												continue;
											else
											{
												foundItem.IsSearchable = false; foundItem.TextAround = RenroLor.Langs.GetQtText("ThisEmailCannotBeSearched");
												addFoundItem(foundItem);
												continue;
											}
										}

										// není v rozšířeném nastavení

										int decrypt_errcode;
										string destroyable_id = null;
										// Returns the decrypted MIME bytes with an error code.
										// DestroyableId is stored even when decryption fails.
										byte[] xml_data = RenroLor.myRenroLor.GetInstance().BufferDecrypt(att_data, out decrypt_errcode, out destroyable_id);
										foundItem.DestroyableId = destroyable_id;
										if (decrypt_errcode != 0)
										{
											if (SetSearch_ShowUnencryptableEmails)
											{
												foundItem.EmailError = decrypt_errcode;
												// Example: code 5 looks up "err_decrypt_5", and an
												// empty translation gives "! Error #5". Either way
												// the mail's text is never searched.
												string msgerr = tr("err_decrypt_" + decrypt_errcode.ToString());
												if (string.IsNullOrEmpty(msgerr))
													msgerr = $"! Error #{decrypt_errcode}";

												foundItem.TextAround = msgerr;
												addFoundItem(foundItem);
											}
											continue;
										}

										// acquiring email body
										var stream = new System.IO.MemoryStream(xml_data);
										// The decrypted bytes are parsed as a complete MIME
										// message.
										MimeKit.MimeMessage msg = MimeKit.MimeMessage.Load(stream);
										stream.Close();
										stream.Dispose();

										// The plain text body comes first. Otherwise the HTML body
										// is used, with its style blocks removed and its tags
										// stripped.
										strEmailBodyText = msg.TextBody;
										if (string.IsNullOrEmpty(strEmailBodyText))
										{
											strEmailBodyText = msg.HtmlBody;
											strEmailBodyText = NLTexts.RemoveBetweenAll(strEmailBodyText, "<style", "</style>", false);
											strEmailBodyText = NLTexts.GetPureText(strEmailBodyText);
										}

										// save attachment decrypted content
										foreach (var att in msg.Attachments)
										{
											// Only parts that pass isRealAttachment are collected
											// from the decrypted message. Their file names are
											// listed in AttFiles.
											if (att.IsAttachment)
											{
												MimePart ap = att as MimePart;
												if (isRealAttachment(ap) )
												{
													parts.Add(ap);

													Subjects.Add(ap.FileName);
												}

											}
										}

									}
									else
									{
										// normal email

										// try to get email body normal way
										strEmailBodyText = item.Body;
										// When Body is empty, the HTML or RTF body is taken
										// according to BodyFormat. Any other format leaves the
										// body empty.
										if (string.IsNullOrEmpty(strEmailBodyText))
										{
											switch (item.BodyFormat)
											{
												case OlBodyFormat.olFormatHTML:
													strEmailBodyText = item.HTMLBody;
													break;
												case OlBodyFormat.olFormatRichText:
													strEmailBodyText = item.RTFBody;
													break;
											}
										}

										// Each RDO attachment is wrapped as a MimePart so both
										// branches feed the same search. An attachment that throws
										// is logged and left out.
										for (int AttCount = 1; AttCount <= rMail.Attachments.Count; AttCount++)
										{
											rAtt = rMail.Attachments[AttCount];
											try
											{
												MimePart ap = loadMimePartFromRdoAttachment(rAtt);

												if (isRealAttachment(ap))
												{
													parts.Add(ap);

													Subjects.Add(rAtt.FileName);
												}
											}
											catch (Exception exAtt)
											{
												RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "Searching#812", exAtt.Message);
											}
										}
									}

									// přidám přílohy
									foundItem.AttFiles = Subjects.ToArray();

									// -------------------------- searching

									bool bFound = false;


									// advanced search : A) Subject
									if (!bFound)
									{
										// The subject is checked first, and on a hit the whole
										// subject becomes TextAround.
										if (isSearched(foundItem.Subject, out searchPos))
										{
											foundItem.WhereFound = FoundItem.WhereFoundType.Subject;
											foundItem.TextAround = foundItem.Subject;
											addFoundItem(foundItem);

											bFound = true;
										}
									}

									// only if not found in Subject
									// advanced search : B) Att names
									if (!bFound & search_inFilename)
									{
										try
										{
											// The first attachment whose file name matches is
											// reported. The attachment content search is then
											// skipped.
											foreach (MimePart pt in parts)
											{
												if (isSearched(pt.FileName, out searchPos))
												{
													foundItem.WhereFound = FoundItem.WhereFoundType.AttachmentName;
													foundItem.TextAround = pt.FileName;
													addFoundItem(foundItem);
													bFound = true;
													break;
												}
											}
										}
										catch (Exception ex)
										{
											RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "Searching#444", ex.Message);
										}
									}


									// lead content and search into attachments
									// C) Cteni obsahu souboru
									if (!bFound && search_inAtts)
									{
										try
										{
											DateTime start_att = DateTime.Now;

											foreach (MimePart pt in parts)
											{
												// A part with no MIME type is skipped.
												string content_type = pt.ContentType.MimeType;
												if (!string.IsNullOrEmpty(content_type))
												{
													AttachmentTypes att_type = AttachmentTypes.None;
													string att_content = null;

													// lower
													content_type = content_type.ToLower();

													// The checks below are plain substring tests, and a
													// later match overrides an earlier one. Example:
													// "application/vnd.oasis.opendocument.text" first
													// matches "text" and becomes PlainText, then becomes
													// OdsOdt.
													if (content_type.Contains("text"))
														att_type = AttachmentTypes.PlainText;

													if (content_type.Contains("pdf"))
														att_type = AttachmentTypes.Pdf;

													if (content_type.Contains("vnd.openxmlformats-officedocument.wordprocessingml"))
														att_type = AttachmentTypes.Docx;

													if (content_type.Contains("msword"))
														att_type = AttachmentTypes.Doc;

													if (content_type.Contains("vnd.oasis.opendocument.spreadsheet"))
														att_type = AttachmentTypes.OdsOdt;

													if (content_type.Contains("vnd.oasis.opendocument.text"))
														att_type = AttachmentTypes.OdsOdt;

													if (content_type.Contains("vnd.openxmlformats-officedocument.spreadsheetml"))
														att_type = AttachmentTypes.Xlsx;

													if (content_type.Contains("vnd.ms-excel"))
														att_type = AttachmentTypes.Xls;

													if (content_type.Contains("vnd.openxmlformats-officedocument.presentationml"))
														att_type = AttachmentTypes.PptxPpsx;

													if (content_type.Contains("vnd.ms-powerpoint"))
														att_type = AttachmentTypes.PptPps;

													// Parts of an unknown type are not read and not
													// counted in attachments_count.
													if (att_type == AttachmentTypes.None)
													{
														writeDebug("  ATTACHMENT_UNKNOWN: {0}   (file [{1}])", content_type, pt.FileName);
													} else
													{
														// Binary-encoded parts are skipped entirely. Parts
														// built by loadMimePartFromRdoAttachment carry
														// MimeKit's default encoding, so their bytes are
														// used as they are.
														if (pt.Content.Encoding != MimeKit.ContentEncoding.Binary)
														{
															byte[] att_data = null;
															att_data = new byte[pt.Content.Stream.Length];
															// Reads the content still in its transfer encoding.
															// The next two steps decode base64 or
															// quoted-printable.
															pt.Content.Stream.Read(att_data, 0, att_data.Length);

															if (pt.Content.Encoding == ContentEncoding.Base64)
															{
																att_data = NLConvs.BytesFromBase64(att_data);
															}

															if (pt.Content.Encoding == ContentEncoding.QuotedPrintable)
															{
																var decoder = new MimeKit.Encodings.QuotedPrintableDecoder(true);
																// The output buffer is sized from the decoder's
																// estimate and cut to the decoded length.
																byte[] __tmp__buf = new byte[decoder.EstimateOutputLength(att_data.Length)];
																int decoded = decoder.Decode(att_data, 0, att_data.Length, __tmp__buf);
																Array.Resize(ref __tmp__buf, decoded);
																att_data = __tmp__buf;
																__tmp__buf = null;
															}

															// PlainText has no case here, so its content comes
															// from the fallback below.
															switch (att_type)
															{
																case AttachmentTypes.Docx:
																	att_content = getContent_OfficeOpenedXml(att_data);
																	break;

																case AttachmentTypes.Doc:
																	att_content = getContent_OfficeWord(pt, att_data);
																	break;

																case AttachmentTypes.Xlsx:
																	att_content = getContent_ExcelOpenedXml(att_data);
																	break;

																case AttachmentTypes.Xls:
																	att_content = getContent_OfficeExcel(att_data);
																	break;

																case AttachmentTypes.PptxPpsx:
																	att_content = getContent_PptxPpsxOpenedXml(att_data);
																	break;

																case AttachmentTypes.PptPps:
																	att_content = getContent_PptPpsOpenedXml(att_data);
																	break;

																case AttachmentTypes.OdsOdt:
																	att_content = getContent_OdtOds(att_data);
																	break;

																case AttachmentTypes.Pdf:
																	att_content = getContent_Pdf(att_data);
																	break;

															}

															if (string.IsNullOrEmpty(att_content))
															{
																// When the reader returned nothing, or for
																// PlainText, the raw bytes are decoded with the
																// system default code page, so even unread formats
																// are searched as raw text.
																att_content = System.Text.Encoding.Default.GetString(att_data);
															}

															// important
															if (!string.IsNullOrEmpty(att_content))
															{
																// Tabs become spaces and runs of spaces are
																// collapsed, so a phrase typed with single spaces
																// can match.
																att_content = att_content.Replace("\t", " ");
																att_content = NLTexts.RemoveMultiSpaces(att_content, 1, true);
															}

															att_data = null;

															if (isSearched(att_content, out searchPos))
															{
																foundItem.WhereFound = FoundItem.WhereFoundType.AttachmentContent;
																foundItem.TextAround = $"{pt.FileName} >> {getContentAround(att_content, searchPos)}";
																addFoundItem(foundItem);
																bFound = true;
																// The first attachment with a hit wins, and the body
																// is then not searched.
																break; // zatím jen jedno a ne všude
															};

															// Only attachments that were read without a hit are
															// counted, because the break above skips this line.
															attachments_count++;
														}

													} // text/unknow
												}
											}

											attachments_total_time = attachments_total_time + (DateTime.Now - start_att);
										}
										catch (Exception ex)
										{
											RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "Searching#444", ex.Message);
										}
									}



									// advanced search : D) Body of the item
									if (!(bFound) && isSearched(strEmailBodyText, out searchPos))
									{
										foundItem.WhereFound = FoundItem.WhereFoundType.Body;
										foundItem.TextAround = getContentAround(strEmailBodyText, searchPos);
										addFoundItem(foundItem);
										continue;
									}


								}
							}
							catch (Exception exNoMsg)
							{
								// nic, není to mail..
								RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "Searching#1023", exNoMsg.Message);
							}
						}

					}

				}
			}
			catch (Exception ex)
			{
				// Any exception outside the per-mail handler ends the whole run, but the
				// statistics and the final status update still run.
				Gui.FormMessageBox.ShowMe(null, "Error", ex.Message, true);
			}


			// write debugger output
			writeDebug("".PadRight(40, '='));

			TimeSpan dts_1 = DateTime.Now - dt_start;
			writeDebug("=== SEARCH STATISTICS: {0} emails, {1} errors, {2} attachments", emails_total, errors_count, attachments_count);
			writeDebug("=== TimeTotal: {0:0.00} sec, TimeAtts: {1:0.00} sec", dts_1.TotalSeconds, attachments_total_time.TotalSeconds);
			if (attachments_count > 0)
				writeDebug("=== Time per attachnemt: {0:0.00} ms", attachments_total_time.TotalMilliseconds / attachments_count);
			writeDebug("".PadRight(40, '='));
			
			// check aborting process; a pause asked for while the last mail was searched finds the
			// search already done (is_searching still set), so it ends as well
			if (this.NowStatus != SearchStatus.Paused || is_searching)
			{
				// Reached after a finished run or a cancel, and also when a pause came too late to
				// stop the loop. Progress texts and percentage are cleared.
				this.NowStatus =  SearchStatus.None;
				updateProgresTexts("", "");
				GetProgressPerc = 0;
				updateProgress();
			}

		} // searching

		private void writeDebug(string text, params object[] vars)
		{
			// The text is formatted only when vars are given, so a text with braces and no vars
			// stays as it is.
			if (vars.Length > 0)
				text = string.Format(text, vars);
		}

		private string getContentAround(string text, int pos)
		{
			// Takes SetSearch_FoundTextLength characters of context on each side of pos and wraps
			// the result in "... ".
			string val = NLTexts.GetNearText(text, pos, SetSearch_FoundTextLength, SetSearch_FoundTextLength);
			return $"... {val} ...";
		}

		/// <summary>
		/// Returns whether the text matches under the current mode, case and diacritics settings.
		/// It puts the position of the hit in pos, or -1 when there is none.
		/// </summary>
		private bool isSearched(string text, out int pos)
		{
			pos = -1;

			if (string.IsNullOrEmpty(text))
				return false;

			// The text is converted the same way as searching_text was in
			// PrepareObjectsForSearching, so both are compared in the same form.
			if (!SetSearch_UseDiacritic)
				text = NLDiacritics.ToCestina(text);

			StringComparison cmp = StringComparison.Ordinal; // case sensitive
			if (!SetSearch_CaseSensitive)
				cmp = StringComparison.OrdinalIgnoreCase; // case insensitive

			// Search:
			// A) exact match

			if (SetSearch_SearchMode == SearchModes.Exact)
			{
				// pozice
				pos = text.IndexOf(searching_text, cmp);
				// An empty searching_text is found at position 0 in any non-empty text.
				if (pos != -1)
					return true;
				else
					return false;
			}

			// B) several words
			if (cache_searched_words == null || cache_text != searching_text)
			{
				// Splits on single spaces and drops empty tokens. Example: "red  car" gives
				// ["red", "car"].
				string[] tokens = searching_text.Split(' ');
				RenroLor.ListString ls = new RenroLor.ListString();
				foreach (string t in tokens)
				{
					string t1 = t.Trim();
					if (!string.IsNullOrEmpty(t1))
						ls.Add(t1);
				}

				cache_searched_words = ls.ToArray();
				cache_text = searching_text;
			}

			int found_count = 0;
			int found_min = -1;

			// pos ends up at the position of the first word, in query order, that occurs, not the
			// smallest position. Example: words [beta, alpha] in "alpha beta" give pos 6.
			for (int i = 0; i < cache_searched_words.Length; i++)
			{
				// pozice
				pos = text.IndexOf(cache_searched_words[i], cmp);
				if (pos != -1)
				{
					if (found_min < 0)
						found_min = pos;

					found_count++;
				}
			}

			pos = found_min;

			// With no words at all, found_count 0 equals Length 0, so And mode returns true while
			// Or returns false.
			if (SetSearch_SearchMode == SearchModes.And)
				return found_count == cache_searched_words.Length;

			if (SetSearch_SearchMode == SearchModes.Or)
			{
				// musí být platné jen jen jedno, ne všechna slova!
				return found_count > 0; // alespoň jedno slovo je v textu
			}

			// Reached only for a SearchModes value that is neither And nor Or.
			return false;
		}

		// přidat nalezenou položku, v editoru se aktualizuje Čas a LabelCount
		private void addFoundItem(Searching.FoundItem item)
		{
			if (item == null)
				return;

			// Adds the item to the list before raising OnEmailFound, so a handler already sees it
			// in GetFoundItems.
			foundItems.Add(item);

			OnEmailFound?.Invoke(item, new EventArgs());
		}

		private MimePart loadMimePartFromRdoAttachment(RDOAttachment rdo_att)
		{
			if (rdo_att == null)
				return null;

			// The attachment's whole content is read into memory.
			byte[] att_data = (byte[])rdo_att.AsArray;

			// The attachment bytes are the file itself: they become an attachment part typed by
			// the file name's extension.
			var eml = new MimePart(ContentType.Parse(MimeTypes.GetMimeType(rdo_att.FileName)));
			// The MimeContent uses MimeKit's default encoding, which is why Searching takes these
			// bytes without decoding them.
			eml.Content = new MimeContent(new System.IO.MemoryStream(att_data));
			eml.ContentDisposition = new ContentDisposition(ContentDisposition.Attachment);
			eml.FileName = rdo_att.FileName;

			return eml;
		}

		private bool isRealAttachment(MimePart mp)
		{
			if (mp == null)
				return false;

			if (!mp.IsAttachment)
				return false;

			// Parts that carry a Content-Id are left out, along with parts not marked as
			// attachments.
			if (!string.IsNullOrEmpty(mp.ContentId))
				return false;

			return true;

		}

		#region attachment contents

		/// <summary> creates unique name of a temporary file </summary>
		private string getUniFilename(string file, string ext, int hashCode)
		{
			// Candidate names have the form file-hash.ext in the temp folder. hashCode goes up on
			// each attempt, so the names differ even within one clock tick. The result is empty
			// only when there is no temp folder.
			string temp_folder = RenroLor.myRenroLor.GetInstance().GetTempFolder("ols");
			string filename = "";
			if (!string.IsNullOrEmpty(temp_folder))
			{
				string hash = "";
				for (int attempt = 0; attempt < 1000; attempt++)
				{
					hashCode++;
					hash = RenroLor.Lib.CreateMD5Hash(string.Format("{0}+{1}", DateTime.Now.GetHashCode(), hashCode));
					filename = string.Format("{0}-{1}.{2}", file, hash, ext);
					filename = System.IO.Path.Combine(temp_folder, filename);
					if (!System.IO.File.Exists(filename))
						break;
				}
			}

			if (string.IsNullOrEmpty(filename))
				RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "getUniFilename#57", "cannot create temp file: {0},{1}", file, ext);

			return filename;
		}

		/// <summary> reads text of the .doc document by MS Word </summary>
		private string getContent_OfficeWord(MimePart mimePart, byte[] att_data)
		{
			if (att_data == null)
				return null;

			// The Office readers need a file on disk. An empty temp name gives "", and the caller
			// then falls back to the raw bytes.
			string filename = getUniFilename("temp", "doc", att_data.GetHashCode());
			if (string.IsNullOrEmpty(filename))
				return "";

			StringBuilder sb = new StringBuilder();
			try
			{
				if (app_word == null)
					app_word = new Microsoft.Office.Interop.Word.Application();

				var fs = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write);
				fs.Write(att_data, 0, att_data.Length);
				fs.Close();
				fs.Dispose();

				// Opened read-only and hidden, without conversion prompts or a recent-files entry.
				Microsoft.Office.Interop.Word.Document doc = app_word.Documents.Open(filename, ConfirmConversions: false, ReadOnly: true, AddToRecentFiles: false, Visible: false);

				string text = null;
				// Each paragraph is trimmed and followed by a space. A paragraph whose text throws
				// when read is left out.
				foreach (Microsoft.Office.Interop.Word.Paragraph paragraph in doc.Paragraphs)
				{
					try
					{
						text = paragraph.Range.Text;
					}
					catch (Exception)
					{
						text = null;
					}

					if (!string.IsNullOrEmpty(text))
					{
						sb.Append(text.Trim());
						sb.Append(" ");
					}
				}

				((Microsoft.Office.Interop.Word._Document)doc).Close();
			}
			catch (Exception ex)
			{
				RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "getContent_OfficeWord#83", ex.Message);
			}

			// The temp file is deleted whether or not reading succeeded.
			try
			{
				System.IO.File.Delete(filename);
			}
			catch (Exception ex)
			{
				RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "getContent_OfficeWord#84", ex.Message);
			}

			// Output keeps its letter case, like every format reader: isSearched applies the case setting.
			return sb.ToString();
		}

		/// <summary> reads text of the .xls document by MS Excel </summary>
		private string getContent_OfficeExcel(byte[] att_data)
		{
			if (att_data == null)
				return null;

			StringBuilder sb = new StringBuilder();
			string filename = getUniFilename("temp", "xls", att_data.GetHashCode());
			if (string.IsNullOrEmpty(filename))
				return "";

			try
			{
				// A single Excel instance is created on first use and reused. The workbook is
				// opened read-only and every used cell of every sheet is read.
				if (app_excel == null)
					app_excel = new Xl.Application();

				var fs = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write);
				fs.Write(att_data, 0, att_data.Length);
				fs.Close();
				fs.Dispose();

				Xl.Workbook workbook = app_excel.Workbooks.Open(filename, ReadOnly: true);

				foreach (Xl.Worksheet sheet in workbook.Worksheets)
				{
					// Reads every cell in each sheet's used range. Each value goes through
					// NLConvs.PString and is added trimmed, followed by a space.
					foreach (Xl.Range cell in sheet.UsedRange)
					{
						string text = NLConvs.PString(cell[Type.Missing]);
						if (!string.IsNullOrEmpty(text))
						{
							sb.Append(text.Trim());
							sb.Append(" ");
						}
					}
				}

				// The workbook is closed without saving. The Excel instance stays open for the
				// next .xls.
				workbook.Close(false);
			}
			catch (Exception ex)
			{
				RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "getContent_OfficeExcel#83", ex.Message);
			}

			try
			{
				System.IO.File.Delete(filename);
			}
			catch (Exception ex)
			{
				RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "getContent_OfficeExcel#84", ex.Message);
			}

			return sb.ToString();
		}

		private static string getParagraphText(XElement e)
		{
			// The namespace is taken from the element itself, so transitional and strict documents
			// both work. Only w:t under direct w:r children is joined.
			XNamespace w = e.Name.Namespace;
			return LocalExtensions.StringConcatenate(e.Elements(w + "r").Elements(w + "t"), element => (string)element);
		}

		/// <summary> reads text of the .docx document </summary>
		private string getContent_OfficeOpenedXml(byte[] data)
		{
			// Defaults to the transitional namespace. It is switched to strict only when the
			// strict relationship is found.
			XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
			XDocument xDoc = null;
			var stream = new System.IO.MemoryStream(data);
			try
			{
				using (Pa.Package package = Pa.Package.Open(stream))
				{
					// The main document part is found through the package-level officeDocument
					// relationship rather than a fixed path.
					Pa.PackageRelationship docRelationship = package.GetRelationshipsByType("http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument").FirstOrDefault();
					if (docRelationship == null)
					{
						// strict Open XML
						docRelationship = package.GetRelationshipsByType("http://purl.oclc.org/ooxml/officeDocument/relationships/officeDocument").FirstOrDefault();
						if (docRelationship != null)
							w = "http://purl.oclc.org/ooxml/wordprocessingml/main";
					}

					if (docRelationship != null)
					{
						// The relationship target is resolved against the package root to get the
						// part's URI.
						Uri documentUri = Pa.PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), docRelationship.TargetUri);
						xDoc = XDocument.Load(XmlReader.Create(package.GetPart(documentUri).GetStream()));
					}
				}
			}
			catch (Exception ex)
			{
				RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "getContent_OfficeOpenedXml#173", "ex={0}", ex.Message);
			}
			stream.Dispose();

			// Returns "" when the package could not be read or had no main document.
			if (xDoc == null)
				return "";

			StringBuilder sb = new StringBuilder();
			try
			{
				// Takes every w:p under the body, including paragraphs inside tables.
				var paragraphs =
					from para in xDoc.Root.Element(w + "body").Descendants(w + "p")
					let styleNode = para.Elements(w + "pPr").Elements(w + "pStyle").FirstOrDefault()
					select new { ParagraphNode = para };

				foreach (var p in paragraphs)
				{
					sb.Append(getParagraphText(p.ParagraphNode).Trim());
					sb.Append(" ");
				}
			}
			catch (Exception ex)
			{
				RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "getContent_OfficeOpenedXml#236", "ex={0}", ex.Message);
			}

			return sb.ToString();
		}

		/// <summary> reads shared strings of the .xlsx document </summary>
		private string getContent_ExcelOpenedXml(byte[] data)
		{
			StringBuilder sb = new StringBuilder();
			var stream = new System.IO.MemoryStream(data);
			try
			{
				using (Pa.Package package = Pa.Package.Open(stream))
				{
					foreach (Pa.PackagePart part in package.GetParts())
					{
						// Only the shared strings part is read, so numbers and formulas stored
						// directly in cells are not included. The part's XML is turned into text
						// by stripping the tags.
						if (part.Uri.OriginalString.Contains("sharedStrings.xml"))
						{
							string text = XDocument.Load(XmlReader.Create(part.GetStream())).Root.ToString();
							text = NLTexts.RemoveHtmlTags(text).Replace("\r", "").Replace("\n", " ").Trim();
							sb.Append(text);
							sb.Append(" ");
						}
					}
				}
			}
			catch (Exception ex)
			{
				RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "getContent_ExcelOpenedXml#312", "ex={0}", ex.Message);
			}

			return sb.ToString();
		}

		/// <summary> reads slides of the .pptx/.ppsx document </summary>
		private string getContent_PptxPpsxOpenedXml(byte[] data)
		{
			StringBuilder sb = new StringBuilder();
			var stream = new System.IO.MemoryStream(data);
			try
			{
				using (Pa.Package package = Pa.Package.Open(stream))
				{
					foreach (Pa.PackagePart part in package.GetParts())
					{
						// Matches the slide XML parts. Each slide is read as XML with its tags
						// stripped.
						if (part.Uri.OriginalString.Contains("/slides/slide"))
						{
							// A slide that fails to load is left out silently, and the rest are
							// still read.
							try
							{
								string text = XDocument.Load(XmlReader.Create(part.GetStream())).Root.ToString();
								text = NLTexts.RemoveHtmlTags(text).Replace("\r", "").Replace("\n", " ").Trim();
								sb.Append(text);
								sb.Append(" ");
							}
							catch
							{
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "getContent_ExcelOpenedXml#312", "ex={0}", ex.Message);
			}

			return sb.ToString();
		}

		/// <summary> reads text of the .ppt/.pps document by MS PowerPoint </summary>
		private string getContent_PptPpsOpenedXml(byte[] att_data)
		{
			if (att_data == null)
				return null;

			StringBuilder sb = new StringBuilder();
			// Both .ppt and .pps data are written with a .pps extension.
			string filename = getUniFilename("temp", "pps", att_data.GetHashCode());
			if (string.IsNullOrEmpty(filename))
				return "";

			try
			{
				if (app_powerpoint == null)
					app_powerpoint = new Microsoft.Office.Interop.PowerPoint.Application();

				var fs = new System.IO.FileStream(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write);
				fs.Write(att_data, 0, att_data.Length);
				fs.Close();
				fs.Dispose();

				// Opened read-only, not as untitled, and with no window.
				Microsoft.Office.Interop.PowerPoint.Presentation presentation = app_powerpoint.Presentations.Open(filename,
					Microsoft.Office.Core.MsoTriState.msoTrue, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);

				foreach (Microsoft.Office.Interop.PowerPoint.Slide slide in presentation.Slides)
				{
					foreach (Microsoft.Office.Interop.PowerPoint.Shape shape in slide.Shapes)
					{
						// Only shapes that have a text frame holding text are read. The text is
						// appended with a trailing space.
						if (shape.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
						{
							Microsoft.Office.Interop.PowerPoint.TextFrame textFrame = shape.TextFrame;
							if (textFrame.HasText == Microsoft.Office.Core.MsoTriState.msoTrue)
							{
								Microsoft.Office.Interop.PowerPoint.TextRange textRange = textFrame.TextRange;
								if (textRange != null && !string.IsNullOrEmpty(textRange.Text))
								{
									sb.Append(textRange.Text);
									sb.Append(" ");
								}
							}
						}
					}
				}

				presentation.Close();
			}
			catch (Exception ex)
			{
				RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "getContent_PptPpsOpenedXml#477", ex.Message);
			}

			try
			{
				System.IO.File.Delete(filename);
			}
			catch (Exception ex)
			{
				RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "getContent_PptPpsOpenedXml#485", ex.Message);
			}

			return sb.ToString();
		}

		/// <summary> reads text of the .odt/.ods document </summary>
		private string getContent_OdtOds(byte[] data)
		{
			StringBuilder sb = new StringBuilder();
			var stream = new System.IO.MemoryStream(data);
			try
			{
				// The OpenDocument file is read as a zip, and every entry whose name contains
				// content.xml, ignoring case, is used.
				ZipArchive archive = new ZipArchive(stream);
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					if (entry != null)
					{
						try
						{
							if (entry.FullName.IndexOf("content.xml", StringComparison.OrdinalIgnoreCase) != -1)
							{
								string text = XDocument.Load(XmlReader.Create(entry.Open())).Root.ToString();
								// Tags are stripped, line breaks become spaces, and runs of spaces
								// are collapsed.
								text = NLTexts.RemoveHtmlTags(text).Replace("\r", " ").Replace("\n", " ").Trim();
								text = NLTexts.RemoveMultiSpaces(text, 1, true);
								sb.Append(text);
								sb.Append(" ");
							}
						}
						catch (Exception ex)
						{
							RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "getContent_OdtOds#525", "ex={0}", ex.Message);
						}
					}
				}
			}
			catch (Exception ex)
			{
				RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "getContent_OdtOds#576", "ex={0}", ex.Message);
			}

			return sb.ToString();
		}

		/// <summary> loads PDF library from the installation folder </summary>
		private bool loadPdfLibrary()
		{
			try
			{
				// The DLL is loaded from the install folder, and its types and methods are looked
				// up by name.
				string dll_path = System.IO.Path.Combine(RenroLor.WellemexRegistry.GetInstallPath(), "itextsharp.dll");
				pdf_dll = Assembly.LoadFile(dll_path);
				pdfReader_type = pdf_dll.GetType("iTextSharp.text.pdf.PdfReader");
				pdfTextExtractor_type = pdf_dll.GetType("iTextSharp.text.pdf.parser.PdfTextExtractor");
				simpleTextExtractionStrategy_type = pdf_dll.GetType("iTextSharp.text.pdf.parser.SimpleTextExtractionStrategy");
				numberOfPages_method = pdfReader_type.GetMethod("get_NumberOfPages");
				// Picks the GetTextFromPage overload that takes a PdfReader, a page number and the
				// strategy type.
				getTextFromPage_method = pdfTextExtractor_type.GetMethod("GetTextFromPage", new Type[] { pdfReader_type, typeof(int), simpleTextExtractionStrategy_type });
			}
			catch (Exception ex)
			{
				RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "loadPdfLibrary#41", "ex={0}", ex.Message);
				pdf_dll_failed = true;
				return false;
			}

			return true;
		}

		/// <summary> reads text of the PDF document </summary>
		private string getContent_Pdf(byte[] data)
		{
			// After one failed load, every later PDF returns "" at once, and the caller then
			// searches its raw bytes.
			if (pdf_dll_failed)
				return "";

			// The library is loaded lazily on the first PDF.
			if (pdf_dll == null && !loadPdfLibrary())
				return "";

			StringBuilder sb = new StringBuilder();
			try
			{
				// The reader is built from the byte array. Pages are 1-based, and the static
				// GetTextFromPage is called with a null target. Each page's text is followed by a
				// line break.
				object reader = Activator.CreateInstance(pdfReader_type, new object[] { data });
				int pages = (int)numberOfPages_method.Invoke(reader, new object[0]);
				object strategy = Activator.CreateInstance(simpleTextExtractionStrategy_type);
				for (int page = 1; page <= pages; page++)
				{
					string text = (string)getTextFromPage_method.Invoke(null, new object[] { reader, page, strategy });
					sb.Append(text);
					sb.AppendLine();
				}
			}
			catch (Exception ex)
			{
				RenroLor.Log.WriteLog(RenroLor.Log.LogLevel.Error, "getContent_Pdf#68", "ex={0}", ex.Message);
			}

			// Like the other readers, the PDF text keeps its letter case.
			return sb.ToString();
		}

		#endregion

		/// <summary>
		/// The numbers are only labels inside Searching. PlainText has no reader, so it always uses
		/// the raw-bytes fallback.
		/// </summary>
		private enum AttachmentTypes
		{
			None = 0,
			PlainText = 1,
			Pdf = 10,
			Docx = 20,
			Doc = 30, 
			Xlsx = 40,
			Xls = 50,
			PptxPpsx = 60,
			PptPps = 61,
			OdsOdt = 70
		}



	}
}
