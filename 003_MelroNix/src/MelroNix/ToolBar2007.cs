/*
 * Builds and maintains a classic Office command bar on an Outlook explorer with encrypt, invite,
 * search, help and about buttons. It fills their captions, pictures, tips and enabled state from
 * RibbonStatus for the selected mail. The OutlookManager mail-selected event drives updateToolbar,
 * which skips repeats of the same entry ID. Each refresh writes "button|entryId" into a button's
 * Tag, and the click handlers read that Tag back to find the OpenedMailItem to act on. The bar's
 * place is kept as an "X~Y~Position~RowIndex" string: it is restored from the registry after the
 * bar is built, captured by SaveNowPosition and written by SaveToolbarPosition, so the capture
 * must run before the save. Images become COM IPictureDisp objects through a nested helper that
 * caches them by image Tag.
 */
using System;
using Microsoft.Office.Core;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using System.Drawing;
using System.Collections.Generic;
using stdole;
using MelroNix.Properties;

namespace MelroNix
{
	class ToolBar2007: IDisposable
	{
		/// <summary>This class wraps the CommandBarButton.Picture/Mask conversion from System.Drawing.Image to IPictureDisp.</summary>
		public sealed class IPictureDispImage : AxHost
		{
			/// <summary>
			/// Never instantiated. The class derives from AxHost only to reach its protected static
			/// GetIPictureDispFromPicture, and the null class ID just satisfies the base
			/// constructor.
			/// </summary>
			private IPictureDispImage(): base(null)
			{

			}

			/// <summary>
			/// Created on first use and keyed by the string form of the image Tag, so only images
			/// carrying a distinct Tag are cached.
			/// </summary>
			private static Dictionary<string, IPictureDisp> cached_images;

			/// <summary>Mono has no COM pictures (AxHost throws there): the button then keeps none.</summary>
			private static IPictureDisp toPictureDisp(Image image)
			{
				try { return (IPictureDisp)GetIPictureDispFromPicture(image); }
				catch (NotImplementedException) { return null; }
			}

			public static IPictureDisp GetImage(Image image)
			{
				if (cached_images == null)
				{
					cached_images = new Dictionary<string, IPictureDisp>();
				}
				string key = RenroLor.Lib.GetString(image.Tag, "");
				if (cached_images.ContainsKey(key))
				{
					return cached_images[key];
				}

				IPictureDisp item = toPictureDisp(image);
				// An empty key is never stored, so untagged images are converted again on every
				// call. A null result from toPictureDisp is stored like any other.
				if (!String.IsNullOrEmpty(key))
				{
					cached_images.Add(key, item);
				}
				return item;
			}

			private static Dictionary<string, IPictureDisp> cached_masks;

			public static IPictureDisp GetMask(Image image)
			{
				if (cached_masks == null)
				{
					cached_masks = new Dictionary<string, IPictureDisp>();
				}
				string key = RenroLor.Lib.GetString(image.Tag, "");
				if (cached_masks.ContainsKey(key))
				{
					return cached_masks[key];
				}

				// create mask
				Bitmap new_image = new Bitmap(image.Width, image.Height);
				// The cast requires the image to be a Bitmap; any other Image type throws here.
				Bitmap old_image = (Bitmap)image;
				Graphics gr = Graphics.FromImage(new_image);
				// Builds a same-size two-colour mask pixel by pixel. Fully transparent pixels
				// (alpha 0) become white, and every other pixel, even a half-transparent one,
				// becomes black.
				for (int x = 0; x < new_image.Width; x++)
				{
					for (int y = 0; y < new_image.Height; y++)
					{
						Color c = old_image.GetPixel(x, y);
						if (c.A == 0)
						{
							c = Color.White;
						}
						else
						{
							c = Color.Black;
						}
						new_image.SetPixel(x, y, c);
					}
				}
				IPictureDisp item = toPictureDisp(new_image);
				if (!String.IsNullOrEmpty(key))
				{
					cached_masks.Add(key, item);
				}
				new_image.Dispose();
				return item;
			}
		    
		}

		internal static ToolBar2007 MyInstance;

		Microsoft.Office.Interop.Outlook.Explorer explorer;

		OpenedMailItem openedMailItem;

		CommandBar myWellemexToolBar;

		CommandBarButton but_encrypt;

		CommandBarButton but_about;

		CommandBarButton but_search;

		CommandBarButton but_invite;

		internal struct Toolbar2007Position {
			internal System.Drawing.Point Location;
			internal MsoBarPosition Position;
			internal int RowIndex;
			internal Toolbar2007Position(string data) {
				// A struct constructor must assign every field before returning, so all four
				// fields and Use get defaults before parsing starts.
				Use = false;
				Location = System.Drawing.Point.Empty;
				Position = MsoBarPosition.msoBarTop;
				this.RowIndex = 0;
				if (!String.IsNullOrEmpty(data)) {
					try {
						// For example, "10~20~1~0" gives Location (10, 20), Position
						// (MsoBarPosition)1 and RowIndex 0. With fewer than four parts the
						// indexing throws, the exception is caught, and Use stays false, though
						// fields already read keep their new values.
						string[] splitted = data.Split('~');
						Location.X = RenroLor.Lib.GetInt(splitted[0], 0);
						Location.Y = RenroLor.Lib.GetInt(splitted[1], 0);
						Position = (MsoBarPosition)RenroLor.Lib.GetInt(splitted[2], 0);
						RowIndex = RenroLor.Lib.GetInt(splitted[3], 0);
						Use = true;
					}
					catch {
						Use = false;
					}
				}
			}

