/*
 * Replaces process-wide server certificate validation for ServicePointManager connections with a
 * check that accepts a server only when there are no policy errors and the certificate's simple
 * name equals one fixed host name.
 */
using System.Net;

using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace RenroLor
{
    public static class SSLValidator
    {
        private static bool OnValidateCertificate(object sender, X509Certificate certificate,
            X509Chain chain, SslPolicyErrors sslPolicyErrors)
				{
            if (sslPolicyErrors != SslPolicyErrors.None)
                return false;

            X509Certificate2 cert = new X509Certificate2(certificate);
            string name = cert.GetNameInfo(X509NameType.SimpleName, false);

            if (name.Equals("www.vendor.example"))
                return true;
            else
                return false;
				}

        public static void OverrideValidation()
        {
            // Overwrites any callback set earlier; later HTTPS requests in the application domain
            // use this one.
            ServicePointManager.ServerCertificateValidationCallback =
                new RemoteCertificateValidationCallback(OnValidateCertificate);
            ServicePointManager.Expect100Continue = true;
        }
    }
}
