/*
 * Reads the signing certificate from the smart card in one reader through the Windows CryptoAPI
 * and keeps the user's personal certificate store in step with it. GetSmartCardCertificate opens
 * the card's certificate store in a retry loop, filters the certificates by issuer and then by
 * usage, and returns the last one left. It also hands the issuer-matched list to a background
 * worker, which deletes personal-store certificates that match the issuer filter but are not on
 * the card. A static lock serialises those deletions across all instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using GARRADEX.ICardServiceProvider;
using GARRADEX.NeoCrossCutter.Threading;
using NLog;

namespace GARRADEX.CardCAPICSP
{
    internal class SmartCardSigning : ISmartCardSigning
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private String readerName;

        private readonly IDelegateWorker certRemoveWorker;

        internal SmartCardSigning(String readerName, IDelegateWorker certRemoveWorker)
        {
            // Example: "Reader 0" becomes \\.\Reader 0\, the container form that addresses the
            // card in that reader rather than a named key container.
            this.readerName = $"\\\\.\\{readerName}\\";

            this.certRemoveWorker = certRemoveWorker;
        }

        /// <summary>
        /// Returns null when the store cannot be opened within one second or no certificate passes
        /// both filters. When several pass, the last in the list is chosen.
        /// </summary>
        public X509Certificate2 GetSmartCardCertificate()
        {
            X509Certificate2 smartCardCert = null;

            var smartCardStore = OpenCertificateStoreOnSmartCard(1);

            if (smartCardStore != null)
            {
                // The issuer-filtered list, not the usage-filtered one, is what the removal worker
                // receives. Card certificates from a matching issuer therefore stay in the local
                // store even when their usage does not qualify.
                var filteredByIssuer = FilterByIssuer.FilterList(smartCardStore.Certificates);

                var filteredByUsage = FilterByUsage.FilterList(filteredByIssuer);

                // remove certs on background thread without waiting for completion
                certRemoveWorker.Start<List<X509Certificate2>, TaskResult<object>>(RemoveLocalCertificates, OnCertRemoveCompleted, filteredByIssuer);

                if (filteredByUsage?.Count > 0)
                {
                    smartCardCert = filteredByUsage[filteredByUsage.Count - 1];
                }
                else
                {
                    Logger.Warn($"filteredByUsage List is invalid.");
                }
            }

            return smartCardCert;
        }

        /// <summary>
        /// Opens the current user's personal store read-write and removes a certificate only if it
        /// matches the issuer filter and its thumbprint belongs to none of the card certificates
        /// passed in. Example: the card list holds thumbprint A, and the store holds A and B from a
        /// matching issuer and C from another issuer, so only B is removed. Removals happen in a
        /// second pass after the scan.
        /// </summary>
        public static TaskResult<object> RemoveLocalCertificates(List<X509Certificate2> certsNOTToRemove)
        {
            var res = new TaskResult<object>();

            Logger.Debug($"Removing certs on background thread.  No read in: {certsNOTToRemove.Count}");
            try
            {
                lock (lockObject)
                {
                    X509Store personalStore = new X509Store(StoreName.My);
                    personalStore.Open(OpenFlags.ReadWrite);
                    Logger.Debug($"No of certs in personal store: {personalStore.Certificates.Count}");
                    List<X509Certificate2> certsToRemove = new List<X509Certificate2>();
                    foreach (X509Certificate2 personalCertificate in personalStore.Certificates)
                    {
                        if (FilterByIssuer.Matches(personalCertificate) && certsNOTToRemove.FirstOrDefault(cert => cert.Thumbprint.Equals(personalCertificate.Thumbprint, StringComparison.InvariantCulture)) == null)
                        {
                            certsToRemove.Add(personalCertificate);
                        }
                    }
                    Logger.Debug($"No of certs to be removed from local store: {certsToRemove.Count} ");
                    foreach (X509Certificate2 cert in certsToRemove)
                    {
                        personalStore.Remove(cert);
                    }
                    personalStore.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to remove local certificates", ex);
            }
            return res;
        }

        /// <summary>
        /// Only logs; nothing waits for the removal to finish.
        /// </summary>
        private void OnCertRemoveCompleted(TaskResult<object> result)
        {
            Logger.Debug($"Cert removal now complete.");
        }

        /// <summary>
        /// Retries until the timeout in seconds has passed, sleeping 20 ms between attempts, so the
        /// 1 s used here allows at most about 50 attempts. Each attempt acquires a silent provider
        /// context, so no prompt is shown, and then asks that context for the user certificate
        /// store.
        /// </summary>
        private X509Store OpenCertificateStoreOnSmartCard(int timeout)
        {
            int lastResult = -1;

            int lastLoggedError = -1;

            X509Store store = null;

            IntPtr storeHandle = IntPtr.Zero;

            IntPtr providerHandle = IntPtr.Zero;

            Logger.Trace($"Attempting to open certificate store on smart card inserted into card reader: {readerName} ");

            var start = DateTimeOffset.UtcNow;

            var sleepMS = 20;

            var stopwatch = new Stopwatch();

            while (DateTimeOffset.UtcNow < start.AddSeconds(timeout))
            {
                try
                {
                    stopwatch.Start();
                    // Acquire a context handle
                    if (!NativeCryptoMethods.CryptAcquireContext(
                        ref providerHandle,
                        readerName,
                        "Microsoft Base Smart Card Crypto Provider",
                        NativeCryptoMethods.ProvType.PROV_RSA_FULL,
                        NativeCryptoMethods.ProviderFlags.CRYPT_SILENT))
                    {
                        lastResult = Marshal.GetLastWin32Error();

                        // Only a change in error code is logged, so repeated identical failures
                        // across retries write a single line.
                        if (lastLoggedError != lastResult)
                        {
                            lastLoggedError = lastResult;

                            // Use the Win32 exception class to decode the error.
                            Win32Exception exp = new Win32Exception(lastResult);
                            Logger.Error($"Signing: Acquire context resulted in error: {exp.Message}, reader name: {readerName}");
                        }
                    }
                    else
                    {
                        stopwatch.Stop();

                        Logger.Debug($"Signing: Acquire context took {stopwatch.ElapsedMilliseconds:#,000}ms, reader name: {readerName}");

                        // The buffer size is the size of a pointer, 4 or 8 bytes, matching the
                        // handle written to storeHandle.
                        uint buffSize = (uint)Marshal.SizeOf(storeHandle);

                        stopwatch.Reset();

                        stopwatch.Start();

                        if (!NativeCryptoMethods.CryptGetProvParam(
                            providerHandle,
                            NativeCryptoMethods.ProvParam.PP_USER_CERTSTORE,
                            out storeHandle,
                            ref buffSize,
                            0))
                        {
                            Win32Exception exp = new Win32Exception(Marshal.GetLastWin32Error());
                            Logger.Error($"Signing: Read certificates resulted in error: {exp.Message}, reader name: {readerName}", exp);
                        }
                        else
                        {
                            stopwatch.Stop();

                            Logger.Debug($"Signing: Read certificates took {stopwatch.ElapsedMilliseconds:#,000}ms, reader name: {readerName}");
                        }
                    }

                    stopwatch.Reset();

                    // A non-zero handle means the store was read. An X509Store is built from it,
                    // and the loop ends after cleanup.
                    if (storeHandle != IntPtr.Zero)
                    {
                        Logger.Info($"Successfully read certificates on smart card in reader: {readerName}");
                        store = new X509Store(storeHandle);
                    }
                }
                catch (Exception exp)
                {
                    Logger.Error($"Exception Occurred - {exp.Message}");
                }
                finally
                {
                    // Destroy the context
                    if (storeHandle != IntPtr.Zero)
                    {
                        NativeCryptoMethods.CertCloseStore(storeHandle, 0);
                        storeHandle = IntPtr.Zero;
                    }

                    // The context is released after every attempt, success or failure, so each
                    // retry starts from a fresh acquisition.
                    NativeCryptoMethods.CryptReleaseContext(
                        providerHandle,
                        0);
                    providerHandle = IntPtr.Zero;
                }

                if (store != null)
                {
                    break;
                }

                Thread.Sleep(sleepMS);
            }

            return store;
        }

        /// <summary>
        /// Shared by every instance through the static removal method, so two removals never edit
        /// the personal store at the same time.
        /// </summary>
        private static object lockObject = new Object();
    }
}
