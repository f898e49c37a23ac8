/*
 * Reads and writes camera parameters over HTTP. Each method fills in a URL template, sends one
 * request with a 12-second timeout and turns the outcome into a DeviceStatus. A 401 reply gives
 * CredentialsMissmatch and any other failure gives NotAccessible, while OK only means the camera
 * answered. GetParameters uses the credentials its caller passes; SetParameter looks up stored
 * ones through the ServiceMgr given at construction.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using InstallationMonitor.Data;

namespace InstallationMonitor.Network
{
    class ParamCGI
    {
        private ServiceMgr myManager;

        public ParamCGI(ServiceMgr theManager)
        {
            myManager = theManager;
        }

        public DeviceStatus GetParameters(String theAddress, Int32 thePort,
                            NetworkCredential theCredentials, String theURL, out Dictionary<String, String> theParameters)
        {
            theParameters = null;
            WebResponse resp = null;

            try
            {
                // theURL takes {0} for the host and {1} for the port, as in the param.cgi list
                // template that UpdateDevice passes.
                String URL = String.Format(theURL, theAddress, thePort);

                WebRequest req = WebRequest.Create(URL);
                req.Timeout = 12000; // 12 seconds
                req.Credentials = theCredentials;
                req.PreAuthenticate = true;
                resp = req.GetResponse();

                StreamReader reader = new StreamReader(resp.GetResponseStream());

                theParameters = new Dictionary<string, string>();

                while (true)
                {
                    String line = reader.ReadLine();
                    if (line == null)
                        break; // EOF

                    if (!line.StartsWith("#"))
                    {
                        // Lines starting with '#' and lines without '=' are skipped. The split is
                        // at the first '=', so "a=b=c" gives name "a" and value "b=c".
                        int pos = line.IndexOf('=');

                        if (pos != -1)
                        {
                            // A repeated name makes Add throw, which ends in NotAccessible with
                            // the partly filled dictionary left in theParameters.
                            theParameters.Add(line.Substring(0, pos), line.Substring(pos + 1));
                        }
                    }
                }

                reader.Close();

                return DeviceStatus.OK;


            }
            catch (System.Net.WebException webe)
            {
                // An error reply is closed in finally as well.
                resp = webe.Response;
                if (webe.Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)webe.Response).StatusCode == HttpStatusCode.Unauthorized)
                {
                    return DeviceStatus.CredentialsMissmatch;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Closed on every path: a reply left open holds one of the few connections to the camera.
                if (resp != null)
                    resp.Close();
            }

            return DeviceStatus.NotAccessible;
        }

        public DeviceStatus SetParameter(String theAddress, Int32 thePort,
                    String theSerialNumber, String theURL, String theValue, out bool theResult)
        {
            theResult = false;
            WebResponse resp = null;

            try
            {
                // Here {2} receives the value, which goes into the URL text exactly as given.
                String URL = String.Format(theURL, theAddress, thePort, theValue);

                WebRequest req = WebRequest.Create(URL);
                req.Timeout = 12000; // 12 seconds
                // Credentials are looked up by serial number here instead of being passed in by
                // the caller.
                req.Credentials = myManager.CredentialsDB.GetAnyCredentials(theSerialNumber);
                req.PreAuthenticate = true;
                resp = req.GetResponse();

                StreamReader reader = new StreamReader(resp.GetResponseStream());

                String reply = reader.ReadToEnd();
                // The search is case-sensitive, so only a lowercase "error" anywhere in the body
                // makes theResult false; the returned status is OK either way.
                theResult = reply.IndexOf("error") == -1;

                reader.Close();

                return DeviceStatus.OK;


            }
            catch (System.Net.WebException webe)
            {
                resp = webe.Response;
                if (webe.Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)webe.Response).StatusCode == HttpStatusCode.Unauthorized)
                {
                    return DeviceStatus.CredentialsMissmatch;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Closed on every path: a reply left open holds one of the few connections to the camera.
                if (resp != null)
                    resp.Close();
            }

            return DeviceStatus.NotAccessible;
        }
    }
}
