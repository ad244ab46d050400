/*
 * Checks and restores the smart card prerequisites on this machine: root certificate installation
 * is handed to CertificateStore, while the smart card service is located by name in the registry,
 * queried and started when it is not running. The start method and the running check both resolve
 * the name through GetSmartcardServiceName, so they act on the same service, with "Smartcard" as
 * the fallback name. Errors while querying or starting the service are written to the event log
 * instead of being thrown.
 */
using Microsoft.Win32;
using System;
using System.Windows.Forms;
using AlleLio.Base.Small;

namespace AlleLio.Cryptography.SmartCard.PcSc
{
    public class InstallationTester
    {
        /// <summary>
        /// Installiert alle von den TrustCentern benötigten Root-Zertifikate.
        /// </summary>
        /// <returns></returns>
        public static bool CheckRootCertificates()
        {
            return CertificateStore.InstallRootCertificates();
        }

        /// <summary>
        /// Startet den Smartcardservice, falls möglich.
        /// </summary>
        public static void StartSmartCardService()
        {
            // Locking on the type serializes start attempts from all threads in the process, so
            // two callers cannot issue Continue or Start at the same time.
            lock (typeof(InstallationTester))
            {
                string serviceName = GetSmartcardServiceName();
                System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController(serviceName);

                // If the service already reports Running, nothing else happens.
                if (!SmartCardServiceRunning)
                {
                    try
                    {
                        // A paused service is resumed and a stopped one is started; any other
                        // state, such as a pending start, only waits below.
                        if (sc.Status == System.ServiceProcess.ServiceControllerStatus.Paused)
                        {
                            sc.Continue();
                        }
                        if (sc.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                        {
                            sc.Start();
                        }
                        // Waits up to 15 seconds; on timeout WaitForStatus throws, and the catch
                        // below logs that.
                        sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, new TimeSpan(0, 0, 15));
                        return;
                    }
                    catch (Exception ex)
                    {
                        EventLogger.WriteError("Der Service " + serviceName + " konnte nicht gestartet werden.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Ermittelt den Namen des Smartcardservices aus der Registry.
        /// </summary>
        /// <returns>Name des Services</returns>
        private static string GetSmartcardServiceName()
        {
            string serviceName = "Smartcard";
            // With the Parameters subkey the name comes from entry 1 of the service DLL's
            // resources; without it the DisplayName of the service key is used.
            RegistryKey rkstart = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\SCardSvr\Parameters");
            if (rkstart == null)
            {
                try
                {
                    rkstart = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\SCardSvr");
                    // A missing key leaves rkstart null, so the exception is caught and the
                    // default name is returned.
                    serviceName = (string)rkstart.GetValue("DisplayName");
                }
                catch
                {
                    return serviceName;
                }
            } 
            else
            {
                string serviceDll = "";
                try
                {
                    serviceDll = rkstart.GetValue("ServiceDll") as string;
                    DllResource dr = new DllResource(serviceDll);
                    serviceName = dr.GetValue(1);
                }
                catch (Exception ex)
                {
                    EventLogger.WriteWarning("Das Laden der Dll " + serviceDll + " ist fehlgeschlagen.", ex);
                    return serviceName;
                }
            }
            return serviceName;
        }

        /// <summary>
        /// Prüft ob der Smartcardservice läuft.
        /// </summary>
        public static bool SmartCardServiceRunning
        {
            get
            {
                try
                {
                    System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController(GetSmartcardServiceName());
                    // Paused or pending states also count as not running.
                    return (sc.Status == System.ServiceProcess.ServiceControllerStatus.Running);
                }
                catch (Exception ex)
                {
                    EventLogger.WriteError("Fehler bei der Prüfung des Smartcard - Services.", ex);
                    // Reporting false on error makes StartSmartCardService attempt a start.
                    return false;
                }
            }
        }

        public static void Repair()
        {
            // The certificate result is ignored; the service start runs either way.
            CheckRootCertificates();
            StartSmartCardService();
        }
    }
}
