/*
 * Creates one instance of each application service and gives each one this manager, so the
 * services can reach each other through its read-only properties. The order of construction
 * matters. The configuration is created and its settings are loaded first. A service that looks up
 * another service through the manager while it is being constructed can only find the ones
 * assigned above it.
 */
using InstallationMonitor.Network ;
using InstallationMonitor.Data ;

using InstallationMonitor.Process ;

namespace InstallationMonitor
{
    public class ServiceMgr
    {
        internal IoCGI IoCGI
        {
            get { return myIoCGI; }
        }

        internal JobStarter JobStarter
        {
            get { return myJobStarter; }
        }

        internal PtzCGI PtzCGI
        {
            get { return myPtzCGI; }
        }

        internal ParamCGI ParamCGI
        {
            get { return myParamCGI; }
        }
        internal Network.Adapter Adapter
        {
            get { return myAdapter; }
        }

        internal UpdateDevice UpdateDevice
        {
            get { return myUpdateDevice; }
        }

        internal CredentialsDB CredentialsDB
        {
            get { return myCredentialsDB; }
        }

        internal DeviceDB DeviceDB
        {
            get { return myDeviceDB; }
        }

        internal DiscoverDevices DiscoverDevices
        {
            get { return myDiscoverDevices; }
        }

        internal Settings.Configuration Configuration
        {
            get { return myConfiguration; }
        }

        /// <summary>
        /// These fields are assigned only in the constructor, and the properties have no setters,
        /// so the instances stay the same for the life of the manager.
        /// </summary>
        private CredentialsDB myCredentialsDB;
        private DeviceDB myDeviceDB;
        private DiscoverDevices myDiscoverDevices;
        private Settings.Configuration myConfiguration;
        private UpdateDevice myUpdateDevice;
        private Adapter myAdapter;
        private ParamCGI myParamCGI;
        private PtzCGI myPtzCGI;
        private IoCGI myIoCGI;
        private JobStarter myJobStarter;

        public ServiceMgr()
        {
            myConfiguration = new Settings.Configuration(this);
            // Settings are loaded before any other service exists, so every later constructor gets
            // a manager whose configuration already holds the stored settings.
            myConfiguration.LoadSettings();
            myCredentialsDB = new CredentialsDB(this);
            myAdapter = new Adapter(this);
            myDeviceDB = new DeviceDB(this);
            myParamCGI = new ParamCGI(this);
            myPtzCGI = new PtzCGI(this);
            myIoCGI = new IoCGI(this);
            myJobStarter = new JobStarter(this);
            myUpdateDevice = new UpdateDevice(this);
            myDiscoverDevices = new DiscoverDevices(this);
        }
    }
}
