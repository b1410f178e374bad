/*
 * Parses store, location and command from the arguments, loads each further argument as a
 * certificate file, then runs list, import, remove or issuer on the opened store. Messages held by
 * the log sink reach standard error only after the command returns. Exit code 1 means too few
 * arguments, a store that did not open, a failed import or remove, or an unknown command.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Computer_Certificate_Store_Management
{
    /// <summary>
    /// Console start: opens the store named by the first two arguments and runs the command in the third.
    /// </summary>
    public static class Program
    {
        const string Usage = "usage: <My|Root|Ca> <CurrentUser|LocalMachine> <list|import|remove|issuer> [FILE...]";

        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine(Usage);
                return 1;
            }

            LogSink sink = new LogSink();
            // Subscribed before Run, so events raised while the handler is constructed are caught
            // too.
            CertstoreHandler.LogEvent += sink.Log;
            int result = Run(args);
            foreach (string message in sink.Messages)
            {
                Console.Error.WriteLine(message);
            }
            return result;
        }

        static int Run(string[] args)
        {
            CertstoreHandler handler = new CertstoreHandler(Enum.Parse<CertStore>(args[0]), Enum.Parse<StoreLocation>(args[1]));
            if (!handler.OpenOk) return 1;
            // Prints the certificate count whenever the handler reports a change.
            handler.CollectionChanged += h => Console.WriteLine(h.GetCerts().Length + " certificates in the store");

            // Files load for every command, even list. Five arguments give two certificates, from
            // args[3] and args[4].
            X509Certificate2[] certs = new X509Certificate2[args.Length - 3];
            for (int i = 0; i < certs.Length; i++)
            {
                certs[i] = X509CertificateLoader.LoadCertificateFromFile(args[i + 3]);
            }

            switch (args[2])
            {
                case "list":
                    foreach (X509Certificate2 cert in handler.GetCerts())
                    {
                        Console.WriteLine(cert.Thumbprint + " " + cert.Subject);
                    }
                    return 0;
                case "import":
                    return handler.Import(certs) ? 0 : 1;
                case "remove":
                    return handler.Remove(certs) ? 0 : 1;
                case "issuer":
                    foreach (X509Certificate2 cert in certs)
                    {
                        X509Certificate2 issuer = handler.TryGetIssuerCert(cert);
                        Console.WriteLine(cert.Subject + " -> " + (issuer == null ? "none" : issuer.Subject));
                    }
                    return 0;
            }
            // Unknown command names end up here.
            Console.WriteLine(Usage);
            return 1;
        }
    }
}
