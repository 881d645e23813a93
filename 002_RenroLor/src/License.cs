/*
 * Holds the license state: edition number, license key, token serial and optional expiry.
 * VerifyKey checks a key with the web service and adopts the edition it reports. PairKeyWithToken
 * fetches a license bound to the token's serial, stores it on the token and passes it to Load.
 * Load accepts the literal FREE or a Base64 string whose RSA signature and token serial must both
 * check out.
 */
using System;
using System.IO;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto;

namespace RenroLor
{
    public class License
    {
        /// <summary>
        /// Edition codes as parsed from licenses; 0 means no license, which IsValid reports as
        /// invalid.
        /// </summary>
        private const int EDITION_FREE = 1;
        private const int EDITION_SW = 2;
        private const int EDITION_WELLEMEX = 3;
        private const int EDITION_VIP = 4;

        public string LicenseKey { get; private set; }
        private string serialNumber;
        public DateTime? ValidTo { get; private set; }

        /// <summary>
        /// PEM-encoded RSA public key that verifyLicense uses to check license signatures.
        /// </summary>
        const string publicKey =
        "-----BEGIN PUBLIC KEY-----\n" +
        "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA3KJ/uRP9NWVqBZ9Fwelp\n" +
        "J08VoQ5U4rqbv/KftZhfc7i3uPxEvbR9E+9EdXjxPE9/tg4RSS6OyWWJidBbyzRc\n" +
        "g/bITY7/z5ms2hmKn/DvTCo4p2/AMxDxEmQ3uwjYELGwCm+Zv6MzF+1lzC5Rpnmi\n" +
        "0YNnZyr3rWXJvK0hPvux3OpFNDrnx7n6Oko1FncwYH2ltnWF5AqCcsb3A1RUEKqA\n" +
        "UukYiUu+JJEviBD1D3U0rzeSouQQpsNKfP7Ah6GuA9ykoG6c2XWsiI2v2CBmxYXx\n" +
        "RJMH/43XHQfZgE7nmetyeMK3YHvw6Kh6g82I84thBP2ai4LO0lmLpFUGbyfCgAoP\n" +
        "zQIDAQAB\n" +
        "-----END PUBLIC KEY-----";

        const char separator = '|';

        private int edition = 0;

        public License()
        {
            Clear();
        }

        public int VerifyKey(String licenseKey)
        {
            // Null or empty input returns 0 with no web request and no state change; spaces are
            // removed everywhere, not only at the ends.
            if (string.IsNullOrEmpty(licenseKey)) return 0;
            licenseKey = licenseKey.Replace(" ", "").Trim();

            SSLValidator.OverrideValidation();

            JsonDictionary ret = WebConnect.VerifyLicense(licenseKey, null);

            int ed = 0;
            // A missing or non-numeric edition parses as 0. Only a positive value replaces the
            // state, so a rejected key returns whatever edition was already held, not necessarily
            // 0.
            int.TryParse(JsonParser.ParseElement(ret,"edition"), out ed);
            if (ed > 0)
            {
                edition = ed;
                LicenseKey = licenseKey;
            }
            return edition;
        }


        public int PairKeyWithToken(String licenseKey)
        {
            SSLValidator.OverrideValidation();

            // The serial is read with background init disabled and sent with the key; Load later
            // requires this same serial in field 3.
            string sn = Token.GetInstance(useBackgroundInit: false, loadDriver: true).SerialNumber;

            JsonDictionary ret = WebConnect.VerifyLicense(licenseKey, sn);

            string license = JsonParser.ParseElement(ret,"license");
            // The license string is saved on the token before Load validates it, so an invalid
            // license is still stored.
            saveLicense(license);
            Load(license,sn);
            return edition;
        }


        public bool IsEditionFree()
        {
            return edition == EDITION_FREE;
        }

        public bool IsEditionSw()
        {
            return edition == EDITION_SW;
        }

        public bool IsEditionWellemex()
        {
            return edition == EDITION_WELLEMEX;
        }

        public bool IsEditionVip()
        {
            return edition == EDITION_VIP;
        }

        public bool IsForMultiEncrypt()
        {
            return (IsEditionSw() || IsEditionWellemex() || IsEditionVip());
        }

        /// <summary>
        /// Always true, so Load always tries to read the expiry field.
        /// </summary>
        public bool IsForMail()
        {
            return true;
        }

