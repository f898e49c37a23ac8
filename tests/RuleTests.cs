/*
 * Checks, through xUnit facts, the rules and failure paths of device sorting, settings loading,
 * monitor matching, Bonjour discovery, MJPEG reading, device updates, address choice, the device
 * store, PTZ and I/O requests, monitor mode and help. Most facts start stub cameras or fake HTTP
 * listeners, then drive the real classes against them over loopback and assert the results or
 * statuses they report. Ports 18097 and 18098 are taken in turn by fakes and a stub camera, while
 * nothing listens on 18099, so that port stands for an unreachable camera.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using InstallationMonitor.Data;
using InstallationMonitor.Network;
using InstallationMonitor.Process;
using InstallationMonitor.Properties;
using InstallationMonitor.Settings;
using InstallationMonitor.Stubs;
using InstallationMonitor.UI;
using Xunit;

namespace InstallationMonitor.Tests
{
    /// <summary>
    /// The rules and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests : TestBase
    {
        /// <summary>
        /// Builds a device with only name, address, serial number and status set; every other field
        /// keeps the value a new Device gives it, so facts that need a port or source count set it
        /// afterwards.
        /// </summary>
        private static Device NewDevice(string theName, string theAddress, string theSerialNumber, DeviceStatus theStatus)
        {
            Device aDevice = new Device();
            aDevice.FriendlyName = theName;
            aDevice.IPAddress = theAddress;
            aDevice.SerialNumber = theSerialNumber;
            aDevice.DeviceStatus = theStatus;
            return aDevice;
        }

        [Fact]
        public void DeviceComparer_SortsByTheAssignedKey_AndTheSameKeyAgainReverses()
        {
            Device aFirst = NewDevice("Alpha", "10.0.0.2", "B", DeviceStatus.NotAccessible);
            Device aSecond = NewDevice("Bravo", "10.0.0.1", "A", DeviceStatus.OK);
            DeviceComparer aComparer = new DeviceComparer();

            // Choosing Name first sorts ascending, so Alpha before Bravo gives a negative result.
            aComparer.CurrentSortParameter = DeviceComparer.SortParameter.Name;
            Assert.True(aComparer.Compare(aFirst, aSecond) < 0);
            // Assigning the same key a second time flips the order, so the same pair now compares
            // positive.
            aComparer.CurrentSortParameter = DeviceComparer.SortParameter.Name;
            Assert.True(aComparer.Compare(aFirst, aSecond) > 0);
            aComparer.CurrentSortParameter = DeviceComparer.SortParameter.IPAddress;
            Assert.True(aComparer.Compare(aFirst, aSecond) > 0);
            aComparer.CurrentSortParameter = DeviceComparer.SortParameter.SerialNumber;
            Assert.True(aComparer.Compare(aFirst, aSecond) > 0);
            // By status the pair orders NotAccessible after OK.
            aComparer.CurrentSortParameter = DeviceComparer.SortParameter.Status;
            Assert.True(aComparer.Compare(aFirst, aSecond) > 0);

            // A missing value makes the pair equal.
            aSecond.SerialNumber = null;
            aComparer.CurrentSortParameter = DeviceComparer.SortParameter.SerialNumber;
            Assert.Equal(0, aComparer.Compare(aSecond, aFirst));
        }

        [Fact]
        public void Configuration_KeepsItsDefaults_WhenTheFileIsMissingOrItsLoginIsNotBase64()
        {
            Configuration aConfiguration = NewManager().Configuration;
            // With no settings file, LoadSettings returns false and every property checked below
            // stays at its default.
            Assert.False(aConfiguration.LoadSettings());
            Assert.Equal(new object[] { 80, "root", "pass", "15", "Default", false, true },
                new object[] { aConfiguration.DefaultPort, aConfiguration.UserName, aConfiguration.Password,
                    aConfiguration.FrameRate, aConfiguration.Channel, aConfiguration.StartAsMonitor, aConfiguration.DefaultScaleToFit });

            aConfiguration.DefaultPort = 8081;
            aConfiguration.SaveSettings();
            // The changed port is saved first, then a base64 token in the written file is swapped
            // for text that is not base64, so the next load meets a malformed login.
            File.WriteAllText(SettingsFile, File.ReadAllText(SettingsFile).Replace("cm9vdA==", "not base64!"));
            Configuration aLoaded = NewManager().Configuration;
            Assert.False(aLoaded.LoadSettings());
            // The failed load applies none of the saved values: the port saved as 8081 reads back
            // as the default 80.
            Assert.Equal(80, aLoaded.DefaultPort);
        }

        [Fact]
        public void MonitorMatchesDevice_NeedsTheChannelResolutionAndRotationOfTheSettings()
        {
            Configuration aConfiguration = NewManager().Configuration;
            Device aDevice = new Device();
            aDevice.NbrOfSources = 1;
            aDevice.ResolutionOptions = new[] { "320x240", "160x120" };
            aDevice.RotationOptions = new[] { "0", "180" };
            // With the default settings, a one-source device matches whatever options it lists.
            Assert.True(Utils.MonitorMatchesDevice(aConfiguration, aDevice));

            aConfiguration.Channel = "2";
            // Channel 2 is refused for a device reporting one source.
            Assert.False(Utils.MonitorMatchesDevice(aConfiguration, aDevice));
            aConfiguration.Channel = "1";
            aConfiguration.Resolution = "160x120";
            aConfiguration.Rotation = "180";
            // A resolution and a rotation that are both listed in the device's options match.
            Assert.True(Utils.MonitorMatchesDevice(aConfiguration, aDevice));
            aConfiguration.Resolution = "640x480";
            // 640x480 is not among the listed resolutions, so the match fails.
            Assert.False(Utils.MonitorMatchesDevice(aConfiguration, aDevice));
            aConfiguration.Resolution = "Default";
            aConfiguration.Rotation = "90";
            // Resolution Default passes, but rotation 90 is not listed, so the match still fails.
            Assert.False(Utils.MonitorMatchesDevice(aConfiguration, aDevice));
        }

        [Fact]
        public void Bonjour_ReportsAResponseOnce_AndRefusesAQueryATruncatedPacketAndOneWithoutSerialNumber()
        {
            // Reads the private static query packet through reflection, so the facts send the
            // exact bytes Bonjour holds as its request.
            byte[] aQuery = (byte[])typeof(Bonjour).GetField("AnnounceRequestPacket",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            // Keeps the queried name by dropping the 12-byte DNS header and the 4 trailing bytes
            // of type and class of the single question.
            byte[] aService = aQuery.Skip(12).Take(aQuery.Length - 16).ToArray();
            // Invokes the stub camera's private BuildResponse on that name, so each response
            // answers the service the query asked for.
            Func<string[], byte[]> aResponse = theArgs => (byte[])Call(new Camera(theArgs), "BuildResponse", (object)aService);
            byte[] aValid = aResponse(new[] { "--serial", "00408c00b001", "--address", "10.77.0.5", "--port", "8088" });
            // No port is given here; the expected event shows 8081 reported for it.
            byte[] anAutoIP = aResponse(new[] { "--serial", "00408C00B002", "--address", "169.254.3.4" });
            // Renaming the key keeps the packet the same length, since both spellings have 11
            // characters, but leaves no serial number to find.
            byte[] aNoSerial = Encoding.ASCII.GetBytes(Encoding.ASCII.GetString(aValid).Replace("macaddress=", "macaddrezz="));

            List<BonjourEventArgs> anEvents = new List<BonjourEventArgs>();
            Bonjour aBonjour = new Bonjour();
            // The first event's handler fails; discovery goes on with the next packets.
            aBonjour.DiscoveryUpdate += (theSender, theArgs) =>
            {
                lock (anEvents) anEvents.Add(theArgs);
                // The serial number is compared in upper case although the camera was started with
                // lower-case hex, because the event reports it upper-cased.
                if (theArgs.SerialNumber == "00408C00B001")
                    throw new InvalidOperationException();
            };
            aBonjour.Start();
            try
            {
                using (UdpClient aSender = new UdpClient())
                {
                    IPEndPoint aTarget = new IPEndPoint(IPAddress.Loopback, 5353);
                    // Sent in order: the query itself, a response cut short by 20 bytes, one
                    // without a serial number, the valid response twice and the auto-IP one. Only
                    // the first valid response and the auto-IP one are expected as events.
                    foreach (byte[] aPacket in new[] { aQuery, aValid.Take(aValid.Length - 20).ToArray(), aNoSerial, aValid, aValid, anAutoIP })
                    {
                        aSender.Send(aPacket, aPacket.Length, aTarget);
                    }
                }
                WaitUntil(() => { lock (anEvents) return anEvents.Count == 2; });
                // Waiting after the two expected events lets any extra event, such as one for the
                // repeated response, arrive and fail the assert below.
                System.Threading.Thread.Sleep(300);
            }
            finally
            {
                // Stop sits in finally so the listener on port 5353 is released even when the wait
                // times out.
                aBonjour.Stop();
            }
            // An address lands in IPAddress or in AutoIPAddress depending on whether it is a
            // 169.254 address, and the other field stays empty.
            Assert.Equal(new[] { "00408C00B001|10.77.0.5||8088", "00408C00B002||169.254.3.4|8081" },
                anEvents.Select(theArgs => theArgs.SerialNumber + "|" + theArgs.IPAddress + "|" + theArgs.AutoIPAddress + "|" + theArgs.Port));
        }

        [Fact]
        public void MJPEGStreamReader_AsksForTheSettingsGiven_AndReadsFramesUntilStopped()
        {
            Camera aCamera = StartCamera("00408C00B003", "Pier", "pass");
            MJPEGStreamReader aReader = new MJPEGStreamReader();
            aReader.Address = "127.0.0.1";
            aReader.Port = PortOf(aCamera);
            // Options left at Default are left out of the URL, so only fps appears in the expected
            // query string.
            aReader.Resolution = aReader.Rotation = aReader.Compression = aReader.Channel = "Default";
            aReader.FPS = 20;
            aReader.Credentials = new NetworkCredential("root", "pass");
            Assert.Equal("http://127.0.0.1:" + aReader.Port + "/axis-cgi/mjpg/video.cgi?fps=20", aReader.CreateURL());

            List<StreamState> aStates = new List<StreamState>();
            aReader.StreamStateChanged += (theSender, theState) => { lock (aStates) aStates.Add(theState); };
            Assert.True(aReader.Start());
            // A positive average frame size shows that at least one frame has been read before the
            // current frame is taken.
            WaitUntil(() => aReader.GetAverageFrameSize() > 0);
            using (System.Drawing.Bitmap aFrame = aReader.GetCurrentFrame())
            {
                Assert.Equal(new System.Drawing.Size(320, 240), aFrame.Size);
            }
            aReader.Stop();
            WaitUntil(() => { lock (aStates) return aStates.Count == 2; });
            // Start and Stop each raise exactly one state change, Reading then Stopped.
            Assert.Equal(new[] { StreamState.Reading, StreamState.Stopped }, aStates.ToArray());
            Assert.False(aReader.IsRunning);

            // A Stop right after a Start waits for that worker, though its state handler is slow,
            // so that the next Start reads alone and goes on.
            aReader.StreamStateChanged += (theSender, theState) => { if (theState == StreamState.Reading) System.Threading.Thread.Sleep(300); };
            Assert.True(aReader.Start());
            // Stop comes while the first worker is still inside its 300 ms Reading handler.
            aReader.Stop();
            Assert.True(aReader.Start());
            // Waiting longer than the slow handler lets the first worker finish; the reader is
            // still running, so that worker's end does not stop the second Start.
            System.Threading.Thread.Sleep(1000);
            Assert.True(aReader.IsRunning);
            WaitUntil(() => aReader.GetAverageFrameSize() > 0);
            aReader.Stop();
        }

        [Fact]
        public void UpdateDevice_RefusesAnotherBrandAndMissingSerialNumberOrSourceCount_AndTellsLoginAndReachFailures()
        {
            ServiceMgr aManager = NewManager();
            // Builds a device at loopback with only address and port set, the least that Update is
            // given in these facts.
            Func<int, Device> aDeviceAt = thePort => { Device aDevice = new Device(); aDevice.IPAddress = "127.0.0.1"; aDevice.Port = thePort; return aDevice; };

            Camera aCamera = StartCamera("00408C00B004", "Quay", "pass");
            Device anOther = aDeviceAt(PortOf(aCamera));
            bool aChanged;
            // Changes the stub camera's brand through param.cgi with no credentials; the out flag
            // reports that the value changed.
            aManager.ParamCGI.SetParameter("127.0.0.1", PortOf(aCamera), null,
                "http://{0}:{1}/axis-cgi/admin/param.cgi?action=update&Brand.Brand={2}", "OTHER", out aChanged);
            Assert.True(aChanged);
            // A camera of another brand is refused: Update returns false rather than setting a
            // status.
            Assert.False(aManager.UpdateDevice.Update(ref anOther, null));

            string aBrand = "root.Brand.Brand=" + aCamera.GetParameter("Brand.Brand") + "\n";
            // Each fake reply carries the camera's brand but lacks one field: the first has no
            // serial number, the second no source count. Both are refused.
            foreach (string aReply in new[] { aBrand + "root.ImageSource.NbrOfSources=1\n", aBrand + "root.Properties.System.SerialNumber=1\n" })
            {
                // Every pass reuses port 18098, so each fake listener is closed before the next
                // one starts.
                HttpListener aFake = StartFakeCamera(18098, aReply);
                Device aDevice = aDeviceAt(18098);
                Assert.False(aManager.UpdateDevice.Update(ref aDevice, null));
                aFake.Close();
            }

            // A reply with a repeated key fails without keeping its connection: after two of
            // them a camera on that port is reached.
            HttpListener aRepeated = StartFakeCamera(18097, aBrand + aBrand);
            for (int i = 0; i < 2; i++)
            {
                Device aDevice = aDeviceAt(18097);
                // Both passes return true with NotAccessible, so a malformed reply counts as an
                // unreachable camera rather than a refusal.
                Assert.True(aManager.UpdateDevice.Update(ref aDevice, null));
                Assert.Equal(DeviceStatus.NotAccessible, aDevice.DeviceStatus);
            }
            aRepeated.Close();
            // A real stub camera now takes the port freed by closing the fake, and Update reports
            // it OK.
            StartCamera("00408C00B00A", "Dock", "pass", "--port", "18097");
            Device aLater = aDeviceAt(18097);
            Assert.True(aManager.UpdateDevice.Update(ref aLater, null));
            Assert.Equal(DeviceStatus.OK, aLater.DeviceStatus);

            Device aWrongLogin = aDeviceAt(PortOf(aCamera));
            // A wrong login still returns true; the failure is carried in DeviceStatus.
            Assert.True(aManager.UpdateDevice.Update(ref aWrongLogin, new NetworkCredential("root", "wrong")));
            Assert.Equal(DeviceStatus.CredentialsMissmatch, aWrongLogin.DeviceStatus);
            Device anUnreachable = aDeviceAt(18099);
            // Nothing listens on 18099, so the device is reported NotAccessible.
            Assert.True(aManager.UpdateDevice.Update(ref anUnreachable, null));
            Assert.Equal(DeviceStatus.NotAccessible, anUnreachable.DeviceStatus);
            Device aNoAddress = new Device();
            // A device without an address is refused outright with false.
            Assert.False(aManager.UpdateDevice.Update(ref aNoAddress, null));
        }

        [Fact]
        public void Adapter_ChoosesTheStateAndTheAddressByTheNetwork()
        {
            // The adapter in the test setup reports the single address 10.77.0.1.
            Assert.Equal(new[] { "10.77.0.1" }, NewManager().Adapter.GetNetworkAddresses());
            // An empty list means no network, and only 169.254 addresses mean AutoIP. Any other
            // address makes the state Normal, even beside a 169.254 one.
            Assert.Equal(NetworkState.NoNetwork, Adapter.GetNetworkState(new List<string>()));
            Assert.Equal(NetworkState.AutoIP, Adapter.GetNetworkState(new List<string> { "169.254.1.2" }));
            Assert.Equal(NetworkState.Normal, Adapter.GetNetworkState(new List<string> { "169.254.1.2", "10.0.0.1" }));

            Device aBoth = NewDevice("", "10.0.0.9", "", DeviceStatus.OK);
            aBoth.AutoIPAddress = "169.254.0.9";
            Device anAutoIPOnly = NewDevice("", null, "", DeviceStatus.OK);
            anAutoIPOnly.AutoIPAddress = "169.254.0.8";
            Device anIPOnly = NewDevice("", "10.0.0.7", "", DeviceStatus.OK);
            // In Normal the IP address is preferred and the auto-IP address is the fallback, and
            // AutoIP reverses that preference. NoNetwork yields null even when both addresses are
            // set.
            Assert.Equal("10.0.0.9", Adapter.GetCommunicationAddress(NetworkState.Normal, aBoth));
            Assert.Equal("169.254.0.8", Adapter.GetCommunicationAddress(NetworkState.Normal, anAutoIPOnly));
            Assert.Equal("169.254.0.9", Adapter.GetCommunicationAddress(NetworkState.AutoIP, aBoth));
            Assert.Equal("10.0.0.7", Adapter.GetCommunicationAddress(NetworkState.AutoIP, anIPOnly));
            Assert.Null(Adapter.GetCommunicationAddress(NetworkState.NoNetwork, aBoth));
        }

        [Fact]
        public void DeviceDB_ReplacesADeviceBySerialNumber_KeepsCopies_AndTellsEachUpdate()
        {
            DeviceDB aDatabase = NewManager().DeviceDB;
            List<string> anUpdates = new List<string>();
            aDatabase.DeviceUpdated += (theSender, theDevice) => anUpdates.Add(theDevice.FriendlyName);
            Device aDevice = NewDevice("Old", "10.0.0.1", "00408C00B005", DeviceStatus.NotAccessible);
            aDatabase.UpdateDevice(aDevice);
            aDevice.FriendlyName = "New";
            // The database stores a copy: renaming the caller's object afterwards leaves the
            // stored name Old.
            Assert.Equal("Old", aDatabase.GetDevices().Single().FriendlyName);
            // The same serial number replaces the stored entry rather than adding one, yet
            // DeviceUpdated fires on every call, three times in all.
            aDatabase.UpdateDevice(aDevice);
            aDatabase.UpdateDevice(NewDevice("Other", "10.0.0.2", "00408C00B006", DeviceStatus.OK));

            Assert.Equal(new[] { "Old", "New", "Other" }, anUpdates);
            Assert.Equal(new[] { "New", "Other" }, aDatabase.GetDevices().Select(theDevice => theDevice.FriendlyName).OrderBy(aName => aName));
        }

        [Fact]
        public void PtzAndIoRequests_FailOnAWrongLoginAnUnreachableCameraAndARefusal()
        {
            // The camera with PTZ and an output needs the password secret, not the master login;
            // the fixed camera has PTZ off.
            Camera aCamera = StartCamera("00408C00B007", "Mast", "secret", "--ptz", "on", "--outputs", "1");
            Camera aFixed = StartCamera("00408C00B008", "Wall", "pass", "--ptz", "off");
            ServiceMgr aManager = NewManager();
            Device aDevice = NewDevice("Mast", "127.0.0.1", "00408C00B007", DeviceStatus.OK);
            aDevice.Port = PortOf(aCamera);
            aDevice.NbrOfInputs = 1;

            // No stored login: the master login root/pass is wrong here.
            Assert.Equal(DeviceStatus.CredentialsMissmatch, aManager.PtzCGI.Move("127.0.0.1", aDevice.Port, aDevice.SerialNumber, PtzMoveDirection.Up));
            Assert.Equal(DeviceStatus.CredentialsMissmatch, aManager.PtzCGI.MoveToEdge("127.0.0.1", aDevice.Port, aDevice.SerialNumber, PtzMoveDirection.Left));
            // A failed I/O query returns null rather than a status.
            Assert.Null(aManager.IoCGI.GetInputActiveState(aDevice));

            aManager.CredentialsDB.SetDeviceCredentials(aDevice.SerialNumber, "root", "secret");
            // With the stored login the move succeeds, and moving to the left edge sets the stub's
            // pan to -170.
            Assert.Equal(DeviceStatus.OK, aManager.PtzCGI.MoveToEdge("127.0.0.1", aDevice.Port, aDevice.SerialNumber, PtzMoveDirection.Left));
            Assert.Equal(-170, aCamera.Pan);
            // Setting output 1 comes back NotAccessible even with the right login.
            Assert.Equal(DeviceStatus.NotAccessible, aManager.IoCGI.SetOutputActive(aDevice, 1, true));
            // A PTZ move on the camera with PTZ off comes back NotAccessible.
            Assert.Equal(DeviceStatus.NotAccessible, aManager.PtzCGI.Move("127.0.0.1", PortOf(aFixed), "00408C00B008", PtzMoveDirection.Up));

            aDevice.Port = 18099;
            // With nothing listening on 18099, PTZ fails with NotAccessible and the I/O query
            // below with null.
            Assert.Equal(DeviceStatus.NotAccessible, aManager.PtzCGI.Move("127.0.0.1", 18099, aDevice.SerialNumber, PtzMoveDirection.Down));
            Assert.Null(aManager.IoCGI.GetOutputActiveState(aDevice));
        }

        [Fact]
        public void MonitorMode_TakesOnlyTheFirstDeviceThatIsOKAndFits()
        {
            MainForm aForm = new MainForm();
            try
            {
                Device aDevice = NewDevice("Pole", "10.0.0.3", "00408C00B009", DeviceStatus.OK);
                aDevice.NbrOfSources = 1;
                // Refused while StartAsMonitor is off, its default.
                Assert.False(aForm.TakeMonitorModeDevice(aDevice));

                aForm.Manager.Configuration.StartAsMonitor = true;
                aDevice.DeviceStatus = DeviceStatus.NotAccessible;
                Assert.False(aForm.TakeMonitorModeDevice(aDevice));
                aDevice.DeviceStatus = DeviceStatus.OK;
                aForm.Manager.Configuration.Channel = "2";
                // Channel 2 does not fit a one-source device, as in the matching fact above.
                Assert.False(aForm.TakeMonitorModeDevice(aDevice));
                aForm.Manager.Configuration.Channel = "1";
                Assert.True(aForm.TakeMonitorModeDevice(aDevice));
                // Once a device has been taken, the same device is not taken a second time.
                Assert.False(aForm.TakeMonitorModeDevice(aDevice));
            }
            finally
            {
                // The form is closed in finally so a failing assert does not leave it open.
                CloseMainForm(aForm);
            }
        }

        [Fact]
        public void HelpFile_TellsWhenThePageIsMissing()
        {
            string aMoved = HelpFile.FileName + ".moved";
            // Moving the help file aside means ShowHelp cannot find the page.
            File.Move(HelpFile.FileName, aMoved);
            try
            {
                List<string> aMessages = Drive(() => HelpFile.ShowHelp(null, HelpFile.FileName + "#main"));
                // Exactly one message is shown, the generic failure text.
                Assert.Equal(new[] { Resources.Help_GenericFailure }, aMessages);
            }
            finally
            {
                // Restores the file even when an assert fails, so other facts still find the help
                // page.
                File.Move(aMoved, HelpFile.FileName);
            }
        }
    }
}
