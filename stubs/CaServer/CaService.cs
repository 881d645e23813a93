// Stand-in for the vendor's CA web service: the endpoints that RenroLor's WebConnect posts to,
// doing their work here. A stand-in CA (not the product's root) signs certificate requests, issues
// temp certificates and keeps issued and revoked certificates; time and count keys are kept with
// their window, count and flags; update packages come from the files it holds; every call is
// recorded in calls.log. Licence checks always refuse.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.X509;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace CaServer
{
    public class CaService
    {
        private const string StorePassword = "stand-in";
        private const int TIME_OUTSIDE_WINDOW = 1, COUNT_SPENT = 2;

        private class TempCertificate { public X509Certificate Certificate; public string Data; }
        private class TimeKey { public string Key; public double? From, To; public int Count, Used, NoReply, Close; }

        private readonly string folder;
        private readonly object sync = new object();
        private readonly SecureRandom random = new SecureRandom();
        private readonly JavaScriptSerializer json = new JavaScriptSerializer();
        private readonly X509Certificate caCertificate;
        private readonly AsymmetricKeyParameter caKey;
        private readonly Dictionary<string, List<X509Certificate>> issued = new Dictionary<string, List<X509Certificate>>();
        private readonly List<Dictionary<string, object>> revoked = new List<Dictionary<string, object>>();
        private readonly Dictionary<string, TempCertificate> temps = new Dictionary<string, TempCertificate>();
        private readonly Dictionary<string, TimeKey> keys = new Dictionary<string, TimeKey>();

        public X509Certificate2 TlsCertificate { get; private set; }

        public CaService(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(Path.Combine(folder, "files"));
            string caFile = Path.Combine(folder, "ca.pfx");
            if (!File.Exists(caFile))
            {
                var caPair = NewKeyPair();
                var caName = new X509Name("CN=Stand-in Test CA,O=CaServer stand-in");
                var ca = Sign(caName, caPair.Public, caName, caPair.Private, DateTime.UtcNow.AddYears(10), true, null);
                var tlsPair = NewKeyPair();
                var tls = Sign(new X509Name("CN=www.vendor.example"), tlsPair.Public, caName, caPair.Private, DateTime.UtcNow.AddYears(10), false,
                    new GeneralNames(new[] { new GeneralName(GeneralName.DnsName, "ca.certservice.example"), new GeneralName(GeneralName.DnsName, "www.vendor.example") }));
                File.WriteAllBytes(Path.Combine(folder, "tls.pfx"), Pfx(tls, tlsPair.Private, StorePassword));
                File.WriteAllText(Path.Combine(folder, "ca.pem"), Pem(ca));
                File.WriteAllBytes(caFile, Pfx(ca, caPair.Private, StorePassword));
            }
            var store = new Pkcs12Store(new MemoryStream(File.ReadAllBytes(caFile)), StorePassword.ToCharArray());
            string alias = store.Aliases.Cast<string>().First(store.IsKeyEntry);
            caKey = store.GetKey(alias).Key;
            caCertificate = store.GetCertificate(alias).Certificate;
            TlsCertificate = new X509Certificate2(File.ReadAllBytes(Path.Combine(folder, "tls.pfx")), StorePassword);
            if (!File.Exists(AccountFile))
                File.WriteAllText(AccountFile, "<AUTH_USER>:<AUTH_PASSWORD>\n");
        }

        private string AccountFile { get { return Path.Combine(folder, "account"); } }

        /// <summary>
        /// Answers one request: 401 without the account's Basic credentials, 404 for anything but a
        /// POST to a known endpoint, else 200 with a JSON object (errCode/errMsg when it fails).
        /// </summary>
        public string Handle(string method, string path, string authorization, string body, out int status)
        {
            status = 401;
            string account = File.ReadAllText(AccountFile).Trim();
            if (authorization == null || !authorization.StartsWith("Basic ")
                || Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))) != account)
                return "{}";
            status = 404;
            if (method != "POST" || !path.StartsWith("/rest/"))
                return "{}";
            string endpoint = path.Substring(6);
            var form = HttpUtility.ParseQueryString(body);
            lock (sync)
            {
                File.AppendAllText(Path.Combine(folder, "calls.log"), DateTime.UtcNow.ToString("s") + " " + endpoint + " " + body + "\n");
                Dictionary<string, object> reply;
                try
                {
                    reply = Answer(endpoint, form);
                }
                catch (Exception e)
                {
                    reply = Reply("errCode", 1, "errMsg", e.Message);
                }
                if (reply == null)
                    return "{}";
                status = 200;
                return json.Serialize(reply);
            }
        }

        private Dictionary<string, object> Answer(string endpoint, System.Collections.Specialized.NameValueCollection form)
        {
            string email = (form["email"] ?? "").Trim().ToLowerInvariant();
            switch (endpoint)
            {
                case "generateCertificate":
                case "generateCertificateTest":
                    return Reply("pem", Pem(Issue(form["pkcs10"], endpoint == "generateCertificate")));
                case "getCertificate":
                    return Reply("pem", Pem(Current(email)));
                case "generateTempCertificate":
                    return Reply("pem", Pem(Temp(email, true).Certificate));
                case "getTempCertificate":
                    var temp = Temp(email, false);
                    return Reply("serial", SerialText(temp.Certificate), "data", temp.Data);
                case "getCrl":
                    DateTime since;
                    DateTime.TryParse(form["lastDownload"], out since);
                    return Reply("crl", json.Serialize(revoked.Where(r => DateTime.Parse((string)r["revoked"]) >= since).ToArray()));
                case "getSubscriptions":
                    var subscriptions = (form["emails"] ?? "").Split(',').Select(e => e.Trim().ToLowerInvariant())
                        .Where(e => issued.ContainsKey(e)).Select(e => Current(e))
                        .Select(c => Reply("email", EmailOf(c.SubjectDN), "from", c.NotBefore, "to", c.NotAfter));
                    return Reply("subscriptions", json.Serialize(subscriptions.ToArray()));
                case "generateKey":
                    return GenerateKey(form);
                case "getKey":
                    return GetKey(form["id"]);
                case "checkVersion":
                    return CheckVersion(form["version"]);
                case "downloadFile":
                    var file = Packages().FirstOrDefault(p => p.Key.ToString() == form["version"]);
                    if (file.Value == null)
                        throw new FileNotFoundException("no package for version " + form["version"]);
                    return Reply("file", Convert.ToBase64String(File.ReadAllBytes(file.Value)));
                case "verifyLicense":
                case "checkLicense":
                    return Reply("edition", "0", "license", "", "message", "licence refused");
                case "checkEmail":
                case "checkEmailTest":
                    return Reply("email", email, "used", issued.ContainsKey(email) ? "1" : "0");
                case "confirmCertificate":
                case "sendToLog":
                case "sendInfo":
                case "verifyOtp":
                case "getInfo":
                case "logPayment":
                    return Reply("recorded", endpoint);
                default:
                    return null;
            }
        }

        #region certificates

        /// <summary>
        /// Signs the PKCS#10 request for a year. A kept certificate revokes the address's earlier ones.
        /// </summary>
        private X509Certificate Issue(string pkcs10, bool keep)
        {
            var request = new PemReader(new StringReader(pkcs10 ?? "")).ReadObject() as Pkcs10CertificationRequest;
            if (request == null || !request.Verify())
                throw new InvalidDataException("bad certificate request");
            var subject = request.GetCertificationRequestInfo().Subject;
            string email = EmailOf(subject);
            if (email == "")
                throw new InvalidDataException("no e-mail address in the request");
            var certificate = Sign(subject, request.GetPublicKey(), caCertificate.SubjectDN, caKey, DateTime.UtcNow.AddYears(1), false,
                new GeneralNames(new GeneralName(GeneralName.Rfc822Name, email)));
            if (keep)
            {
                List<X509Certificate> list;
                if (!issued.TryGetValue(email, out list))
                    issued[email] = list = new List<X509Certificate>();
                foreach (var old in list)
                    revoked.Add(Reply("serial", SerialText(old), "revoked", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")));
                list.Clear();
                list.Add(certificate);
            }
            return certificate;
        }

        private X509Certificate Current(string email)
        {
            List<X509Certificate> list;
            if (!issued.TryGetValue(email, out list) || list.Count == 0)
                throw new FileNotFoundException("no certificate for " + email);
            return list[list.Count - 1];
        }

        /// <summary>
        /// The address's temp certificate (30 days, key kept in a PFX with an empty password), made
        /// on the first generateTempCertificate and handed out until it expires.
        /// </summary>
        private TempCertificate Temp(string email, bool create)
        {
            TempCertificate temp;
            if (temps.TryGetValue(email, out temp) && temp.Certificate.NotAfter > DateTime.UtcNow)
                return temp;
            if (!create || email == "")
                throw new FileNotFoundException("no temp certificate for " + email);
            var pair = NewKeyPair();
            var subject = new X509Name(new ArrayList { X509Name.CN, X509Name.EmailAddress }, new ArrayList { email, email });
            var certificate = Sign(subject, pair.Public, caCertificate.SubjectDN, caKey, DateTime.UtcNow.AddDays(30), false,
                new GeneralNames(new GeneralName(GeneralName.Rfc822Name, email)));
            temps[email] = temp = new TempCertificate { Certificate = certificate, Data = Convert.ToBase64String(Pfx(certificate, pair.Private, "")) };
            return temp;
        }

        private X509Certificate Sign(X509Name subject, AsymmetricKeyParameter publicKey, X509Name issuer, AsymmetricKeyParameter signingKey,
            DateTime notAfter, bool isCa, GeneralNames altNames)
        {
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(new BigInteger(63, random).Add(BigInteger.One));
            generator.SetIssuerDN(issuer);
            generator.SetSubjectDN(subject);
            generator.SetNotBefore(DateTime.UtcNow.AddMinutes(-5));
            generator.SetNotAfter(notAfter);
            generator.SetPublicKey(publicKey);
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(isCa));
            generator.AddExtension(X509Extensions.KeyUsage, true,
                new KeyUsage(isCa ? KeyUsage.KeyCertSign | KeyUsage.CrlSign : KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment));
            if (altNames != null)
                generator.AddExtension(X509Extensions.SubjectAlternativeName, false, altNames);
            return generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", signingKey, random));
        }

        private AsymmetricCipherKeyPair NewKeyPair()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(0x10001), random, 2048, 25));
            return generator.GenerateKeyPair();
        }

        private byte[] Pfx(X509Certificate certificate, AsymmetricKeyParameter key, string password)
        {
            var store = new Pkcs12StoreBuilder()
                .SetKeyAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc)
                .SetCertAlgorithm(PkcsObjectIdentifiers.PbeWithShaAnd3KeyTripleDesCbc)
                .Build();
            store.SetKeyEntry("key", new AsymmetricKeyEntry(key), new[] { new X509CertificateEntry(certificate) });
            var stream = new MemoryStream();
            store.Save(stream, password.ToCharArray(), random);
            return stream.ToArray();
        }

        private static string EmailOf(X509Name name)
        {
            var values = name.GetValueList(X509Name.EmailAddress);
            return values.Count > 0 ? ((string)values[0]).Trim().ToLowerInvariant() : "";
        }

        /// <summary>Serial as upper-case hex of its DER bytes, the way the client's certificate shows it.</summary>
        private static string SerialText(X509Certificate certificate)
        {
            return Hex.ToHexString(certificate.SerialNumber.ToByteArray()).ToUpperInvariant();
        }

        private static string Pem(X509Certificate certificate)
        {
            var text = new StringWriter();
            var writer = new PemWriter(text);
            writer.WriteObject(certificate);
            writer.Writer.Flush();
            return text.ToString();
        }
        #endregion

        #region time and count keys

        /// <summary>
        /// Keeps a random key with its window (Unix seconds, either end may be empty), open count
        /// (0 = no limit) and flags. The key is 24 printable characters, sent as Base64.
        /// </summary>
        private Dictionary<string, object> GenerateKey(System.Collections.Specialized.NameValueCollection form)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var key = new char[24];
            for (int i = 0; i < key.Length; i++)
                key[i] = chars[random.Next(chars.Length)];
            string id = Guid.NewGuid().ToString("N");
            keys[id] = new TimeKey
            {
                Key = Convert.ToBase64String(Encoding.ASCII.GetBytes(key)),
                From = Seconds(form["from"]),
                To = Seconds(form["to"]),
                Count = Int(form["count"]),
                NoReply = Int(form["noreply"]),
                Close = Int(form["close"])
            };
            return Reply("id", id, "key", keys[id].Key);
        }

        /// <summary>
        /// Hands out the key inside its window while opens are left (each answer spends one); else
        /// an empty key with status 1 (outside the window) or 2 (count spent).
        /// </summary>
        private Dictionary<string, object> GetKey(string id)
        {
            TimeKey key;
            if (id == null || !keys.TryGetValue(id, out key))
                throw new KeyNotFoundException("unknown key " + id);
            double now = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            int status = 0;
            if (key.From > now || key.To < now)
                status = TIME_OUTSIDE_WINDOW;
            else if (key.Count > 0 && key.Used >= key.Count)
                status = COUNT_SPENT;
            else
                key.Used++;
            return Reply("status", status, "close", key.Close, "noreply", key.NoReply, "key", status == 0 ? key.Key : "");
        }

        private static double? Seconds(string text)
        {
            double value;
            return double.TryParse((text ?? "").Replace(',', '.'), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out value) ? value : (double?)null;
        }

        private static int Int(string text)
        {
            int value;
            int.TryParse(text, out value);
            return value;
        }
        #endregion

        #region updates

        /// <summary>Packages held in files/, named by version (files/2.1.0.0.msi).</summary>
        private IEnumerable<KeyValuePair<Version, string>> Packages()
        {
            foreach (var file in Directory.GetFiles(Path.Combine(folder, "files")))
            {
                Version version;
                if (Version.TryParse(Path.GetFileNameWithoutExtension(file), out version))
                    yield return new KeyValuePair<Version, string>(version, file);
            }
        }

        /// <summary>Describes the newest package above the caller's version, or an empty xml when there is none.</summary>
        private Dictionary<string, object> CheckVersion(string current)
        {
            Version version;
            if (!Version.TryParse(current ?? "", out version))
                version = new Version(0, 0);
            var newest = Packages().Where(p => p.Key > version).OrderByDescending(p => p.Key).FirstOrDefault();
            if (newest.Value == null)
                return Reply("xml", "");
            string hash;
            using (var md5 = MD5.Create())
                hash = BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(newest.Value))).Replace("-", "");
            return Reply("xml", string.Format("<update><version>{0}</version><hash>{1}</hash><file>{2}</file></update>",
                newest.Key, hash, System.Security.SecurityElement.Escape(Path.GetFileName(newest.Value))));
        }
        #endregion

        private static Dictionary<string, object> Reply(params object[] pairs)
        {
            var reply = new Dictionary<string, object>();
            for (int i = 0; i < pairs.Length; i += 2)
                reply[(string)pairs[i]] = pairs[i + 1];
            return reply;
        }
    }
}