			internal bool Use;

			public override string ToString()
			{
				return string.Format("{0}~{1}~{2}~{3}", this.Location.X, this.Location.Y, (int)Position, RowIndex);
			}
		}

		Toolbar2007Position tlb_position;

		///<summary>Saves control location</summary>
		///<returns>True when toolbar is found, else False</returns>
		internal bool SaveToolbarPosition()
		{
			if (myWellemexToolBar == null)
			{
				return false;
			}		
			// Writes tlb_position as held, not the bar's live place, so SaveNowPosition must run
			// first to capture it.
			RenroLor.WellemexRegistry.SavePlugin2007Position(tlb_position.ToString());
			return true;
		}

		internal void SaveNowPosition()
		{
			try
			{
				tlb_position.Location.X = myWellemexToolBar.Left;
				tlb_position.Location.Y = myWellemexToolBar.Top;
				tlb_position.Position = myWellemexToolBar.Position;
				tlb_position.RowIndex = myWellemexToolBar.RowIndex;
			}
			catch { }
		}

		private void restoreToolbarPosition()
		{
			if (myWellemexToolBar == null)
			{
				return;
			}		
			try
			{
				string data = RenroLor.WellemexRegistry.LoadPlugin2007Position();
				tlb_position = new Toolbar2007Position(data);
				// Only a fully parsed string is applied. Otherwise the bar keeps the top position
				// it was created with.
				if (tlb_position.Use)
				{
					myWellemexToolBar.Position = tlb_position.Position;
					myWellemexToolBar.Left = tlb_position.Location.X;
					myWellemexToolBar.Top = tlb_position.Location.Y;
					myWellemexToolBar.RowIndex = tlb_position.RowIndex;
				}
			}
			catch(System.Exception ex)
			{
				string pos = ex.Message;
			}
		}

		private OpenedMailItem getOpenedMailItem(object tag)
		{
			// The result is also stored in openedMailItem. A Tag without an entry ID returns
			// whatever that field already holds.
			string entryId = getEntryIdFromTag(tag);
			if (!String.IsNullOrEmpty(entryId))
			{
				openedMailItem = OpenedMailItems.GetInstance().GetOpenedMail(entryId);
			}
			return openedMailItem;
		}

		internal void UpdateToolbar(OpenedMailItem opened)
		{
			updateToolbar(opened);
		}
		internal void ResetToolBarStatus()
		{
			last_opened_entryid = null;
			openedMailItem = null;
		}

		private string getEntryId(OpenedMailItem opened)
		{
			if (opened == null)
			{
				return String.Empty;
			}
			return opened.GetID;
		}

		private string createTag(string button, string entryId)
		{
			return string.Format("{0}|{1}", button, entryId);
		}

		private string getEntryIdFromTag(object tag)
		{
			if (tag == null)
			{
				return String.Empty;
			}
			string temp = tag.ToString();
			// Returns the part after the first "|": "but_search|ABC" gives "ABC". A tag without
			// "|" is returned whole, and a null tag gives an empty string.
			int pos = temp.IndexOf("|");
			if (pos == -1)
			{
				return temp;
			}
			temp = temp.Remove(0, pos + 1);
			return temp;
		}


		string last_opened_entryid = null;

