using System.Collections.Generic;
using Org.BouncyCastle.Pkcs;

namespace RenroLor
{
    /// <summary>
    /// Represents the status of the restore token operation
    /// </summary>
    public class RestoreInfo
    {
        /// <summary>
        /// Contains the total amount of certificates to restore
        /// </summary>
        public int Total = 0;
        /// <summary>
        /// Contains the total amount of restored certificates
        /// </summary>
        public int Restored = 0;
        /// <summary>
        /// Contains a collection representing the downloaded certificates information
        /// </summary>
        public List<RestoreInfoCert> Certs = new List<RestoreInfoCert>();
    }

    /// <summary>
    /// Contains a certificate extracted from the token
    /// </summary>
    public class RestoreInfoCert
    {
        /// <summary>
        /// The certificate serial number
        /// </summary>
        public string Serial;

        /// <summary>
        /// The certificate email
        /// </summary>
        public string Email;

        /// <summary>
        /// The error level of the restore process
        /// </summary>
        public TokenError ErrCode;

        /// <summary>
        /// The error message (if any)
        /// </summary>
        public string Message;

        /// <summary>
        /// The certificate file raw data (if ErrCode=0)
        /// </summary>
        public string Data;


        /// <summary>
        /// Leaves every field null and ErrCode at the enum's zero value.
        /// </summary>
        public RestoreInfoCert(){}

        /// <summary>
        /// ErrCode and Message are not set here, so ErrCode keeps the enum's zero value until the
        /// caller assigns it.
        /// </summary>
        public RestoreInfoCert(string email, string serial, string data)
        {
            Email = email;
            Serial = serial;
            Data = data;
        }
    }
}
