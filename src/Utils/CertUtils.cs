/*
 * Reads the certificate resources of the running assembly and places them in the current user's
 * certificate store. Each resource goes through its own try, so a resource that cannot be read or
 * parsed skips only itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using log4net;

namespace BelsaRen.Utils
{
    public static class CertUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CertUtils));

        /// <summary>
        /// Adds each CA certificate embedded as a .cer resource to the current user's intermediate
        /// CA store when its thumbprint is not there yet, so the signature chain can be built.
        /// Failures are logged, not thrown.
        /// </summary>
        public static void CheckAndInstallCodeSigningCA()
        {
            var assembly = Assembly.GetExecutingAssembly();
            foreach (var resourceName in assembly.GetManifestResourceNames().Where(x => x.EndsWith(".cer", StringComparison.OrdinalIgnoreCase)))
            {
                try
                {
                    X509Certificate2 certificate;
                    // X509Certificate2 is built here from a byte array, so the resource stream is
                    // first copied whole into memory.
                    using (var stream = assembly.GetManifestResourceStream(resourceName))
                    using (var memory = new MemoryStream())
                    {
                        stream.CopyTo(memory);
                        certificate = new X509Certificate2(memory.ToArray());
                    }

                    var store = new X509Store(StoreName.CertificateAuthority, StoreLocation.CurrentUser);
                    // The finally block closes the store even when Open or Add throws. That
                    // exception then reaches the outer catch and is logged.
                    try
                    {
                        store.Open(OpenFlags.ReadWrite);
                        // With validOnly set to false, expired or untrusted certificates also
                        // match, so a copy already in the store counts whatever its state.
                        // Matching by thumbprint means a second run adds nothing.
                        if (store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count == 0)
                        {
                            store.Add(certificate);
                            Log.Info("Installed CA certificate " + certificate.Subject);
                        }
                    }
                    finally
                    {
                        store.Close();
                    }
                }
                catch (Exception e)
                {
                    Log.Warn("Failed to install CA certificate " + resourceName, e);
                }
            }
        }
    }
}
