using System;

namespace InstallationMonitor.Data
{
    /// <summary>
    /// The possible states that a Device can be in.
    /// </summary>
    internal enum DeviceStatus { OK, NotAccessible, CredentialsMissmatch };

    /// <summary>
    /// Plain data record for one camera. Either IPAddress or AutoIPAddress holds the address, and
    /// the add dialog fills only one of them.
    /// </summary>
    internal class Device
    {
        private string myIPAddress;
        private string myAutoIPAddress;
        private string mySerialNumber;
        /// <summary>
        /// A new record counts as not accessible until a check sets another status.
        /// </summary>
        private DeviceStatus myDeviceStatus = DeviceStatus.NotAccessible;
        /// <summary>
        /// Other defaults are empty product and firmware strings and DC iris enabled. Counts are
        /// zero and the string arrays are null until filled.
        /// </summary>
        private int myPort = 80;
        private string myProdShortName = "";
        private string myProdType = "";
        private int myNbrOfSources;
        private string[] myRotationOptions;
        private string[] myResolutionOptions;
        private bool myHaveDCIris;
        private string myFriendlyName = "NETCAM";
        private int myNbrOfOutputs;
        private int myNbrOfInputs;
        private string myFirmwareVersion = "";
        private bool myPTZEnabled;
        private bool myDCIrisEnabled = true;
        private string[] myInputNames;
        private string[] myOutputNames;

        /// <summary>
        /// The IP address to this device
        /// </summary>
        public string IPAddress
        {
            get { return myIPAddress; }
            set { myIPAddress = value; }
        }
        /// <summary>
        /// Holds the address when it starts with 169.254, as set by AddDeviceForm.
        /// </summary>
        public string AutoIPAddress
        {
            get { return myAutoIPAddress; }
            set { myAutoIPAddress = value; }
        }

        /// <summary>
        /// The serial number of this device
        /// </summary>
        public string SerialNumber
        {
            get { return mySerialNumber; }
            set { mySerialNumber = value; }
        }

        /// <summary>
        /// The current state of this device
        /// </summary>
        public DeviceStatus DeviceStatus
        {
            // The declaration order OK, NotAccessible, CredentialsMissmatch is also the ascending
            // order DeviceComparer uses for Status.
            get { return myDeviceStatus; }
            set { myDeviceStatus = value; }
        }

        /// <summary>
        /// The port that this device can be accessed through
        /// </summary>
        public int Port
        {
            get { return myPort; }
            set { myPort = value; }
        }
        
        /// <summary>
        /// The input names
        /// </summary>
        public string[] InputNames
        {
            get { return myInputNames; }
            set { myInputNames = value; }
        }
        
        /// <summary>
        /// The output names
        /// </summary>
        public string[] OutputNames
        {
            get { return myOutputNames; }
            set { myOutputNames = value; }
        }
        
        /// <summary>
        /// Is the DC iris enabled
        /// </summary>
        public bool DCIrisEnabled
        {
            get { return myDCIrisEnabled; }
            set { myDCIrisEnabled = value; }
        }

        /// <summary>
        /// The short name of the product
        /// </summary>
        public string ProdShortName
        {
            get { return myProdShortName; }
            set { myProdShortName = value; }
        }

        /// <summary>
        /// Type of the product
        /// </summary>
        public string ProdType
        {
            get { return myProdType; }
            set { myProdType = value; }
        }

        /// <summary>
        /// Number of video sources
        /// </summary>
        public int NbrOfSources
        {
            get { return myNbrOfSources; }
            set { myNbrOfSources = value; }
        }

        /// <summary>
        /// Available rotation options
        /// </summary>
        public string[] RotationOptions
        {
            get { return myRotationOptions; }
            set { myRotationOptions = value; }
        }

        /// <summary>
        /// Available resolutions
        /// </summary>
        public string[] ResolutionOptions
        {
            get { return myResolutionOptions; }
            set { myResolutionOptions = value; }
        }

        /// <summary>
        /// Does it have a DC iris
        /// </summary>
        public bool HaveDCIris
        {
            get { return myHaveDCIris; }
            set { myHaveDCIris = value; }
        }

        /// <summary>
        /// The friendly name of the device
        /// </summary>
        public string FriendlyName
        {
            get { return myFriendlyName; }
            set { myFriendlyName = value; }
        }

        /// <summary>
        /// The number of DO ports
        /// </summary>
        public int NbrOfOutputs
        {
            get { return myNbrOfOutputs; }
            set { myNbrOfOutputs = value; }
        }

        /// <summary>
        /// The number of DI ports
        /// </summary>
        public int NbrOfInputs
        {
            get { return myNbrOfInputs; }
            set { myNbrOfInputs = value; }
        }

        /// <summary>
        /// The firmware version
        /// </summary>
        public string FirmwareVersion
        {
            get { return myFirmwareVersion; }
            set { myFirmwareVersion = value; }
        }

        /// <summary>
        /// Is the PTZ enabled
        /// </summary>
        public bool PTZEnabled
        {
            get { return myPTZEnabled; }
            set { myPTZEnabled = value; }
        }

        /// <summary>
        /// Returns a copy
        /// </summary>
        /// <returns></returns>
        public Device Copy()
        {
            // This is a shallow copy. The five string arrays are shared with the original, so
            // editing an element in one shows in the other. Assign new arrays instead of changing
            // them in place.
            Device aCopy = new Device();
            aCopy.myIPAddress = myIPAddress;
            aCopy.myAutoIPAddress = myAutoIPAddress;
            aCopy.mySerialNumber = mySerialNumber;
            aCopy.myDeviceStatus = myDeviceStatus;
            aCopy.myPort = myPort;
            aCopy.myProdShortName = myProdShortName;
            aCopy.myProdType = myProdType;
            aCopy.myNbrOfSources = myNbrOfSources;
            aCopy.myRotationOptions = myRotationOptions;
            aCopy.myResolutionOptions = myResolutionOptions;
            aCopy.myHaveDCIris = myHaveDCIris;
            aCopy.myFriendlyName = myFriendlyName;
            aCopy.myNbrOfOutputs = myNbrOfOutputs;
            aCopy.myNbrOfInputs = myNbrOfInputs;
            aCopy.myFirmwareVersion = myFirmwareVersion;
            aCopy.myPTZEnabled = myPTZEnabled;
            aCopy.myDCIrisEnabled = myDCIrisEnabled;
            // Set through the properties, which assign the same fields as the lines above.
            aCopy.InputNames = myInputNames;
            aCopy.OutputNames = myOutputNames;
            return aCopy;
        }
    }
}
