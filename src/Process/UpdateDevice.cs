/*
 * Refreshes a Device from the camera it points to. The manager's adapter resolves a communication
 * address, and credentials come from the caller or else from the stored ones for the serial
 * number. ParamCGI then fetches one list of parameter groups. On an OK reply, the parameters found
 * are copied onto the device, and the device is rejected if its brand is not "AXIS" or if the
 * serial number or source count is missing. The request status is written to the device even when
 * the camera could not be read, so the return value tells whether the device was handled, not
 * whether it answered.
 */
using System;
using System.Collections.Generic;
using InstallationMonitor.Data;
using InstallationMonitor.Properties;
using System.Net;

namespace InstallationMonitor.Process
{
    class UpdateDevice
    {
        private ServiceMgr myManager;


        public UpdateDevice(ServiceMgr theManager)
        {
            myManager = theManager;
        }

        /// <summary>
        /// Returns false when no address is found or when a required parameter is missing or wrong.
        /// Fields set before that point stay changed, so a missing NbrOfSources still leaves the
        /// new serial number and I/O names in place.
        /// </summary>
        public Boolean Update(ref Device theDevice, NetworkCredential theCredential)
        {
            String address = myManager.Adapter.GetCommunicationAddress(theDevice);

            if (address != null)
            {
                Dictionary<String, String> parameters;
                NetworkCredential credential = theCredential;
                if (credential == null)
                {
                    credential = myManager.CredentialsDB.GetAnyCredentials(theDevice.SerialNumber);
                }
                // Each group in this list yields keys such as "root.Brand.Brand". Any name read by
                // a TryGetValue below must fall under one of these groups, or it never appears in
                // the dictionary.
                DeviceStatus status = myManager.ParamCGI.GetParameters(address, theDevice.Port,
                    credential,
                    "http://{0}:{1}/axis-cgi/admin/param.cgi?action=list" +
                    "&group=Brand.ProdShortName,Brand.ProdType,Brand.Brand,ImageSource.NbrOfSources,Properties.Image.Rotation,"+
                    "Properties.Image.Resolution,Properties.ImageSource.DCIris,Properties.System.SerialNumber,Network.UPnP.FriendlyName,"+
                    "Output,Input,Properties.Firmware.Version,Properties.PTZ.PTZ,ImageSource.I0.DCIris.Enabled", 
                    out parameters);

                if (status == DeviceStatus.OK)
                {
                    String value;
                    if (parameters.TryGetValue("root.Brand.Brand", out value))
                    {
                        if (value != "AXIS")
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }

                    if (parameters.TryGetValue("root.Properties.System.SerialNumber", out value))
                    {
                        // The camera's own serial replaces the device's, upper-cased; the
                        // stored-credential lookup above used the value from before this line.
                        theDevice.SerialNumber = value.ToUpper();
                    }
                    else
                    {
                        return false;
                    }

                    if (parameters.TryGetValue("root.Properties.ImageSource.DCIris", out value))
                    {
                        // Compared case-insensitively, so "Yes" and "yes" both set it. Any other
                        // value clears it, and a missing key leaves the old value.
                        theDevice.HaveDCIris = value.ToLower()=="yes";
                    }

                    if (parameters.TryGetValue("root.Properties.Firmware.Version", out value))
                    {
                        theDevice.FirmwareVersion = value;
                    }

                    if (parameters.TryGetValue("root.Network.UPnP.FriendlyName", out value))
                    {
                        theDevice.FriendlyName = value;
                    }

                    // The camera writes every name of the group list with a "root." prefix.
                    if (parameters.TryGetValue("root.Input.NbrOfInputs", out value))
                    {
                        try
                        {
                            // Example: "2" gives InputNames of length 2, filled from
                            // root.Input.I0.Name and root.Input.I1.Name, and a name the camera did
                            // not send stays null. A count of 0 or less leaves InputNames as it
                            // was, and a non-numeric count sets NbrOfInputs to 0.
                            theDevice.NbrOfInputs = Int32.Parse(value);

                            if (theDevice.NbrOfInputs > 0)
                            {
                                theDevice.InputNames = new String[theDevice.NbrOfInputs];
                                for (int i = 0; i < theDevice.NbrOfInputs; i++)
                                {
                                    parameters.TryGetValue(String.Format("root.Input.I{0}.Name", i), out theDevice.InputNames[i]);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            theDevice.NbrOfInputs = 0;
                        }
                    }

                    if (parameters.TryGetValue("root.Output.NbrOfOutputs", out value))
                    {
                        try
                        {
                            theDevice.NbrOfOutputs = Int32.Parse(value);

                            if (theDevice.NbrOfOutputs > 0)
                            {
                                theDevice.OutputNames = new String[theDevice.NbrOfOutputs];
                                for (int i = 0; i < theDevice.NbrOfOutputs; i++)
                                {
                                    // Same scheme as the inputs, with names under
                                    // root.Output.O{n}.Name.
                                    parameters.TryGetValue(String.Format("root.Output.O{0}.Name", i), out theDevice.OutputNames[i]);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            theDevice.NbrOfOutputs = 0;
                        }
                    }

                    if (parameters.TryGetValue("root.ImageSource.NbrOfSources", out value))
                    {
                        try
                        {
                            // An unparsable count falls back to one source, but a missing count
                            // rejects the device.
                            theDevice.NbrOfSources = Int32.Parse(value);
                        }
                        catch (Exception)
                        {
                            theDevice.NbrOfSources = 1;
                        }
                    }
                    else
                    {
                        return false;
                    }

                    if (parameters.TryGetValue("root.Brand.ProdShortName", out value))
                    {
                        theDevice.ProdShortName = value;
                    }

                    if (parameters.TryGetValue("root.Brand.ProdType", out value))
                    {
                        theDevice.ProdType = value;
                    }
                    
                    if (parameters.TryGetValue("root.Properties.PTZ.PTZ", out value))
                    {
                        theDevice.PTZEnabled = value.ToLower() == "yes";
                    }

                    if (parameters.TryGetValue("root.Properties.Image.Resolution", out value))
                    {
                        // Split on commas without trimming, so "640x480,320x240" gives two
                        // options, and a space after a comma stays in the next entry.
                        theDevice.ResolutionOptions = value.Split(',');
                    }

                    if (parameters.TryGetValue("root.Properties.Image.Rotation", out value))
                    {
                        theDevice.RotationOptions = value.Split(',');
                    }

                    if (parameters.TryGetValue("root.ImageSource.I0.DCIris.Enabled", out value))
                    {
                        // Compared case-sensitively, unlike HaveDCIris, so only a lowercase "yes"
                        // enables it.
                        theDevice.DCIrisEnabled = value=="yes";
                    }

                }

                // Reached for every status. NotAccessible or CredentialsMissmatch is recorded here
                // with a true return, and the device's earlier data is left in place.
                theDevice.DeviceStatus = status;
                return true;
            }
            return false;
        }
    }
}
