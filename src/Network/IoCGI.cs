using System;
using System.Collections.Generic;
using InstallationMonitor.Data;

namespace InstallationMonitor.Network
{
    /// <summary>
    /// Reads a camera's input and output states and switches its outputs through ParamCGI.
    /// </summary>
    class IoCGI
    {
        private const string SetOutputURL = "http://{0}:{1}/axis-cgi/io/output.cgi?action={2}";

        private ServiceMgr myManager;

        public IoCGI(ServiceMgr theManager)
        {
            myManager = theManager;
        }

        public bool[] GetInputActiveState(Device theDevice)
        {
            return GetActiveState(theDevice, "input", theDevice.NbrOfInputs);
        }

        public bool[] GetOutputActiveState(Device theDevice)
        {
            return GetActiveState(theDevice, "output", theDevice.NbrOfOutputs);
        }

        /// <summary>
        /// Ports are numbered from 1 on the camera; index 0 of the result is port 1. Null when the
        /// request fails or a port is missing from the reply.
        /// </summary>
        private bool[] GetActiveState(Device theDevice, string theKind, int theCount)
        {
            string aPorts = "";
            for (int i = 1; i <= theCount; i++)
            {
                aPorts += (i > 1) ? "," + i : i.ToString();
            }

            Dictionary<String, String> aReply;
            DeviceStatus aStatus = myManager.ParamCGI.GetParameters(
                myManager.Adapter.GetCommunicationAddress(theDevice), theDevice.Port,
                myManager.CredentialsDB.GetAnyCredentials(theDevice.SerialNumber),
                "http://{0}:{1}/axis-cgi/io/" + theKind + ".cgi?checkactive=" + aPorts, out aReply);
            if (aStatus != DeviceStatus.OK)
            {
                return null;
            }

            bool[] aStates = new bool[theCount];
            for (int i = 0; i < theCount; i++)
            {
                string aValue;
                if (!aReply.TryGetValue(theKind + (i + 1), out aValue))
                {
                    return null;
                }
                aStates[i] = aValue == "active";
            }
            return aStates;
        }

        /// <summary>
        /// theOutputPort counts from 0; "/" activates and "\" (sent as %5C) deactivates.
        /// </summary>
        public DeviceStatus SetOutputActive(Device theDevice, int theOutputPort, bool theActive)
        {
            bool aResult;
            DeviceStatus aStatus = myManager.ParamCGI.SetParameter(
                myManager.Adapter.GetCommunicationAddress(theDevice), theDevice.Port,
                theDevice.SerialNumber, SetOutputURL,
                (theOutputPort + 1) + (theActive ? ":/" : ":%5C"), out aResult);
            if (aStatus == DeviceStatus.OK && !aResult)
            {
                return DeviceStatus.NotAccessible;
            }
            return aStatus;
        }
    }
}
