using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Web;
using System.Diagnostics;
using System.Text;

namespace RenroLor
{
    /// <summary>
    /// All calls post form-encoded data to one REST base address and return the parsed JSON, or
    /// null when no body came back; callers must handle a null result.
    /// </summary>
    public class WebConnect
    {
        private const string authUser = "<AUTH_USER>";
        private const string authPassword = "<AUTH_PASSWORD>";

        /// <summary>
        /// Shared by every request in the process, so cookies set by one call (for example a
        /// session) are sent with all later calls.
        /// </summary>
        protected static CookieContainer container = new CookieContainer();

        /// <summary>
        /// Method sends request to HTTP server and returns Json from the response
        /// </summary>
        /// <param name="uri">URI to the server</param>
        /// <param name="postdata">Post data</param>
        /// <param name="method">HTTP method (GET / POST)</param>
        /// <returns>Json from server (in response)</returns>
        private static string GetResponseJson(string uri, string postdata, string method = "POST")
        {
            HttpWebRequest httpWReq = (HttpWebRequest)WebRequest.Create(uri);
            // Attaching the shared container here lets earlier responses' cookies travel with this
            // request.
            httpWReq.CookieContainer = container;

            httpWReq.Method = method;
            httpWReq.KeepAlive = true;
            httpWReq.ContentType = "application/x-www-form-urlencoded";
            httpWReq.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)";

            NetworkCredential networkCredential = new NetworkCredential(authUser, authPassword);
            httpWReq.Credentials = networkCredential;
            // Sends the basic credentials with the first request instead of waiting for a 401
            // challenge, saving a round trip per call.
            httpWReq.PreAuthenticate = true;

            UTF8Encoding encoding = new UTF8Encoding();
            // The body is always written, even for an empty string, so GET would still try to open
            // a request stream; every caller here passes POST.
            byte[] postDataBytes = encoding.GetBytes(postdata);

            // Must be set before the request stream is opened; it counts bytes, not characters, so
            // non-ASCII input makes it longer than the string.
            httpWReq.ContentLength = postDataBytes.Length;

            try
            {
                Stream postStream = httpWReq.GetRequestStream ();
                postStream.Write(postDataBytes, 0, postDataBytes.Length);
                postStream.Close ();

                var response = (HttpWebResponse)httpWReq.GetResponse();
                using (response)
                {
                    using (var stream = response.GetResponseStream())
                    {
                        if (stream == null)
                            return null;

                        // Merges the cookies from this response into the shared container so the
                        // next call reuses them.
                        container.Add(response.Cookies);

                        using (var sr = new StreamReader(stream))
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException e)
            {
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    Debug.WriteLine("Status Code : {0}", ((HttpWebResponse)e.Response).StatusCode);
                    Debug.WriteLine("Status Description : {0}", ((HttpWebResponse)e.Response).StatusDescription);
                }
                // A 401 yields null rather than the error body, so callers cannot tell it apart
                // from a network failure.
                if (e.Response != null && ((HttpWebResponse)e.Response).StatusCode.ToString().ToLower().Equals("unauthorized"))
                {
                    Log.Write("unauthorized access to server", LogErrorLevel.Unknown, (Exception)null);
                    return null;
                }

                // For other HTTP errors the server's error body is returned as if it were a
                // success, so callers must inspect the JSON for an error field.
                if (e.Response != null)
                {
                    using (var stream = e.Response.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            using (var sr = new StreamReader(stream))
                            {
                                return sr.ReadToEnd();
                            }
                        }
                    }
                }
                // Timeouts, name resolution failures and similar errors without a response end
                // here as null.
                return null;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// Method sends request with CSR to the test endpoint of server and returns a certificate or an error
        /// </summary>
        /// <param name="base64EncodedRequestString">CSR in Base64 encoded format</param>
        /// <returns>Certificate or error from server</returns>
        public static JsonDictionary GenerateCertificateTest(string base64EncodedRequestString)
        {
            // Base64 contains '+', '/' and '=', which must be URL-encoded or the server would read
            // '+' as a space.
            string requestPkcs10 = HttpUtility.UrlEncode(base64EncodedRequestString);
            var postdata = string.Format("{0}={1}", "pkcs10", requestPkcs10);

            string uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "generateCertificateTest");
            return JsonHelper.Parse(GetResponseJson(uri, postdata, "POST"));
        }

