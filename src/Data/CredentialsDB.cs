/*
 * Keeps one login per camera in a dictionary keyed by serial number. Every method locks on that
 * dictionary, so threads see whole entries. GetDeviceCredentials returns only a login that has
 * been stored. GetAnyCredentials falls back to the user name and password of the manager's
 * configuration when the serial is null or unknown. SetDeviceCredentials overwrites any earlier
 * entry for the same serial.
 */
using System.Collections.Generic;
using InstallationMonitor.Settings;
using System.Net;

namespace InstallationMonitor.Data
{
    /// <summary>
    /// The login stored for one camera.
    /// </summary>
    internal class Credentials
    {
        public string SerialNumber;
        public string UserName;
        public string Password;
    }

    internal class CredentialsDB
    {
        /// <summary>
        /// Keyed by serial number; this dictionary is also the lock object for all three methods.
        /// </summary>
        private Dictionary<string, Credentials> myCredentials;
        private ServiceMgr myManager;

        public CredentialsDB(ServiceMgr theManager)
        {
            myCredentials = new Dictionary<string, Credentials>();
            myManager = theManager;
        }

        public NetworkCredential GetAnyCredentials(string theSerialNumber)
        {
            lock (myCredentials)
            {
                Credentials cred;
                if (theSerialNumber != null && myCredentials.TryGetValue(theSerialNumber, out cred))
                {
                    // A new NetworkCredential is built from the stored strings on each call.
                    return new NetworkCredential(cred.UserName, cred.Password);
                }

                // The configuration is read at call time, so the fallback follows whatever user
                // name and password it holds at that moment.
                Configuration cfg = myManager.Configuration;
              return new NetworkCredential(cfg.UserName, cfg.Password);
            }
        }

        public NetworkCredential GetDeviceCredentials(string theSerialNumber)
        {
            lock (myCredentials)
            {
                Credentials cred;
                if (theSerialNumber != null && myCredentials.TryGetValue(theSerialNumber, out cred))
                {
                    return new NetworkCredential(cred.UserName, cred.Password);
                }
                // Null means no login is stored for this serial; unlike GetAnyCredentials there is
                // no fallback.
                return null;
            }
        }

        public void SetDeviceCredentials(string theSerialNumber, string theUserName, string thePassword)
        {
            lock (myCredentials)
            {
                Credentials cred = new Credentials();
                cred.SerialNumber = theSerialNumber;
                cred.UserName = theUserName;
                cred.Password = thePassword;

                // A null serial makes ContainsKey throw ArgumentNullException, so null cannot be
                // stored.
                if (myCredentials.ContainsKey(theSerialNumber))
                {
                    myCredentials[theSerialNumber] = cred;
                }
                else
                {
                    myCredentials.Add(theSerialNumber, cred);
                }
            }
        }

    }
}
