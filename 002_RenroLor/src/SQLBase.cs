using System;

namespace RenroLor
{
    /// <summary>
    /// Immutable record of a downloaded certificate. The PEM array is stored and returned by
    /// reference, so callers can change its contents.
    /// </summary>
    public class SqlCertificate
    {
        private readonly string serialNumber;
        private readonly string emailAddress;
        private readonly DateTime expires;
        private readonly DateTime downloaded;
        private readonly byte[] pem;

        /// <summary>
        /// Create object of SqlCertificate
        /// </summary>
        /// <param name="pem">PEM certificate as byte array (unencrypted)</param>
        /// <param name="serialNumber">Serial number of certificate as HEX string</param>
        /// <param name="emailAddress">Target e-mail address for this certificate</param>
        /// <param name="expires">DateTime when certificate expires</param>
        /// <param name="downloaded">DateTime when certificate was downloaded from server</param>
        public SqlCertificate(byte[] pem, string serialNumber,
            string emailAddress, DateTime expires,
            DateTime downloaded)
        {
            this.pem = pem;
            this.serialNumber = serialNumber;
            this.emailAddress = emailAddress;
            this.expires = expires;
            this.downloaded = downloaded;
        }

        /// <summary>
        /// Serial number of this certificate
        /// </summary>
        public string SerialNumber
        {
            get { return serialNumber; }
        }

        /// <summary>
        /// Date of expiration for this certificate
        /// </summary>
        public DateTime Expires
        {
            get { return expires; }
        }

        /// <summary>
        /// Date of download this certificate for DB storage
        /// </summary>
        public DateTime Downloaded
        {
            get { return downloaded; }
        }

        /// <summary>
        /// E-mail address for this certificate
        /// </summary>
        public string EmailAddress
        {
            get { return emailAddress; }
        }

        /// <summary>
        /// PEM certificate as Byte array (unencrypted)
        /// </summary>
        public byte[] PEM
        {
            get { return pem; }
        }
    }

    /// <summary>
    /// Immutable record of a PFX key blob with its certificate metadata. The data array is shared
    /// with the caller rather than copied.
    /// </summary>
    public class SqlKeys
    {
        private readonly string serialNumber;
        private readonly string emailAddress;
        private readonly DateTime expires;
        private readonly byte[] data;

        /// <summary>
        /// Create object of SqlKeys
        /// </summary>
        /// <param name="data">PFX keys as byte array (unencrypted)</param>
        /// <param name="serialNumber">Serial number of certificate as HEX string</param>
        /// <param name="emailAddress">Target e-mail address for this certificate</param>
        /// <param name="expires">DateTime when certificate expires</param>
        public SqlKeys(byte[] data, string serialNumber, string emailAddress, DateTime expires)
        {
            this.data = data;
            this.serialNumber = serialNumber;
            this.emailAddress = emailAddress;
            this.expires = expires;
        }

        /// <summary>
        /// Serial Number for particular certificate
        /// </summary>
        public string SerialNumber
        {
            get { return serialNumber; }
        }

        /// <summary>
        /// Date of expiration for key
        /// </summary>
        public DateTime Expires
        {
            get { return expires; }
        }

        /// <summary>
        /// E-mail address for certificate
        /// </summary>
        public string EmailAddress
        {
            get { return emailAddress; }
        }

        /// <summary>
        /// PFX as byte array (unencrypted)
        /// </summary>
        public byte[] Data
        {
            get { return data; }
        }
    }
}
