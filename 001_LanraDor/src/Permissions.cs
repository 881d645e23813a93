using System;
using System.Collections.Generic;

namespace LanraDor
{
    public class Permissions
    {
        /// <summary>
        /// Values are passed as ints to IsPerm, so existing numbers must stay fixed.
        /// </summary>
        public enum Functions
        {
            // Never change an enum item value, only new enum item may be added to the end of list
            NOT_DEFINED = 0, //% {bool} Unknown function, is never allowed
            EMAILS = 1, //% {bool} Allow to send/receive e-mails
            TEN_S_MESSAGE = 2, //% {bool} Allow to send/receive 10-symbol messages
            EMAIL_PREFERENCES = 3, //% {bool} Allow to define outgoing e-mail properties (and coding // =false => NoEncrypt, NoSign, NoDeny must be allowed for each recipient)
            EMAIL_PREF_DENIABLE = 4, //% {bool} Allow to define NoDeny e-mail preference (can be enabled only in case EMAIL_PREFERENCES is enabled)
            EMAIL_DESTROY = 5, //% {bool} Allow to define DestroyOnRead e-mail preference (can be enabled only in case EMAIL_PREFERENCES is enabled)
        }

        
        public static bool IsPerm(Functions func)
        {
            return myTalkeyLib.GetInstance().IsPerm((int)func);
        }

    }

    [Serializable]
    public class MsgRecipientStruct
    {
        public string CertificateHash { get; set; }
        public byte[] Key { get; set; }
        public byte[] IV { get; set; }

        public MsgRecipientStruct()
        {
        }
    }

    [Serializable]
    public class EmailRecipientStructs : List<MsgRecipientStruct>
    {
        public EmailRecipientStructs()
        {
        }
    }

    [Serializable]
    public class MsgStruct
    {
        internal const int VERSION1_DEFAULT = 1;
        public EmailRecipientStructs recipients = new EmailRecipientStructs();

        /// <summary>
        /// New instances carry 3; VERSION1_DEFAULT is a separate constant and is not applied here.
        /// </summary>
        public int Version = 3;
        public TypeMsgStruct TypeMsg = TypeMsgStruct.MSG_10_SYMBOLS;
        public byte[] Message { get; set; }
        public byte[] Signature { get; set; }
        public string TimeKeyId { get; set; }
        public string Prefs { get; set; }

        public EmailRecipientStructs GetRecipients()
        {
            return recipients;
        }

        public void RecipientAdd(MsgRecipientStruct recipient)
        {
            recipients.Add(recipient);
        }

        /// <summary>
        /// Sets the first character of Prefs to '1'; a null or empty Prefs becomes "1", and the
        /// remaining characters are kept.
        /// </summary>
        public void SetNoReply()
        {
            if (string.IsNullOrEmpty(Prefs))
            {
                Prefs = " ";
            }

            char[] chs = Prefs.ToCharArray();
            chs[0] = '1';
            Prefs = new string(chs);
        }

        /// <summary>
        /// Produces XML bytes from XmlSerializer, base64-encoded on request; Deserialize tells the
        /// two forms apart by the leading "&lt;?".
        /// </summary>
        public byte[] Serialize(bool use_base64_encoding = false)
        {
            byte[] data = null;
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(this.GetType());
                serializer.Serialize(stream, this);
                data = stream.ToArray();
            }

            if (use_base64_encoding)
                data = Lib.BytesToBase64(data);

            return data;
        }

        public static MsgStruct Deserialize(byte[] bytes)
        {
            MsgStruct result = null;
            // Needs at least 3 bytes because the format check reads bytes 0 and 1.
            if (bytes == null || bytes.Length < 3)
            {
                TalkeyException.ThrowMe("MsgStruct:Deserialize#92: empty array");
            }

            // Anything that does not start with "<?" is taken to be base64, so raw XML without a
            // declaration would be base64-decoded.
            bool is_xml_base64_encoded = !(bytes[0] == (byte)'<' && bytes[1] == (byte)'?');
            if (is_xml_base64_encoded)
                bytes = Lib.BytesFromBase64(bytes);

            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(bytes))
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(MsgStruct));
                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                // Prohibits DTDs and removes the resolver so the input cannot pull in external
                // entities or documents.
                settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream, settings))
                {
                    result = (MsgStruct)serializer.Deserialize(reader);
                }

            }



            return result;
        }
    }
}
