namespace MelroNix.Searching
{
    using System;

    /// <summary>
    /// One search hit: the mail it is in, where the text was found and the text around it.
    /// </summary>
    public class FoundItem
    {
        public enum WhereFoundType { Subject, AttachmentName, AttachmentContent, Body }

        public bool IsEncrypted { get; set; }
        public bool IsWellemexEmail { get; set; }
        public bool IsSearchable { get; set; }
        public string InFolder { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string EmailEntryId { get; set; }
        public string Subject { get; set; }
        public string TextAround { get; set; }
        public string DestroyableId { get; set; }
        public DateTime TimeReceived { get; set; }
        public int EmailError { get; set; }
        public string[] AttFiles { get; set; }
        public WhereFoundType WhereFound { get; set; }

        /// <summary>A mail that could not be decrypted or searched.</summary>
        public bool IsAnyError { get { return EmailError != 0 || !IsSearchable; } }
        public bool IsDestroyableEmail { get { return !String.IsNullOrEmpty(DestroyableId); } }
        public int GetNumberOfAttachments { get { return AttFiles == null ? 0 : AttFiles.Length; } }
    }
}