        public bool IsValid()
        {
            return edition > 0;
        }

        public int GetEdition()
        {
            return edition;
        }

        private void saveLicense(string licenseStr)
        {
            Token.GetInstance(true,true).SaveLicense(licenseStr);
        }

        public void Clear()
        {
            edition = 0;
            LicenseKey = "";
            serialNumber = "";
            ValidTo = null;
        }

        //version|edition|licensekey|SN|date
        // 1  | 2 | 55-55-55-55 | FA11DD | 20110709
        public void Load(string licenseStr, string tokenSerialNumber)
        {
            // FREE sets the free edition without signature or serial checks and leaves ValidTo as
            // it was.
            if (licenseStr == "FREE")
            {
                edition = EDITION_FREE;
                serialNumber = "";
                LicenseKey = "";
                return;
            }
            // State is cleared before parsing so any failure below leaves edition 0; ValidTo is
            // not cleared.
            edition = 0;
            LicenseKey = "";
            serialNumber = "";
            try
            {
                string decrypted = Lib.StringFromBase64(licenseStr);
                if (string.IsNullOrEmpty(licenseStr)) return;
                // Fields are signature|edition|key|serial|date. The signed data is fields 1 to 3,
                // plus field 4 when there are exactly five, rejoined with '|'. For "S|2|K|AB12|D",
                // the bytes of "2|K|AB12|D" are checked against Base64-decoded S.
                string[] fields = decrypted.Split(separator);
                if (fields.Length < 4)
                {
                    Log.Write("License.loadLicense#118:bad format", LogErrorLevel.Unknown, (Exception)null);
                    return;
                }
                String lic = fields[1] + "|" + fields[2] + "|" + fields[3];
                if (fields.Length == 5)
                {
                    lic += "|" + fields[4];
                }
                byte[] licBytes = Lib.StringToByte(lic);
                if (verifyLicense(licBytes, Convert.FromBase64String(fields[0])))
                {
                    // The serial comparison ignores case; on a match the edition comes from field
                    // 1, and a non-numeric value gives 0.
                    if (tokenSerialNumber.Equals(fields[3],StringComparison.OrdinalIgnoreCase))
                    {
                        int.TryParse(fields[1], out edition);
                        LicenseKey = fields[2];
                        serialNumber = fields[3];
                        if (IsForMail())
                        {
                            try
                            {
                                // Expiry is the yyyyMMdd date in field 4 plus one year; a missing
                                // or unparsable date is logged and ValidTo keeps its previous
                                // value while the edition stays set.
                                ValidTo = DateTime.ParseExact(fields[4], "yyyyMMdd", null).AddYears(1);
                            }
                            catch (Exception e)
                            {
                                Log.Write("License.loadLicense#174", LogErrorLevel.CriticalError, e);
                            }
                        }
                    }
                    else
                    {
                        Log.Write("License.loadLicense#141:bad serial number", LogErrorLevel.Unknown, (Exception)null);
                    }
                }
                else
                {
                    Log.Write("License.loadLicense#127:verify failed", LogErrorLevel.Unknown, (Exception)null);
                    
                }
            }
            catch (Exception e)
            {
                Log.Write("License.loadLicense#133", LogErrorLevel.CriticalError, e);
            }
        }

        /// <summary>
        /// Verifies a SHA-1 RSA signature over data with the embedded public key; Init(false, ...)
        /// selects verification. Any exception, such as a malformed key or signature, is logged and
        /// yields false.
        /// </summary>
        private bool verifyLicense(byte[] data, byte[] signature)
        {
            //version|edition|licenseKey|serial|0

            bool ret = false;
            try
            {
                ISigner rsa = SignerUtilities.GetSigner("SHA1WithRSAEncryption");
                StreamReader tr = new StreamReader(Lib.StringToStream(publicKey));
                PemReader pp = new PemReader(tr);
                RsaKeyParameters oo = (RsaKeyParameters)pp.ReadObject();
                tr.Dispose();
                rsa.Init(false, oo);

                rsa.BlockUpdate(data, 0, data.Length);
                ret = rsa.VerifySignature(signature);

            }
            catch (Exception e)
            {
                Log.Write("License.verifyLicense#140", LogErrorLevel.CriticalError, e);
            }
            return ret;
        }
    }
}