        /// <summary>
        /// Method verify validation of email for main certificate and trial certificate.
        /// It is used for checking if email address is not already used when registering new certificate
        /// </summary>
        /// <param name="emailAddress">Email address to be checked</param>
        /// <param name="language">Language code</param>
        /// <returns>Success or an error</returns>
        public static JsonDictionary CheckEmailTest(string emailAddress, string language)
        {
            string postdata = string.Format("{0}={1}&{2}={3}", "email", HttpUtility.UrlEncode(emailAddress), "lang", HttpUtility.UrlEncode(language));

            string uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "checkEmailTest");

            var json = GetResponseJson(uri, postdata, "POST");
            // Empty or null responses map to null instead of being passed to the parser.
            return !string.IsNullOrEmpty(json) ? JsonHelper.Parse(json) : null;
        }

        /// <summary>
        /// Method sends request with CSR to server and returns a certificate or an error
        /// </summary>
        /// <param name="base64RequestString">CSR in Base64 encoded format</param>
        /// <param name="revokeQuestion">Question for revoking a certificate by user (only for main wellemex certificate)</param>
        /// <param name="revokeAnswer">Answer for question to revoke a certificate by user (only for main wellemex certificate)</param>
        /// <param name="usbSerialNumber">Serial number of key</param>
        /// <returns>Certificate or an error from server</returns>
        public static JsonDictionary GenerateCertificate(string base64RequestString, string revokeQuestion, string revokeAnswer, string usbSerialNumber)
        {
            string postdata = string.Format("{0}={1}&{2}={3}&{4}={5}&{6}={7}",
                "pkcs10", HttpUtility.UrlEncode(base64RequestString),
                "revokeQuestion", HttpUtility.UrlEncode(revokeQuestion),
                "revokeAnswer", HttpUtility.UrlEncode(revokeAnswer),
                "usbSerialNumber", HttpUtility.UrlEncode(usbSerialNumber)
            );

            string uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "generateCertificate");
            // Unlike the checked calls, the raw response goes straight to the parser, so a null
            // from the transport reaches JsonHelper.Parse.
            return JsonHelper.Parse(GetResponseJson(uri, postdata, "POST"));
        }

        /// <summary>
        /// Method download a certificate (main or trial) from server to key
        /// </summary>
        /// <param name="emailAddress">Email address</param>
        /// <returns>Certificate or an error from server</returns>
        public static JsonDictionary GetCertificate(string emailAddress)
        {
            string postdata = string.Format("{0}={1}&{2}={3}",
                    "email", HttpUtility.UrlEncode(emailAddress),
                    "usbSerialNumber", HttpUtility.UrlEncode(Token.GetInstance(true, true).SerialNumber)
                    );

            string uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "getCertificate");
            return JsonHelper.Parse(GetResponseJson(uri, postdata, "POST"));
        }

        /// <summary>
        /// Method requests a trial certificate from the server
        /// </summary>
        /// <param name="emailAddress">Email address</param>
        /// <returns>Item of Certificate from server</returns>
        public static X509Certificate2Item GenerateTempCertificate(string emailAddress)
        {
            var postdata = string.Format("{0}={1}", "email", HttpUtility.UrlEncode(emailAddress));

            var uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "generateTempCertificate");
            var json = JsonHelper.Parse(GetResponseJson(uri, postdata, "POST"));
            var certstr = JsonParser.ParsePEMFromGetCertificate(json);
            // Throws from the certificate constructor if the returned PEM text does not convert to
            // a valid certificate.
            return new X509Certificate2Item(Lib.StringToByte(certstr));
        }

        /// <summary>
        /// Method gets the certificate and its serial number from the server that is used as a key to restore database
        /// </summary>
        /// <param name="emailAddress">Email address</param>
        /// <returns>Restore information with the serial number and data of the certificate</returns>
        public static RestoreInfoCert GetTempCertificate(string emailAddress)
        {
            var postdata = string.Format("{0}={1}", "email", HttpUtility.UrlEncode(emailAddress));

            var uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "getTempCertificate");
            var json = JsonHelper.Parse(GetResponseJson(uri, postdata, "POST"));
            var serial = JsonParser.ParseElement(json, "serial");
            var cert = JsonParser.ParseElement(json, "data");

            return new RestoreInfoCert(emailAddress, serial, cert);
        }

        /// <summary>
        /// Method sends request to server and returns certificate revocation list
        /// </summary>
        /// <returns>Revocation list of certificates or an error</returns>
        public static JsonDictionary GetCrl()
        {
            // Fixed start date, so every call asks for the list since that day rather than since
            // the last real download.
            var lastDownload = "2014-01-01";
            var postdata = string.Format("{0}={1}", "lastDownload", lastDownload);

            var uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "getCrl");
            var jsRes = GetResponseJson(uri, postdata, "POST");
            // Issues the same request a second time; jsRes above is never read.
            return JsonHelper.Parse(GetResponseJson(uri, postdata, "POST"));
        }

        /// <summary>
        /// Method sends request to server and verify validation of email address for main wellemex certificate.
        /// It is used when donwloading certificates for missing certificates
        /// </summary>
        /// <param name="emailAddress">Email address</param>
        /// <param name="language">Language code</param>
        /// <param name="usbSerialNumber">Serial number of key</param>
        /// <returns>Success or an error from the server</returns>
        public static JsonDictionary CheckEmail(string emailAddress, string language, string usbSerialNumber)
        {
            string postdata = string.Format("{0}={1}&{2}={3}&{4}={5}", "email", HttpUtility.UrlEncode(emailAddress), "lang", HttpUtility.UrlEncode(language), "usbSerialNumber", HttpUtility.UrlEncode(usbSerialNumber));

            string uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "checkEmail");

            var json = GetResponseJson(uri, postdata, "POST");
            return !string.IsNullOrEmpty(json) ? JsonHelper.Parse(json) : null;
        }

        /// <summary>
        /// Method sends request and emailaddress to server and it returns number of available keys in license 
        /// </summary>
        /// <param name="email">Email addresss</param>
        /// <param name="usbSerialNumber">Serial number of key</param>
        /// <returns>Number of available keys or an error from the server</returns>
        public static JsonDictionary CheckKeysCount(string email, string usbSerialNumber)
        {
            string postdata = string.Format("{0}={1}&{2}={3}", "email", HttpUtility.UrlEncode(email), "usbSerialNumber", HttpUtility.UrlEncode(usbSerialNumber));

            string uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "checkLicense");

            var json = GetResponseJson(uri, postdata, "POST");
            return !string.IsNullOrEmpty(json) ? JsonHelper.Parse(json) : null;
        }

        /// <summary>
        /// Method verifys the license key by sending it to server and it returns if the key found. Verification is done with IP address.
        /// </summary>
        /// <param name="licenseKey">Licene key</param>
        /// <param name="serialNumber">Serial number of the key</param>
        /// <returns>Success or error from the server</returns>
        public static JsonDictionary VerifyLicense(string licenseKey = null, string serialNumber = null)
        {
            // The local address is sent because the server checks the licence against it.
            var ipAddress = Lib.LocalIPAddress();

            string postdata = string.Format("{0}={1}&{2}={3}&{4}={5}",
                "key", HttpUtility.UrlEncode(licenseKey),
                "serialNumber", HttpUtility.UrlEncode(serialNumber),
                "ip", HttpUtility.UrlEncode(ipAddress)
            );

            string uri = string.Format("{0}{1}",
                "https://ca.certservice.example/rest/",
                "verifyLicense"
            );

            return JsonHelper.Parse(GetResponseJson(uri, postdata, "POST"));
        }


        /// <summary>
        /// Method confirms that certificate is saved.
        /// </summary>
        /// <param name="serialNumber">Serial number of the certificate</param>
        /// <param name="usbSerialNumber">Serial number of the key</param>
        /// <param name="emailAddress">Email address</param>
        /// <returns>Success or an error</returns>
        public static JsonDictionary ConfirmCertificate(string serialNumber, string usbSerialNumber, string emailAddress)
        {
            var postdata = string.Format("{0}={1}&{2}={3}&{4}={5}",
                "serialNumber", HttpUtility.UrlEncode(serialNumber),
                "usbSerialNumber", HttpUtility.UrlEncode(usbSerialNumber),
                "diagnosticData", HttpUtility.UrlEncode(Diagnostic.PrepareData(emailAddress))
                );

            string uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "confirmCertificate");

            var json = GetResponseJson(uri, postdata, "POST");
            return !string.IsNullOrEmpty(json) ? JsonHelper.Parse(json) : null;
        }

        /// <summary>
        /// Method send request to verify OTP if user is premium or trial
        /// </summary>
        /// <param name="emailAddress">Email address</param>
        /// <returns>Success or an error</returns>
        public static JsonDictionary VerifyOtp(string emailAddress)
        {
            var postdata = string.Format("{0}={1}", "email", HttpUtility.UrlEncode(emailAddress));
            
            string uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "verifyOtp");

            var json = GetResponseJson(uri, postdata, "POST");
            return !string.IsNullOrEmpty(json) ? JsonHelper.Parse(json) : null;
        }


        /// <summary>
        /// Method gets info from the server
        /// </summary>
        /// <returns>Info from the server or null when the response is empty</returns>
        public static JsonDictionary GetInfo()
        {
            string uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "getInfo");
            // Sends an empty body; ContentLength becomes 0.
            var json = GetResponseJson(uri, "", "POST");
            return !string.IsNullOrEmpty(json) ? JsonHelper.Parse(json) : null;
        }

        /// <summary>
        /// Method requires information about latest version of application
        /// </summary>
        /// <param name="version">Current version of the application</param>
        /// <returns>XML object with informations about new version (stored in string)</returns>
        public static string checkVersion(string version)
        {
            // The server receives 1 for the beta update channel and 0 for the stable one.
            int beta = (TalkeyRegistry.IsUpdateBeta()) ? 1 : 0;
            string postdata = string.Format("{0}={1}&{2}={3}&{4}={5}",
                "version", HttpUtility.UrlEncode(version),
                "beta", HttpUtility.UrlEncode(beta.ToString()),
                "key", HttpUtility.UrlEncode(Token.GetInstance(false, true).GetLicense().LicenseKey)
                );
            // Example: version=1.2&beta=0&key=ABC&bitness=64.
            postdata = string.Format("{0}&{1}={2}", postdata,
                "bitness", (Lib.IsOs64() ? "64" : "32"));

            string uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "checkVersion");
            string xml = "";

            var json = GetResponseJson(uri, postdata, "POST");
            if (!string.IsNullOrEmpty(json))
            {
                JsonDictionary res = JsonHelper.Parse(json);
                xml = JsonParser.ParseElement(res, "xml");
            }

            // Returns an empty string, not null, when the server sends nothing.
            return xml;
        }

        /// <summary>
        /// Method for downloading new package if exists on server
        /// </summary>
        /// <param name="version">Version of package</param>
        /// <param name="hash">MD5 hash of package</param>
        /// <returns>Content of the downloaded package</returns>
        public static byte[] downloadFile(string version, string hash)
        {
            string postdata = string.Format("{0}={1}&{2}={3}",
                "version", HttpUtility.UrlEncode(version),
                "hash", HttpUtility.UrlEncode(hash)
                );

            string uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "downloadFile");
            byte[] file = null;

            var json = GetResponseJson(uri, postdata, "POST");
            if (!string.IsNullOrEmpty(json))
            {
                JsonDictionary res = JsonHelper.Parse(json);

                // Throws FormatException if the "file" value is not valid Base64.
                file = Convert.FromBase64String(JsonParser.ParseElement(res, "file"));

                string md5hash = Lib.CreateMD5Hash(file);
                // The expected hash is upper-cased before comparing, so this relies on
                // CreateMD5Hash returning upper-case hex.
                if (!hash.ToUpper().Equals(md5hash))
                {
                    throw new TalkeyException("File corrupted", null, true);
                }
            }
            // Null means no response; a hash mismatch throws instead.
            return file;
        }

        /// <summary>
        /// Method sends logs to the server
        /// </summary>
        /// <param name="log">Log info</param>
        public static void SendToLog(string log)
        {
            string postdata = string.Format("{0}={1}",
                "data", HttpUtility.UrlEncode(log)
            );

            string uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "sendToLog");

            var json = GetResponseJson(uri, postdata, "POST");
        }

        /// <summary>
        /// Method sends basic statistics about the user
        /// </summary>
        /// <param name="serialNumber">Serial number of the key</param>
        /// <param name="userInfo">Other info</param>
        /// <param name="versionApp">Version of the application</param>
        /// <param name="versionLib">Version of the library</param>
        /// <param name="description">Diagnostic info</param>
        public static void SendInfo(string serialNumber, string userInfo, string versionApp, string versionLib, string description)
        {
            StringBuilder postdata = new StringBuilder();
            postdata.AppendFormat("{0}={1}&", "serialNumber", HttpUtility.UrlEncode(serialNumber));
            postdata.AppendFormat("{0}={1}&", "userInfo", HttpUtility.UrlEncode(userInfo));
            postdata.AppendFormat("{0}={1}&", "versionApp", HttpUtility.UrlEncode(versionApp));
            postdata.AppendFormat("{0}={1}&", "versionLib", HttpUtility.UrlEncode(versionLib));
            // The last pair has no trailing '&', unlike the four above.
            postdata.AppendFormat("{0}={1}",
                "desc", HttpUtility.UrlEncode(description)
            );

            var postdataStr = postdata.ToString();
            string uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "sendInfo");

            var json = GetResponseJson(uri, postdataStr, "POST");
        }

        /// <summary>
        /// Method sends information about the key and the card reader to the server to log a payment
        /// </summary>
        /// <param name="usbSerialNumber">Serial number of the key</param>
        /// <param name="description">Description of card reader</param>
        /// <param name="model">Model of card reader</param>
        /// <returns>Success or error from the server</returns>
        public static JsonDictionary LogPayment(string usbSerialNumber, string description, string model)
        {
            string postdata = string.Format("{0}={1}&{2}={3}&{4}={5}",
                "usbSerialNumber", HttpUtility.UrlEncode(usbSerialNumber),
                "description", HttpUtility.UrlEncode(description),
                "model", HttpUtility.UrlEncode(model)
            );

            string uri = string.Format("{0}{1}",
                "https://ca.certservice.example/rest/",
                "logPayment"
            );

            return JsonHelper.Parse(GetResponseJson(uri, postdata, "POST"));
        }

        /// <summary>
        /// Method requires a subscriptions for certiifate from the server
        /// </summary>
        /// <returns>List of available subscriptions or an error</returns>
        public static SubscriptionList GetSubscriptions()
        {
            var allCerts = CertificateManager.GetInstance().GetAllPrivateCertificates();
            var emailStringGroup = allCerts.GetEmailsGroup();
            // With no private certificates the server is not contacted and an empty list is
            // returned.
            if (emailStringGroup.Length == 0)
                return new SubscriptionList();

            var postdata = string.Format("{0}={1}", "emails", HttpUtility.UrlEncode(string.Join(",", emailStringGroup)));

            var uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "getSubscriptions");
            var json = JsonHelper.Parse(GetResponseJson(uri, postdata, "POST"));

            return JsonParser.ParseSubscription(json);
        }

        /// <summary>
        /// Method generate time key and sends information about it to the server
        /// </summary>
        /// <param name="from">Date from</param>
        /// <param name="to">Date to</param>
        /// <param name="count">Count from</param>
        /// <param name="noreply">If the key works without connection to server</param>
        /// <param name="closeWindows">If the key will be closed when file is open after time expires</param>
        /// <param name="keyId">Id of the key</param>
        /// <returns>Data of the key</returns>
        public static byte[] GenerateTimeKey(DateTime? from, DateTime? to, int count, bool noreply, int closeWindows, out string keyId)
        {
            var fromp = "";
            // A missing bound is sent as an empty value rather than being left out.
            if (from != null)
            {
                // The ?? fallback never applies, because from was checked for null just above.
                fromp = Lib.DateTimeToUnixTimestamp(from ?? new DateTime(2000, 1, 1)).ToString();
            }

            var top = "";
            if (to != null)
            {
                top = Lib.DateTimeToUnixTimestamp(to ?? new DateTime(2000, 1, 1)).ToString();
            }

            var noreply2 = noreply ? 1 : 0;

            // The e-mail values are encoded, but the numeric ones are safe to send as they are.
            var postdata = string.Format("{0}={1}&{2}={3}&{4}={5}&{6}={7}&{8}={9}", 
                "from", HttpUtility.UrlEncode(fromp),
                "to", HttpUtility.UrlEncode(top),
                "count", count.ToString(),
                "noreply", noreply2.ToString(),
                "close", closeWindows.ToString()
            );

            var uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "generateKey");
            var json = JsonHelper.Parse(GetResponseJson(uri, postdata, "POST"));
            keyId = JsonParser.ParseElement(json, "id");
            var key = JsonParser.ParseElement(json, "key");

            return Lib.StringToByte(key);
        }

        /// <summary>
        /// Method gets key for time opening file based on key Id. Method gets data from the server and gets also status of the key
        /// </summary>
        /// <param name="keyId">Id if the key</param>
        /// <param name="noreply">Gets information if the key works without connection to the server</param>
        /// <param name="closeWindow">Gets information if the opened files will be closed when time exires</param>
        /// <param name="status">Gets information about access of the key</param>
        public static byte[] GetTimeKey(string keyId, out bool noreply, out int closeWindow, out int status)
        {
            var postdata = string.Format("{0}={1}", "id", HttpUtility.UrlEncode(keyId));

            var uri = string.Format("{0}{1}", "https://ca.certservice.example/rest/", "getKey");
            var json = JsonHelper.Parse(GetResponseJson(uri, postdata, "POST"));
            
            // Defaults are set first so the out parameters stay valid when parsing fails below.
            status = 0;
            noreply = false;
            closeWindow = 0;

            try
            {
                status = JsonParser.ParseIntElement(json, "status");
                closeWindow = JsonParser.ParseIntElement(json, "close");
                noreply = JsonParser.ParseIntElement(json, "noreply") == 1;
            }
            catch(Exception ex) { }

            // The key is read even if the status fields failed to parse.
            var key = JsonParser.ParseElement(json, "key");

            return Lib.StringToByte(key);
        }
    }
}
