namespace MelroNix
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    public partial class OpenedMailItem
    {
        /// <summary>
        /// Subscribes the mail's item events to the handlers of this item, once.
        /// </summary>
        internal void registerMailEvents()
        {
            // events_inited keeps the handlers from being added twice. With no Mail nothing is
            // subscribed and the flag stays false.
            if (events_inited || Mail == null)
                return;
            // The item events are taken from the ItemEvents_10_Event interface of the same object.
            Outlook.ItemEvents_10_Event events = Mail;
            events.Open += Mail_Open;
            events.Write += Mail_Write;
            events.BeforeDelete += Mail_BeforeDelete;
            events.PropertyChange += Mail_PropertyChange;
            events.BeforeAutoSave += Mail_BeforeAutoSave;
            events.BeforeCheckNames += Mail_BeforeCheckNames;
            events.AttachmentRead += Mail_AttachmentRead;
            events.BeforeAttachmentRead += Mail_BeforeAttachmentRead;
            events.BeforeAttachmentPreview += Mail_BeforeAttachmentPreview;
            events.BeforeAttachmentSave += Mail_BeforeAttachmentSave;
            events_inited = true;
        }

        /// <summary>
        /// Removes exactly the handlers added in registerMailEvents. Keep both lists in step, or a
        /// handler stays attached.
        /// </summary>
        internal void unregisterMailEvents()
        {
            // Does nothing if nothing was registered or Mail is null. Afterwards
            // registerMailEvents can subscribe again.
            if (!events_inited || Mail == null)
                return;
            Outlook.ItemEvents_10_Event events = Mail;
            events.Open -= Mail_Open;
            events.Write -= Mail_Write;
            events.BeforeDelete -= Mail_BeforeDelete;
            events.PropertyChange -= Mail_PropertyChange;
            events.BeforeAutoSave -= Mail_BeforeAutoSave;
            events.BeforeCheckNames -= Mail_BeforeCheckNames;
            events.AttachmentRead -= Mail_AttachmentRead;
            events.BeforeAttachmentRead -= Mail_BeforeAttachmentRead;
            events.BeforeAttachmentPreview -= Mail_BeforeAttachmentPreview;
            events.BeforeAttachmentSave -= Mail_BeforeAttachmentSave;
            events_inited = false;
        }
    }
}
