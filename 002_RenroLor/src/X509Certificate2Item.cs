using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace RenroLor
{
    /// <summary>
    /// Class represented a x509 certificate using x509 standart 
    /// </summary>
    public class X509Certificate2Item : IComparable<X509Certificate2Item>
    {
        /// <summary>
        /// Check if cerificate exists
        /// </summary>
        /// <param name="cert">Cerificate to check</param>
        /// <returns>true when certificate is not null and exists</returns>
        public static bool CheckCert(X509Certificate2Item cert)
        {
            // Treats null and an item without a certificate the same way.
            return (cert != null) && cert.Exists;
        }

        /// <summary>
        /// Gets email from certificate
        /// </summary>
        public string Email
        {
            get { return email; }
        }
  
        /// <summary>
        /// Stays empty when there is no certificate or no e-mail name.
        /// </summary>
        private string email = string.Empty;

        /// <summary>
        /// Gets serial number of certificate
        /// </summary>
        public string SerialNumber
        {
            get
            {
                if (certObj == null)
                    return string.Empty;
                return certObj.SerialNumber;
            }
        }

        /// <summary>
        /// Gets raw data of certificate in binary
        /// </summary>
        public byte[] RawData
        {
            get
            {
                if (certObj == null)
                    return null;
                return certObj.RawData;
            }
        }

        /// <summary>
        /// Internal object of envelop class
        /// </summary>
        public X509Certificate2 GetCertificate
        {
            get { return certObj; }
        }
        /// <summary>
        /// Gets if certificate exists
        /// </summary>
        public bool Exists
        {
            get { return certObj != null; }
        }

        /// <summary>
        /// Gets date of expiration
        /// </summary>
        public DateTime NotAfter
        {
            get
            {
                if (certObj == null)
                    return DateTime.MinValue;
                return certObj.NotAfter;
            }
        }

        /// <summary>
        /// Gets date when certificate starts to be valid
        /// </summary>
        public DateTime NotBefore
        {
            get
            {
                if (certObj == null)
                    return DateTime.MinValue;
                return certObj.NotBefore;
            }
        }

        public bool IsEmail(string email)
        {
            // Case-insensitive, unlike FindByEmail and GetByEmail in the list, which compare with
            // ==.
            return string.Equals(Email, email, StringComparison.OrdinalIgnoreCase);
        }

        private X509Certificate2 certObj = null;
        /// <summary>
        /// Constructor of class
        /// </summary>
        /// <param name="cert">Certificate to parse</param>
        public X509Certificate2Item(X509Certificate2 cert)
        {
            this.certObj = cert;
            initialize();
        }

        /// <summary>
        /// Overloaded constructor for class to generate class from raw certificate data
        /// </summary>
        /// <param name="pem">Certificate raw data in binary</param>
        public X509Certificate2Item(byte[] pem)
        {
            // Throws CryptographicException for data that is not a certificate; the item then is
            // never created.
            this.certObj = new X509Certificate2(pem);
            initialize();
        }

        private void initialize()
        {
            if (certObj == null)
                return;
            // The e-mail comes from the subject's e-mail name, normalised by Lib.GetEmail.
            email = Lib.GetEmail(certObj.GetNameInfo(X509NameType.EmailName, false));
        }

        /// <summary>
        /// Gets reamining valid time for certificate in days
        /// </summary>
        /// <returns>Remaining time for certificate in days</returns>
        public int RemainingDays()
        {
            if (certObj == null)
                return 0;
            // Truncates toward zero: 1.9 days left gives 1, and an expired certificate gives a
            // negative number.
            return (int)((certObj.NotAfter - DateTime.Now).TotalDays);
        }

        /// <summary>
        /// Gets if certificate is trial certificate 
        /// </summary>
        /// <returns>true if certificate is trial</returns>
        public bool IsTrial()
        {
            if (certObj == null)
                return false;
            // Any certificate valid for 31 whole days or fewer counts as trial; 32 days or more
            // counts as full.
            return ((certObj.NotAfter - certObj.NotBefore).Days > 31) ? false : true;
        }

        /// <summary>
        /// Gets if certificate is expired and is invalid now
        /// </summary>
        /// <returns>true when the date of expiration (not after) has passed</returns>
        public bool IsExpired()
        {
            if (certObj == null)
                return false;
            // Local time is compared with NotAfter, which X509Certificate2 also reports in local
            // time.
            return (DateTime.Now > certObj.NotAfter) ? true : false;
        }

        /// <summary>
        /// Gets if certifiacte before end of validtiy (1 month) and needs to be renewed
        /// </summary>
        /// <returns>true when certioficate needs to be renewed</returns>
        public bool BeforeValidityEnd()
        {
            // A full certificate with under 30 days left, including one already expired, needs
            // renewal; trial certificates never do.
            return (!IsTrial() && RemainingDays() < 30);
        }

        public int CompareTo(X509Certificate2Item other)
        {
            // Throws if other is null; the comparison is culture-sensitive and case-sensitive, and
            // sorts by e-mail only.
            return string.Compare(email, other.email);
        }
    }

}
