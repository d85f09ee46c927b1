// Stand-in for Android: the phone's certificate store. A TLS server is trusted when the system
// trusts its certificate or the certificate was installed on the phone as a user certificate:
// a .cer/.crt file (DER or PEM) in <data>/system/cacerts/, as a company installs its own
// server's certificate on its phones.
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Android.Host
{
    internal static class Certificates
    {
        internal static string Folder
        {
            get { return Phone.DataFolder + "/system/cacerts"; }
        }

        internal static void Install()
        {
            Directory.CreateDirectory(Folder);
            ServicePointManager.ServerCertificateValidationCallback = IsTrusted;
        }

        private static bool IsTrusted(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
            {
                return true;
            }
            if (certificate == null || (errors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
            {
                return false;
            }
            foreach (string file in Directory.GetFiles(Folder))
            {
                try
                {
                    if (new X509Certificate2(file).Thumbprint == new X509Certificate2(certificate).Thumbprint)
                    {
                        return true;
                    }
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    // Not a certificate: the phone ignores the file.
                }
            }
            return false;
        }
    }
}
