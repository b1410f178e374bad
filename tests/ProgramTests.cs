/*
 * Each test builds fresh certificates, writes them to temp files and passes the paths to
 * Program.Main, then checks exit codes and the captured text. Output and error share one writer,
 * so log messages and counts are asserted alongside the command output. Tests that import run
 * remove on the same files afterwards.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Computer_Certificate_Store_Management
{
    /// <summary>
    /// Runs the commands through Program.Main on the real CurrentUser stores, with certificates made here.
    /// </summary>
    public class ProgramTests
    {
        static X509Certificate2 Create(string name, X509Certificate2 issuer)
        {
            // The GUID makes each subject unique, so matches in the output cannot come from
            // certificates left by earlier runs.
            CertificateRequest request = new CertificateRequest("CN=" + name + " " + Guid.NewGuid(), ECDsa.Create(), HashAlgorithmName.SHA256);
            // Critical basic constraints mark each certificate as a CA with no path length limit,
            // so any of them can sign another.
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            if (issuer == null) return request.CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));
            // The child reuses the issuer's validity, which CertificateRequest.Create requires to
            // lie within the issuer's. The GUID's sixteen bytes become the serial number.
            return request.Create(issuer, issuer.NotBefore, issuer.NotAfter, Guid.NewGuid().ToByteArray());
        }

        // DER for one file, PEM for the other, so that both are loaded.
        static string Write(X509Certificate2 cert, bool pem)
        {
            string path = Path.GetTempFileName();
            if (pem) File.WriteAllText(path, cert.ExportCertificatePem());
            else File.WriteAllBytes(path, cert.Export(X509ContentType.Cert));
            return path;
        }

        static int Run(out string output, params string[] args)
        {
            // Each call installs a new writer, so output holds only this run's text.
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            Console.SetError(writer);
            int result = Program.Main(args);
            output = writer.ToString();
            return result;
        }

        [Fact]
        public void ImportThenListShowsThem_RemoveThenListDoesNot()
        {
            X509Certificate2 ca = Create("Test CA", null);
            X509Certificate2 leaf = Create("Test Leaf", ca);
            string caFile = Write(ca, false);
            string leafFile = Write(leaf, true);
            string output;

            Assert.Equal(0, Run(out output, "My", "CurrentUser", "import", caFile, leafFile));
            // This line comes from the CollectionChanged handler and shows that import changed the
            // store.
            Assert.Contains("certificates in the store", output);
            Run(out output, "My", "CurrentUser", "list");
            Assert.Contains(ca.Thumbprint + " " + ca.Subject, output);
            Assert.Contains(leaf.Thumbprint + " " + leaf.Subject, output);

            Assert.Equal(0, Run(out output, "My", "CurrentUser", "remove", caFile, leafFile));
            Run(out output, "My", "CurrentUser", "list");
            Assert.DoesNotContain(ca.Thumbprint, output);
            Assert.DoesNotContain(leaf.Thumbprint, output);
        }

        [Fact]
        public void IssuerIsTheCaInTheStore_NoneForSelfSigned()
        {
            X509Certificate2 ca = Create("Test CA", null);
            X509Certificate2 self = Create("Test Self", null);
            string caFile = Write(ca, false);
            string selfFile = Write(self, false);
            string leafFile = Write(Create("Test Leaf", ca), false);
            string output;

            // The self-signed certificate is in the store too, so only the self-signed rule can answer none.
            Run(out output, "My", "CurrentUser", "import", caFile, selfFile);
            try
            {
                // The leaf itself is never imported. Only its issuer has to be found in the store.
                Assert.Equal(0, Run(out output, "My", "CurrentUser", "issuer", leafFile, selfFile));
                Assert.Contains("-> " + ca.Subject, output);
                Assert.Contains(self.Subject + " -> none", output);
            }
            finally
            {
                // Runs even when an assertion fails, so the imported certificates do not stay in
                // the user store.
                Run(out output, "My", "CurrentUser", "remove", caFile, selfFile);
            }
        }

        [Fact]
        public void LocalMachineStoreFailsToOpen()
        {
            string output;

            // LocalMachine Root is expected not to open here, so Main returns 1 and the handler's
            // message arrives through standard error.
            Assert.Equal(1, Run(out output, "Root", "LocalMachine", "list"));
            Assert.Contains("Fehler beim öffnen des Zertifikatsspeichers", output);
        }
    }
}
