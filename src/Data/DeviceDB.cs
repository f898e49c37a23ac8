using System.Collections.Generic;

namespace InstallationMonitor.Data
{
    /// <summary>
    /// The known cameras, kept in memory as copies keyed by serial number.
    /// </summary>
    internal class DeviceDB
    {
        public delegate void DeviceUpdatedHandler(object theSender, Device theDevice);

        /// <summary>
        /// Raised on the caller's thread after every update, with a copy of the stored device.
        /// </summary>
        public event DeviceUpdatedHandler DeviceUpdated;

        private Dictionary<string, Device> myDevices;
        private ServiceMgr myManager;

        public DeviceDB(ServiceMgr theManager)
        {
            myDevices = new Dictionary<string, Device>();
            myManager = theManager;
        }

        /// <summary>
        /// Stores a copy, replacing an older entry with the same serial number.
        /// </summary>
        public void UpdateDevice(Device theDevice)
        {
            Device aCopy = theDevice.Copy();
            lock (myDevices)
            {
                myDevices[aCopy.SerialNumber] = aCopy;
            }

            DeviceUpdatedHandler aHandler = DeviceUpdated;
            if (aHandler != null)
            {
                aHandler(this, aCopy.Copy());
            }
        }

        /// <summary>
        /// Returns copies, so the caller may keep them while the database changes.
        /// </summary>
        public List<Device> GetDevices()
        {
            List<Device> aDevices = new List<Device>();
            lock (myDevices)
            {
                foreach (Device aDevice in myDevices.Values)
                {
                    aDevices.Add(aDevice.Copy());
                }
            }
            return aDevices;
        }
    }
}
