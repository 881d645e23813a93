/*
 * Message container that serializes to XML, optionally wrapped in Base64, and reads either form
 * back. MsgStruct carries the payload, signature and preferences plus a list of MsgRecipientStruct
 * entries, each pairing a certificate hash with a key and IV. Both directions use XmlSerializer,
 * so the public properties and fields are what gets written.
 */
using System;
using LanraDor;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace RenroLor
{
    [Serializable]
    public class MsgRecipientStruct
    {
        public string CertificateHash     { get; set; }
        public byte[] Key                 { get; set; }
        public byte[] IV                  { get; set; }
    }

    [Serializable]
    public class EmailRecipientStructs : List<MsgRecipientStruct> { }

    [Serializable]
    public class MsgStruct
    {
        public byte[]   Message                 { get; set; }
        public byte[]   Signature               { get; set; }
        public string   TimeKeyId               { get; set; }
        public string   Prefs                   { get; set; }

        /// <summary>
        /// Returns the live list, not a copy, so changes made through it change the message.
        /// </summary>
        public EmailRecipientStructs GetRecipients()
        {
            return recipients;
        }


        public void RecipientAdd(MsgRecipientStruct recipient)
        {
           recipients.Add(recipient);
        }

        /// <summary>
        /// Sets the first character of Prefs to '1' and keeps the rest; null or empty Prefs becomes
        /// "1".
        /// </summary>
        public void SetNoReply()
        {
            if (string.IsNullOrEmpty(Prefs)) { Prefs = " "; }
            char[] cs = Prefs.ToCharArray();
            cs[0] = '1';
            Prefs = new string(cs);
        }


        public byte[] Serialize(bool use_base64_encoding = false)
        {
            byte[] bytes = null;
            using (MemoryStream stream = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(GetType());
                serializer.Serialize(stream, this);
                // ToArray copies only the written XML, not the rest of the internal buffer.
                bytes = stream.ToArray();
            }

            if (use_base64_encoding)
            {
                bytes = Lib.BytesToBase64(bytes);
            }

            return bytes;
        }

        public static MsgStruct Deserialize(byte[] bytes)
        {
            MsgStruct ms = null;

            // Null or fewer than 3 bytes throws a WellemexException, which also logs the message.
            if (bytes == null || bytes.Length < 3) 
            { 
                WellemexException.ThrowMe("MsgStruct:Deserialize#92: empty array", null); 
            }

            // Raw XML starts with "<?"; anything else is taken as Base64 text from Serialize(true)
            // and decoded first, and malformed Base64 throws.
            if (bytes[0] == '<' && bytes[1] == '?')
            {
                // start of XML header, nothing to do
            }
            else // not a XML header -> it is base 64
            {
                bytes = Lib.BytesFromBase64(bytes);
            }
                        
            using (MemoryStream stream = new MemoryStream(bytes))
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MsgStruct));
                ms = (MsgStruct)serializer.Deserialize(reader);
            }

            return ms;
        }

        internal const int VERSION1_DEFAULT = 1;
        public EmailRecipientStructs recipients = new EmailRecipientStructs();
        /// <summary>
        /// New objects start at 3, and XmlSerializer keeps that value when a document has no
        /// Version element.
        /// </summary>
        public int Version = 3;
        public TypeMsgStruct TypeMsg;
    }
} //ns
