/*
 * Plain data shape for Settings.xml. XmlSerializer maps each public field to an element and needs
 * the public parameterless constructor; UserName and Password hold base64 text.
 */
using System;
using System.Xml.Serialization;


namespace InstallationMonitor.Settings
{
    public class ConfigurationXml
    {
		public Int32 DefaultPort;
		public String UserName;
		public String Password;
		public Boolean StartAsMonitor;
		public Boolean DefaultScaleToFit;
		public Boolean AllowMagnification;

        public String FrameRate;
        public String Compression;
        public String Resolution;
        public String Rotation;
        public String Channel;

		public ConfigurationXml()
		{
		}
    }
}