		private void updateToolbar(OpenedMailItem opened)
		{
			openedMailItem = opened;
			// The same entry id as last time skips the refresh. A null item always refreshes and
			// clears last_opened_entryid, so the next mail refreshes even when it is the same one.
			if (opened != null)
			{
				if (opened.GetID == last_opened_entryid)
				{
					return; // same opened Email
				}
				else
				{
					last_opened_entryid = opened.GetID;
				}
			}
			else
			{
				last_opened_entryid = null;
			}

			// last_opened_entryid is updated before this try, so if the refresh throws, the same
			// item is not refreshed again until another item or null is passed.
			try
			{
				Bitmap bmp = null;
				string entryId = getEntryId(opened);

				if (but_encrypt != null)
				{
					but_encrypt.Caption = RibbonStatus.Get_EncryptButton_GetText(opened, true, true);
					bmp = RibbonStatus.Get_EncryptButton_GetImage(opened, true);
					but_encrypt.Picture = IPictureDispImage.GetImage(bmp);
					but_encrypt.Mask = IPictureDispImage.GetMask(bmp);
					but_encrypt.TooltipText = RibbonStatus.Get_EncryptButton_GetSuperTip(opened, true);
					but_encrypt.Enabled = RibbonStatus.Get_EncryptButton_GetEnabled(opened, true);
					but_encrypt.Tag = createTag("but_encrypt", entryId);
				}
				if (but_invite != null)
				{
					but_invite.Caption = RibbonStatus.Get_InviteButton_GetText(opened);
					bmp = RibbonStatus.Get_InviteButton_GetImage(opened);
					but_invite.Picture = IPictureDispImage.GetImage(bmp);
					but_invite.Mask = IPictureDispImage.GetMask(bmp);
					but_invite.TooltipText = RibbonStatus.Get_InviteButton_GetSuperTip(opened);
					but_invite.Tag = createTag("but_invite", entryId);
					but_invite.Enabled = RibbonStatus.Get_InviteButton_GetEnabled();
				}
				if (but_search != null)
				{
					but_search.Caption = RibbonStatus.Get_SearchButton_GetText(opened);
					bmp = RibbonStatus.Get_SearchButton_GetImage(opened);
					but_search.Picture = IPictureDispImage.GetImage(bmp);
					but_search.Mask = IPictureDispImage.GetMask(bmp);
					but_search.TooltipText = RibbonStatus.Get_SearchButton_GetSuperTip(opened);
					but_search.Tag = createTag("but_search", entryId);
					but_search.Enabled = RibbonStatus.Get_SearchButton_GetEnabled();
				}
				if (but_about != null)
				{
					but_about.Caption = RibbonStatus.Get_AboutButton_GetText(opened);
					bmp = RibbonStatus.Get_AboutButton_GetImage(opened);
					but_about.Picture = IPictureDispImage.GetImage(bmp);
					but_about.Mask = IPictureDispImage.GetMask(bmp);
					but_about.TooltipText = RibbonStatus.Get_AboutButton_GetSuperTip(opened);
					but_about.Tag = createTag("but_about", entryId);
					but_about.Enabled = true;
				}
			}
			catch (System.Exception ex) {
				RenroLor.myRenroLor.GetInstance().LogWrite("Toolbar2007:UpdateToolbar#161", ex);
			}
		}

		void but_encrypt_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			// Each handler acts on the item recorded in the clicked button's Tag when it was last
			// refreshed, not on a fresh lookup of the selection.
			RibbonStatus.Make_EncryptButton_OnAction(getOpenedMailItem(Ctrl.Tag), true);
		}

		void but_about_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			RibbonStatus.Make_AboutButton_OnAction(getOpenedMailItem(Ctrl.Tag));
		}
		void but_help_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			RibbonStatus.HelpButton_OnAction(null);
		}
		void but_invite_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			RibbonStatus.Make_InviteButton_OnAction(getOpenedMailItem(Ctrl.Tag));
		}
		void but_search_Click(CommandBarButton Ctrl, ref bool CancelDefault)
		{
			RibbonStatus.Make_SearchButton_OnAction(getOpenedMailItem(Ctrl.Tag));
		}
		
		/// <summary>
		/// Builds the temporary toolbar of the explorer with its buttons, restores its saved
		/// position and updates the buttons whenever the selected mail changes.
		/// </summary>
		internal ToolBar2007(Microsoft.Office.Interop.Outlook.Explorer explorer)
		{
			this.explorer = explorer;
			MyInstance = this;
			try
			{
				myWellemexToolBar = explorer.CommandBars.Add(RenroLor.Constants.AppTitle, MsoBarPosition.msoBarTop, false, true);
				but_encrypt = addButton(but_encrypt_Click);
				but_invite = addButton(but_invite_Click);
				but_search = addButton(but_search_Click);
				// The help button is not kept in a field. Its caption is set once here, and
				// updateToolbar never changes it.
				addButton(but_help_Click).Caption = RibbonStatus.HelpButton_GetText(null);
				but_about = addButton(but_about_Click);
				myWellemexToolBar.Enabled = true;
				myWellemexToolBar.Visible = true;
				restoreToolbarPosition();
				OutlookManager.GetInstance.OnMailSelected += outlookManager_OnMailSelected;
				// Fills the buttons for the no-mail state. Because last_opened_entryid stays null,
				// the first selected mail always refreshes.
				updateToolbar(null);
			}
			catch (System.Exception ex)
			{
				RenroLor.myRenroLor.GetInstance().LogWrite("Toolbar2007:ToolBar2007", ex);
			}
		}

		private CommandBarButton addButton(_CommandBarButtonEvents_ClickEventHandler click)
		{
			CommandBarButton button = (CommandBarButton)myWellemexToolBar.Controls.Add(Temporary: true);
			button.Click += click;
			return button;
		}

		void outlookManager_OnMailSelected(object sender, EventArgs e)
		{
			// Any sender that is not a MailItem shows the no-mail state.
			MailItem mail = sender as MailItem;
			UpdateToolbar(mail == null ? null : OpenedMailItems.GetInstance().GetOpenedMail(mail));
		}

		public void Dispose()
		{
		}
	}
}
