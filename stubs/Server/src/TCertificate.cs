// Stand-in for the back-office server's TLS certificate: the document library (portal) is reached
// over https, so the server makes itself a self-signed certificate for 127.0.0.1 at its first
// start and keeps it in the data folder (portal.pfx with its key, portal.cer to install on the
// phone as a user certificate, as one would for a company's own certificate authority).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Mono.Security.X509;

namespace Aldator.ServerStandIn
{
    public static class TCertificate
    {
        private const string PASSWORD = "connect-server";

        public static X509Certificate2 LoadOrCreate(string aFolder)
        {
            string pfxFile = Path.Combine(aFolder, "portal.pfx");
            if (!File.Exists(pfxFile))
            {
                RSACryptoServiceProvider key = new RSACryptoServiceProvider(2048);
                X509CertificateBuilder builder = new X509CertificateBuilder(3);
                builder.SerialNumber = Guid.NewGuid().ToByteArray();
                builder.IssuerName = "CN=127.0.0.1";
                builder.SubjectName = "CN=127.0.0.1";
                builder.NotBefore = DateTime.UtcNow.AddDays(-1);
                builder.NotAfter = DateTime.UtcNow.AddYears(10);
                builder.SubjectPublicKey = key;
                builder.Hash = "SHA256";
                byte[] certificate = builder.Sign(key);

                PKCS12 pkcs12 = new PKCS12();
                pkcs12.Password = PASSWORD;
                pkcs12.AddCertificate(new Mono.Security.X509.X509Certificate(certificate));
                pkcs12.AddPkcs8ShroudedKeyBag(key);
                File.WriteAllBytes(pfxFile, pkcs12.GetBytes());
                File.WriteAllBytes(Path.Combine(aFolder, "portal.cer"), certificate);
                Console.WriteLine("Certificate for the document library made: " + Path.Combine(aFolder, "portal.cer"));
            }
            return new X509Certificate2(File.ReadAllBytes(pfxFile), PASSWORD);
        }
    }
}
