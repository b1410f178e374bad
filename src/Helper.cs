/*
 * Treats a certificate as self-signed when its subject and issuer name strings are equal.
 */
using System.Security.Cryptography.X509Certificates;

namespace Computer_Certificate_Store_Management
{
    static class Helper
    {
        public static bool IsSelfSigned(X509Certificate2 cert)
        {
            return cert.Subject == cert.Issuer;
        }
    }
}
