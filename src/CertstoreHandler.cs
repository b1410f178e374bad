/*
 * Wraps one certificate store opened for reading and writing, offering listing, import, removal
 * and an issuer lookup by name. The constructor opens the store and records success in OpenOk, and
 * the other methods use the opened store directly, so they depend on OpenOk being true. Import and
 * Remove raise CollectionChanged only after a change succeeds, and failures are reported through
 * the static LogEvent.
 */
using System;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace Computer_Certificate_Store_Management
{
    public class CertstoreHandler
    {
        /// <summary>
        /// Returns the first store certificate whose subject simple name equals cert's issuer
        /// simple name, or null when cert is null, self-signed or unmatched; only names are
        /// compared.
        /// </summary>
        public X509Certificate2 TryGetIssuerCert(X509Certificate2 cert)
        {
            X509Certificate2 issuerCert = null;

            if (cert == null || Helper.IsSelfSigned(cert)) return issuerCert;

            // true reads cert's issuer name, while the loop reads each candidate's subject name
            // with false.
            string commonNameWeHaveToFind = cert.GetNameInfo(X509NameType.SimpleName, true);

            for (int i = 0; i < _store.Certificates.Count; i++)
            {
                string strCompareString = _store.Certificates[i].GetNameInfo(X509NameType.SimpleName, false);

                if (strCompareString == commonNameWeHaveToFind)
                {
                    issuerCert = _store.Certificates[i];
                    break;
                }
            }
            return issuerCert;
        }

        public CertstoreHandler(CertStore store, StoreLocation location)
        {
            _location = location;
            
            try
            {
                // CertStore values other than Root and Ca keep the personal store My.
                StoreName storeName = StoreName.My;
                switch (store)
                {
                    case CertStore.Root:
                        storeName = StoreName.Root;
                        break;
                    case CertStore.Ca:
                        storeName = StoreName.CertificateAuthority;
                        break;
                }
                
                _store = new X509Store(storeName, _location);
                _store.Open(OpenFlags.ReadWrite);
                OpenOk = true;
            }
            catch (Exception ex)
            {
                if (LogEvent != null)
                    LogEvent.Invoke("Fehler beim öffnen des Zertifikatsspeichers:\r\n" + ex.Message);
                OpenOk = false;
            }
        }

        public X509Certificate2[] GetCerts()
        {
            // The returned array is new, so callers can change it without changing the store's
            // collection.
            X509Certificate2[] certs = new X509Certificate2[_store.Certificates.Count];
            _store.Certificates.CopyTo(certs, 0);
            return certs;
        }

        public bool Import(X509Certificate2 cert)
        {
            return Import(new X509Certificate2[] { cert });
        }

        /// <summary>
        /// Adds all certificates in one call, and any exception is logged and returned as false.
        /// </summary>
        public bool Import(X509Certificate2[] certs)
        {
            bool bResult = false;

            try
            {
                _store.AddRange(new X509Certificate2Collection(certs));
                bResult = true;
                if (CollectionChanged != null)
                    CollectionChanged.Invoke(this);
            }
            catch (Exception ex)
            {
                if (LogEvent != null)
                    LogEvent.Invoke("Fehler beim Import eines Zertifikats:\r\n" + ex.Message);
                bResult = false;
            }

            return bResult;
        }

        public bool Remove(X509Certificate2 cert)
        {
            return Remove(new X509Certificate2[] { cert });
        }

        /// <summary>
        /// Works like Import, with CollectionChanged raised only when the removal completed.
        /// </summary>
        public bool Remove(X509Certificate2[] certs)
        {
            bool bResult = false;

            try
            {
                _store.RemoveRange(new X509Certificate2Collection(certs));
                bResult = true;
                if (CollectionChanged != null)
                    CollectionChanged.Invoke(this);
            }

            catch (Exception ex)
            {
                if (LogEvent != null)
                    LogEvent.Invoke("Fehler beim Entfernen eines Zertifikats:\r\n" + ex.Message);
                bResult = false;
            }

            return bResult;
        }

        X509Store _store;
        StoreLocation _location;
        /// <summary>
        /// Static, so handlers receive errors from every CertstoreHandler instance.
        /// </summary>
        public static event Action<string> LogEvent;

        public bool OpenOk
        {
            get { return openOk; }
            private set { openOk = value; }
        }

        bool openOk;

        public event Action<CertstoreHandler> CollectionChanged;
    }
}
