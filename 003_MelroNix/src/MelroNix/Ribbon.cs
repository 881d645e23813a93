/*
 * Serves Outlook's ribbon through the Office ribbon extensibility interface. Office asks
 * GetCustomUI for the ribbon XML, hands its IRibbonUI to Ribbon_Load, and then calls the public
 * callbacks by name to fetch labels, images, tips and states and to report clicks. Nearly every
 * callback forwards the control unchanged to RibbonStatus. The signature button instead works from
 * verifySignatureMsg, which SignButton_getVisible refreshes from the opened item. After an encrypt
 * or destroy action the stored IRibbonUI is invalidated, so Office queries the callbacks again and
 * shows the new state.
 */
using System;
using Microsoft.Office.Tools.Ribbon;
using System.Drawing;
using MelroNix.Properties;
using RenroLor;
using Microsoft.Office.Core;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace MelroNix
{
	/// <summary>
	/// COM visibility lets Office reach the callback methods through late binding. Without it the
	/// ribbon could not call them.
	/// </summary>
	[ComVisible(true)]
	public class Ribbon : Microsoft.Office.Core.IRibbonExtensibility
	{

		/// <summary>
		/// Stays null until Office calls Ribbon_Load, and Invalidate does nothing until then.
		/// </summary>
		Microsoft.Office.Core.IRibbonUI ribbon = null;

		public Ribbon()
		{
		}

		public string GetCustomUI(string ribbonID)
		{
			return RibbonResource.GetRibbonXml(ribbonID);
		}

		//内部用
		string EncryptButton_Text(IRibbonControl control)
		{
			return RibbonStatus.EncryptButton_GetText(control);
		}


		public Bitmap EncryptButton_getImage(IRibbonControl control)
		{			
			return RibbonStatus.EncryptButton_GetImage(control);
		}
		public bool EncryptButton_getPressed(IRibbonControl control)
		{
			return RibbonStatus.EncryptButton_GetPressed( control);
		}

		public bool EncryptButton_getEnabled(IRibbonControl control)
		{
			return RibbonStatus.EncryptButton_GetEnabled(control);
		}

		/// <summary>
		/// Office passes the new toggle state in pressed. Invalidate afterwards makes the ribbon
		/// query this button and every other control again, so labels, images and pressed state
		/// follow the action.
		/// </summary>
		public void EncryptButton_onAction(IRibbonControl control, bool pressed) {
			RibbonStatus.EncryptButton_OnAction(control, pressed);
			Invalidate();
		}

		public string EncryptButton_getLabel(IRibbonControl control)
		{
			return EncryptButton_Text(control);
		}
		public string EncryptButton_getScreentip(IRibbonControl control)
		{
			return EncryptButton_Text(control);
		}
		public string EncryptButton_getSupertip(IRibbonControl control)
		{
			return RibbonStatus.EncryptButton_GetSuperTip(control);
		}

		public Bitmap SignButton_getImage(IRibbonControl control) {
			return Resources.sign;
		}

		/// <summary>
		/// Holds the last signature result written by SignButton_getVisible. The label, screentip
		/// and enabled callbacks read it as it was left, so they describe whichever item getVisible
		/// handled most recently. A message starting with OK counts as a valid signature.
		/// </summary>
		string verifySignatureMsg = "";

		bool verifySignatureLoaded = false;

		public string SignButton_getLabel(IRibbonControl control)
		{
			if (verifySignatureMsg.StartsWith("OK"))
			{
				return Langs.GetQtText("Digitally signed");
			}
			else
			{
				return Langs.GetQtText("Invalid signature");
			}
		}

		public string SignButton_getScreentip(IRibbonControl control)
		{
			// The tip detail is everything from the first space on, space included. For the
			// message "OK xyz", pos is 2 and Substring(2) gives " xyz".
			int pos = verifySignatureMsg.IndexOf(" ");
			if (verifySignatureMsg.StartsWith("OK"))
			{
				return Langs.GetQtText("$digitally_signed_tooltip", verifySignatureMsg.Substring(pos));
			}
			else
			{
				return Langs.GetQtText("$invalid_signature_tooltip", verifySignatureMsg.Substring(pos));
			}
		}

		public string SignButton_getSupertip(IRibbonControl control)
		{
			return "";
		}

		/// <summary>
		/// An invalid signature still shows the button when getVisible allows it, but disabled.
		/// </summary>
		public bool SignButton_getEnabled(IRibbonControl control) {
			return verifySignatureMsg.StartsWith("OK");
		}

		/// <summary>
		/// Visible only for an opened secured item with a non-empty message. When no original entry
		/// id is found, or the original is no longer followed, the message is empty.
		/// </summary>
		public bool SignButton_getVisible(IRibbonControl control)
		{
			OpenedMailItem item = OpenedMailItem.CreateFrom(control, false);
			if (item.IsOpenedSecured) {
				// The item in this window is looked up by its own ID to find the entry ID of the
				// item it came from. The verification message is kept on that original's
				// OpenedMailItem.
				string itemOriginalEntryId = OpenedMailItems.GetInstance().GetOrigEntryID(item.GetID);
				// Cleared before the lookup, so a message from another item never carries over
				// when no original is found.
				verifySignatureMsg = "";
				if (!string.IsNullOrEmpty(itemOriginalEntryId)) {
					OpenedMailItem openedItem = OpenedMailItems.GetInstance().GetOpenedMail(itemOriginalEntryId);
					if (openedItem != null)
						verifySignatureMsg = openedItem.VerifySignatureMsg;
				}	
				return !string.IsNullOrEmpty(verifySignatureMsg);
			}
			// Items that are not opened secured hide the button and leave verifySignatureMsg as it
			// was.
			return false;
			
		}

		public string InviteButton_getLabel(IRibbonControl control)
		{
			return RibbonStatus.InviteButton_GetText(control);
		}

		public Bitmap InviteButton_getImage(IRibbonControl control)
		{
			return RibbonStatus.InviteButton_GetImage(control);
		}

		public void InviteButton_onAction(IRibbonControl control)
		{
			RibbonStatus.InviteButton_OnAction(control);
		}

		public bool InviteButton_getVisible(IRibbonControl control)
		{
			return RibbonStatus.InviteButton_GetVisible(control);
		}

		public string InviteButton_getSupertip(IRibbonControl control)
		{
			return RibbonStatus.InviteButton_GetSuperTip(control);
		}

		public bool InviteButton_getEnabled(IRibbonControl control)
		{
			return RibbonStatus.InviteButton_GetEnabled(control);
		}

		public string HelpdeskButton_getLabel(IRibbonControl control)
		{
			return RibbonStatus.HelpButton_GetText(control);
		}

		public Bitmap HelpdeskButton_getImage(IRibbonControl control)
		{
			return RibbonStatus.HelpButton_GetImage(control);
		}

		public void HelpdeskButton_onAction(IRibbonControl control)
		{
			RibbonStatus.HelpButton_OnAction(control);
		}

		public string AboutButton_getLabel(IRibbonControl control)
		{
			return RibbonStatus.AboutButton_GetText(control);
		}

		public string AboutButton_getText(IRibbonControl control)
		{
			return RibbonStatus.AboutButton_GetSuperTip(control);
		}

		public Bitmap AboutButton_getImage(IRibbonControl control)
		{
			return RibbonStatus.AboutButton_GetImage(control);
		}

		public bool AboutButton_getVisible(IRibbonControl control)
		{
			return RibbonStatus.AboutButton_GetVisible(control);
		}

		public void AboutButton_onAction(IRibbonControl control)
		{
			RibbonStatus.AboutButton_OnAction(control);
		}

		public string SettingButton_getLabel(IRibbonControl control)
		{
			return RibbonStatus.SettingButton_GetText(control);
		}

		public string SettingButton_getText(IRibbonControl control)
		{
			return RibbonStatus.SettingButton_GetSuperTip(control);
		}

		public System.Drawing.Bitmap SettingButton_getImage(IRibbonControl control)
		{
			return RibbonStatus.SettingButton_GetImage(control);
		}

		public void SettingButton_onAction(IRibbonControl control)
		{
			RibbonStatus.SettingButton_OnAction(control);
		}

		public bool SettingButton_getEnabled(IRibbonControl control)
		{
			// Settings need the EMAIL_PREFERENCES permission and otherwise follow the same enabled
			// rule as the encrypt button.
			if (Permissions.IsPerm(Permissions.Functions.EMAIL_PREFERENCES) == false)
			{
				return false;
			}
			return RibbonStatus.EncryptButton_GetEnabled(control);
		}

		public Bitmap SearchButton_getImage(IRibbonControl control)
		{
			return RibbonStatus.SearchButton_GetImage(control);
		}

		public string SearchButton_getLabel(IRibbonControl control)
		{
			return RibbonStatus.SearchButton_GetText(control);
		}

		public string SearchButton_getSuperTip(IRibbonControl control)
		{
			return RibbonStatus.SearchButton_GetSuperTip(control);
		}

		public void SearchButton_onAction(IRibbonControl control)
		{
			RibbonStatus.SearchButton_OnAction(control);
		}

		public bool SearchButton_getEnabled(IRibbonControl control)
		{
			return RibbonStatus.SearchButton_GetEnabled(control);
		}

		public bool DestroyButton_getVisible(IRibbonControl control)
		{
			return RibbonStatus.DestroyButton_GetVisible(control);
		}

		//内部用
		string DestroyButton_Text(IRibbonControl control)
		{
			return RibbonStatus.DestroyButton_GetText(control);
		}



		public Bitmap DestroyButton_getImage(IRibbonControl control)
		{
			return RibbonStatus.DestroyButton_GetImage(control);
		}
		public bool DestroyButton_getPressed(IRibbonControl control)
		{
			return RibbonStatus.DestroyButton_GetPressed(control);
		}

		public bool DestroyButton_getEnabled(IRibbonControl control)
		{
			return RibbonStatus.DestroyButton_GetEnabled(control);
		}

		public void DestroyButton_onAction(IRibbonControl control)
		{
			RibbonStatus.DestroyButton_OnAction(control);
			Invalidate();
		}

		public string DestroyButton_getLabel(IRibbonControl control)
		{
			return DestroyButton_Text(control);
		}
		public string DestroyButton_getSupertip(IRibbonControl control)
		{
			return RibbonStatus.DestroyButton_GetSuperTip(control);
		}

		/// <summary>
		/// Called before Ribbon_Load, this returns without effect, because no IRibbonUI is held
		/// yet.
		/// </summary>
		public void Invalidate()
		{
			if (ribbon == null)
			{
				return;
			}
			ribbon.Invalidate();
		}
		public void Ribbon_Load(Microsoft.Office.Core.IRibbonUI ribbonUI)
		{
			ribbon = ribbonUI;
		}

		/// <summary>
		/// The respond group is hidden only for an opened secured item marked NoReply, and every
		/// other item shows it. The parameter is the control, and here it shadows the ribbon field
		/// of the same name.
		/// </summary>
		public bool GroupRespond_visible(IRibbonControl ribbon)
		{
			OpenedMailItem item = OpenedMailItem.CreateFrom(ribbon, false);
			if (item.IsOpenedSecured)
			{
				if(item.NoReply){
					return false;
				}
			}
			return true;
		}
	}
}
