/*
 * Holds the application settings in memory with built-in defaults and moves them to and from
 * Settings.xml next to the executable. Loading and saving go through ConfigurationXml with
 * XmlSerializer, and the user name and password are stored as base64 of their ASCII bytes. Both
 * methods swallow every error: a failed load returns false and changes no setting, and a failed
 * save reports nothing.
 */
using System;
using System.Text;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;

namespace InstallationMonitor.Settings
{
    public class Configuration
    {
		private Int32 myDefaultPort;
		private String myUserName;
		private String myPassword;
		private Boolean myStartAsMonitor;
		private Boolean myDefaultScaleToFit;
		private Boolean myAllowMagnification;

        private String myFrameRate;
        private String myCompression;
        private String myResolution;
        private String myRotation;
        private String myChannel;

        public String Channel
        {
            get { return myChannel; }
            set { myChannel = value; }
        }

		public String FrameRate
		{
			get { return myFrameRate; }
			set { myFrameRate = value; }
		}

		public String Compression
		{
			get { return myCompression; }
			set { myCompression = value; }
		}

		public String Resolution
		{
			get { return myResolution; }
			set { myResolution = value; }
		}

		public String Rotation
		{
			get { return myRotation; }
			set { myRotation = value; }
		}

		public String UserName
		{
			get { return myUserName; }
			set { myUserName = value; }
		}

		public String Password
		{
			get { return myPassword; }
			set { myPassword = value; }
		}

		public Int32 DefaultPort
		{
			get { return myDefaultPort; }
			set { myDefaultPort = value; }
		}

		public Boolean StartAsMonitor
		{
			get { return myStartAsMonitor; }
			set { myStartAsMonitor = value; }
		}

		public Boolean DefaultScaleToFit
		{
			get { return myDefaultScaleToFit; }
			set { myDefaultScaleToFit = value; }
		}

		public Boolean AllowMagnification
		{
			get { return myAllowMagnification; }
			set { myAllowMagnification = value; }
		}

		/// <summary>
		/// These defaults stay in effect until a LoadSettings call succeeds.
		/// </summary>
		public Configuration(ServiceMgr theManager)
		{   
			myDefaultPort = 80;
			myUserName = "root";
			myPassword = "pass";
			myStartAsMonitor = false;
			myDefaultScaleToFit = true;
			myAllowMagnification = false;
			myFrameRate = "15";
			myCompression = "Default";
			myResolution = "Default";
			myRotation = "Default";
			myChannel = "Default";
		}

		private String GetFileName()
		{
			// Uses the directory of the file behind the executing assembly's first module, so the
			// path does not depend on the current directory.
			String startUpDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
			return Path.Combine(startUpDir, "Settings.xml");
		}

		public Boolean LoadSettings()
		{
			StreamReader reader = null;
			try
			{
				reader = new StreamReader(GetFileName());

				XmlSerializer serializer = new XmlSerializer(typeof(ConfigurationXml));
                ConfigurationXml setting = (ConfigurationXml)serializer.Deserialize(reader);

				// Both decodes run before any property is set, so a missing or malformed field
				// ends the load with every setting unchanged.
				Byte[] passwordBytes = Convert.FromBase64String(setting.Password);
				Byte[] userNameBytes = Convert.FromBase64String(setting.UserName);

				Channel = setting.Channel;
				Compression = setting.Compression;
				DefaultPort = setting.DefaultPort;
				FrameRate = setting.FrameRate;
				// ASCII decoding turns any byte above 127 into '?'.
				Password = Encoding.ASCII.GetString(passwordBytes, 0, passwordBytes.Length);
				Resolution = setting.Resolution;
				Rotation = setting.Rotation;
				StartAsMonitor = setting.StartAsMonitor;
				UserName = Encoding.ASCII.GetString(userNameBytes, 0, userNameBytes.Length);
				DefaultScaleToFit = setting.DefaultScaleToFit;
				AllowMagnification = setting.AllowMagnification;

				return true;
			}
			catch (Exception)
			{
			}
			finally
			{
				// Closed on every path, also when the file does not deserialize, so a later save can write it.
				if (reader != null)
					reader.Close();
			}

			return false;
		}

		public void SaveSettings()
		{
			StreamWriter writer = null;
			try
			{
				writer = new StreamWriter(GetFileName());

				XmlSerializer serializer = new XmlSerializer(typeof(ConfigurationXml));

                ConfigurationXml setting = new ConfigurationXml();

				setting.Channel = Channel;
                setting.Compression = Compression;
                setting.DefaultPort = DefaultPort;
                setting.FrameRate = FrameRate;
                // Encoding.ASCII replaces non-ASCII characters with '?', so such a password does
                // not come back unchanged after a save and load. A null password throws and ends
                // the save.
                setting.Password = Convert.ToBase64String(Encoding.ASCII.GetBytes(Password));
                setting.Resolution = Resolution;
                setting.Rotation = Rotation;
                setting.StartAsMonitor = StartAsMonitor;
                setting.UserName = Convert.ToBase64String(Encoding.ASCII.GetBytes(UserName));
				setting.DefaultScaleToFit = DefaultScaleToFit;
				setting.AllowMagnification = AllowMagnification;

                // XmlSerializer writes each public field of ConfigurationXml as an element with
                // the field's name.
                serializer.Serialize(writer, setting);
			}
			catch (Exception)
			{
			}
			finally
			{
				// Closed on every path, so a failed save releases the file as well.
				if (writer != null)
					writer.Close();
			}
		}
    }
}
