namespace MelroNix
{
    using System;

    /// <summary>
    /// Turns a received encrypted mail into its decrypted view. Not written yet: decrypting
    /// fails, and OpenEncryptedMail shows its decrypt error.
    /// </summary>
    internal class MailConvert
    {
        private readonly Microsoft.Office.Interop.Outlook.MailItem mail;

        internal MailConvert(Microsoft.Office.Interop.Outlook.MailItem mail)
        {
            this.mail = mail;
        }

        internal void MailItemDecrypt(OpenedMailItem opened)
        {
            throw new NotImplementedException("MailConvert.MailItemDecrypt");
        }
    }
}
