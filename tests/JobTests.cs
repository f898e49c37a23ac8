using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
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
    /// One test for each job of ../shared/JOBS.md, through the forms and ServiceMgr as the program
    /// joins them, against camera stand-ins.
    /// </summary>
    public class JobTests : TestBase
    {
        private static string[] Rows(ListView theList)
        {
            return theList.Items.Cast<ListViewItem>()
                .Select(anItem => string.Join("|", anItem.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(aSub => aSub.Text)))
                .ToArray();
        }

        [Fact]
        public void Job01_StartOpensTheDeviceListWithTheNetworkLine_AndABoundPortFails()
        {
            MainForm aForm = new MainForm();
            try
            {
                aForm.Show();
                WaitUntil(() => aForm.Visible);
                // Four columns match the four parts of every device row in the later tests: name,
                // address, status and serial number.
                Assert.Equal(4, ((ListView)Field(aForm, "listViewDevices")).Columns.Count);
                Assert.Equal(Resources.MainForm_Network + " " + Resources.Adapter_Status_Normal,
                    ((Label)Field(aForm, "labelNetwork")).Text);
            }
            finally
            {
                CloseMainForm(aForm);
            }

            // The discovery port held without sharing: the constructor fails as Program expects.
            using (Socket aBlocker = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                aBlocker.ExclusiveAddressUse = true;
                aBlocker.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Any, 5353));
                // Only the constructor runs here, so the SocketException has to come from building
                // the form, before any Show.
                Assert.Throws<SocketException>(() => new MainForm());
            }
        }

        [Fact]
        public void Job02And03_DiscoveryListsCamerasWithTheirStatus_AndRefreshReportsThemAgain()
        {
            StartCamera("00408C00A001", "Entrance", "pass");
            StartCamera("00408C00A002", "Parking", "secret");
            MainForm aForm = new MainForm();
            try
            {
                aForm.Show();
                ListView aList = (ListView)Field(aForm, "listViewDevices");
                WaitUntil(() => aList.Items.Count == 2);
                Assert.Equal(new[] {
                    "Entrance|127.0.0.1|" + Resources.DeviceList_Status_OK + "|00408C00A001",
                    "NETCAM|127.0.0.1|" + Resources.DeviceList_Status_InvalidCredentials + "|00408C00A002" }, Rows(aList));

                // A subscriber that fails ends only the update at hand: a second Refresh is reported too.
                List<string> anUpdated = new List<string>();
                // The handler may run on a thread other than the test's, so the list is locked
                // both here and in each poll; it throws after recording, so every reported update
                // fails inside it.
                aForm.Manager.DeviceDB.DeviceUpdated += (theSender, theDevice) =>
                {
                    lock (anUpdated) anUpdated.Add(theDevice.SerialNumber);
                    throw new InvalidOperationException();
                };
                Click(aForm, "menuItemRefresh_Click");
                WaitUntil(() => { lock (anUpdated) return anUpdated.Contains("00408C00A001") && anUpdated.Contains("00408C00A002"); });
                Click(aForm, "menuItemRefresh_Click");
                // With two cameras, a count of four or more means updates went on being reported
                // after the handler had thrown in earlier ones.
                WaitUntil(() => { lock (anUpdated) return anUpdated.Count >= 4; });
            }
            finally
            {
                CloseMainForm(aForm);
            }
        }

        [Fact]
        public void Job04_AColumnClickSortsTheList_AndASecondReversesIt()
        {
            MainForm aForm = new MainForm();
            try
            {
                aForm.Show();
                // The devices are added in the order Bravo, Alpha, Charlie, yet the rows are
                // expected as Alpha, Bravo, Charlie, so the list is in name order before any
                // column is clicked.
                string[] aNames = { "Bravo", "Alpha", "Charlie" };
                DeviceStatus[] aStatuses = { DeviceStatus.CredentialsMissmatch, DeviceStatus.NotAccessible, DeviceStatus.OK };
                for (int i = 0; i < 3; i++)
                {
                    Device aDevice = new Device();
                    aDevice.FriendlyName = aNames[i];
                    aDevice.SerialNumber = "SERIAL" + i;
                    // Device 1 has no address and is NotAccessible; the first expected row shows
                    // both its address and its status as not available.
                    aDevice.IPAddress = (i == 1) ? null : "10.77.0." + (i + 10);
                    aDevice.DeviceStatus = aStatuses[i];
                    aForm.Manager.DeviceDB.UpdateDevice(aDevice);
                }
                ListView aList = (ListView)Field(aForm, "listViewDevices");
                WaitUntil(() => aList.Items.Count == 3);
                Assert.Equal(new[] {
                    "Alpha|" + Resources.DeviceList_Address_NA + "|" + Resources.DeviceList_Status_NA + "|SERIAL1",
                    "Bravo|10.77.0.10|" + Resources.DeviceList_Status_InvalidCredentials + "|SERIAL0",
                    "Charlie|10.77.0.12|" + Resources.DeviceList_Status_OK + "|SERIAL2" }, Rows(aList));

                // The handler is called directly with column 2, the status. The expected order
                // puts OK (Charlie) first, NotAccessible (Alpha) second and CredentialsMissmatch
                // (Bravo) last, and a second click on the same column gives exactly the reverse.
                Call(aForm, "listViewDevices_ColumnClick", aList, new ColumnClickEventArgs(2));
                Assert.Equal(new[] { "Charlie", "Alpha", "Bravo" }, aList.Items.Cast<ListViewItem>().Select(anItem => anItem.Text));
                Call(aForm, "listViewDevices_ColumnClick", aList, new ColumnClickEventArgs(2));
                Assert.Equal(new[] { "Bravo", "Alpha", "Charlie" }, aList.Items.Cast<ListViewItem>().Select(anItem => anItem.Text));
            }
            finally
            {
                CloseMainForm(aForm);
            }
        }

        [Fact]
        public void Job05_AddDeviceChecksTheCamera_AndGivesEachOutcomeItsMessage()
        {
            Camera aCamera = StartCamera("00408C00A005", "Gate", "secret");
            // Below the ports that the stand-ins take, where nothing listens.
            int aClosedPort = 18099;
            ServiceMgr aManager = NewManager();

            AddDeviceForm aForm = new AddDeviceForm();
            // Waits for the form to be usable again; it is placed after each attempt that reaches
            // the network, before the next one is typed.
            Func<bool> anEnabled = () => aForm.Enabled;
            // Fills every field of the form and presses Add; theMaster chooses the program's
            // master credentials over the root user and thePassword typed.
            Action<string, string, bool, string> anAdd = (theAddress, thePort, theMaster, thePassword) =>
            {
                ((TextBox)Field(aForm, "textBoxIPAddress")).Text = theAddress;
                ((TextBox)Field(aForm, "textBoxPort")).Text = thePort;
                ((CheckBox)Field(aForm, "checkBoxUseMasterCredentials")).Checked = theMaster;
                ((TextBox)Field(aForm, "textBoxUsername")).Text = "root";
                ((TextBox)Field(aForm, "textBoxPassword")).Text = thePassword;
                Click(aForm, "buttonAdd_Click");
            };
            string aPort = PortOf(aCamera).ToString();
            // Six attempts give six messages in order: a two-part address and a lettered one are
            // both refused as invalid, a port with a letter is refused, the master credentials
            // don't fit the camera's "secret", nothing answers on the closed port, and the right
            // password succeeds.
            List<string> aMessages = Drive(() => aForm.ShowAddDeviceDialog(aManager),
                () => { anAdd("127.0", aPort, true, ""); return true; },
                () => { anAdd("a.b.c", aPort, true, ""); return true; },
                () => { anAdd("127.0.0.1", "80a", true, ""); return true; },
                () => { anAdd("127.0.0.1", aPort, true, ""); return true; },
                anEnabled,
                () => { anAdd("127.0.0.1", aClosedPort.ToString(), false, "secret"); return true; },
                anEnabled,
                () => { anAdd("127.0.0.1", aPort, false, "secret"); return true; });
            aForm.Dispose();

            Assert.Equal(new[] { Resources.AddDeviceForm_IPAddress_Invalid, Resources.AddDeviceForm_IPAddress_Invalid,
                Resources.AddDeviceForm_Port_Invalid, Resources.AddDeviceForm_CredentialsMissmatch,
                Resources.AddDeviceForm_NA, Resources.AddDeviceForm_OK }, aMessages);
            Device aDevice = aManager.DeviceDB.GetDevices().Single();
            Assert.Equal("Gate", aDevice.FriendlyName);
            Assert.Equal(DeviceStatus.OK, aDevice.DeviceStatus);
            // The password typed is stored under the camera's serial number.
            Assert.Equal("secret", aManager.CredentialsDB.GetDeviceCredentials("00408C00A005").Password);
        }

        [Fact]
        public void Job06_PropertiesListTheCamerasNamesAndValues()
        {
            Camera aCamera = StartCamera("00408C00A007", "Lobby", "pass", "--inputs", "2", "--outputs", "1", "--ptz", "on", "--sources", "2");
            ServiceMgr aManager = NewManager();
            Device aDevice = AddDevice(aManager, aCamera);
            string[] aRows = null;
            using (DevicePropertiesForm aForm = new DevicePropertiesForm())
            {
                // The rows are read inside the step, while the form is open, and the step then
                // closes the form to end the dialog.
                Drive(() => aForm.ShowProperties(aDevice),
                    () => { aRows = Rows((ListView)Field(aForm, "listViewProperties")); aForm.Close(); return true; });
            }
            Assert.Contains(Resources.Properties_FriendlyName + "|Lobby", aRows);
            Assert.Contains(Resources.Properties_Status + "|" + Resources.DeviceList_Status_OK, aRows);
            // The I/O row joins both counts: 2 inputs and 1 output read as "Yes (2 Input - 1
            // Output)".
            Assert.Contains(Resources.Properties_IO + "|Yes (2 Input - 1 Output)", aRows);
            Assert.Contains(Resources.Properties_Channels + "|2", aRows);
            Assert.Contains(Resources.Properties_PTZ + "|" + Resources.Properties_Yes, aRows);
        }

        [Fact]
        public void Job07_IOPortsShowTheStates_AndAnOutputIsActivatedAndDeactivated()
        {
            // Two inputs and two outputs, with input 2 (counted from 1) active and both outputs
            // inactive at the start.
            Camera aCamera = StartCamera("00408C00A008", "Door", "pass", "--inputs", "2", "--outputs", "2", "--active-inputs", "2");
            ServiceMgr aManager = NewManager();
            Device aDevice = AddDevice(aManager, aCamera);
            using (IOForm aForm = new IOForm())
            {
                ListView anInputs = (ListView)Field(aForm, "listViewInput");
                ListView anOutputs = (ListView)Field(aForm, "listViewOutput");
                Func<int, string> anOutput = theIndex => anOutputs.Items[theIndex].SubItems[1].Text;
                // The first step waits until the state cells of input 1 and output 2 are filled,
                // so that the states have been read before they are checked.
                List<string> aMessages = Drive(() => aForm.ShowIOForDevice(aManager, aDevice),
                    () => anInputs.Items[0].SubItems[1].Text != "" && anOutput(1) != "",
                    () =>
                    {
                        Assert.Equal(new[] { "Input 1|" + Resources.IO_Inactive, "Input 2|" + Resources.IO_Active }, Rows(anInputs));
                        Assert.Equal(Resources.IO_Inactive, anOutput(1));
                        // Selecting row 1 makes output 2 the one that Activate and later
                        // Deactivate switch.
                        anOutputs.Items[1].Selected = true;
                        Click(aForm, "buttonActivate_Click");
                        return true;
                    },
                    () => anOutput(1) == Resources.IO_Active && ((Button)Field(aForm, "buttonDeactivate")).Enabled,
                    () => { Assert.True(aCamera.Outputs[1]); Click(aForm, "buttonDeactivate_Click"); return true; },
                    () => anOutput(1) == Resources.IO_Inactive && !aCamera.Outputs[1],
                    () => { aForm.Close(); return true; });
                // No message is expected anywhere in the sequence.
                Assert.Empty(aMessages);
            }
        }

        /// <summary>
        /// Opens the monitor of a camera through the main window's Monitor item and runs theSteps
        /// once video runs. The monitor's Close ends it with video running; frames still on their
        /// way are then painted while the main window goes on.
        /// </summary>
        private List<string> DriveMonitor(Camera theCamera, params Func<MonitorForm, bool>[] theSteps)
        {
            MainForm aMain = new MainForm();
            try
            {
                aMain.Show();
                // The device list then holds this camera in row 0, and selecting it makes it the
                // device the Monitor item opens.
                AddDevice(aMain.Manager, theCamera);
                ((ListView)Field(aMain, "listViewDevices")).Items[0].Selected = true;
                List<Func<bool>> aSteps = new List<Func<bool>>();
                // The test host lets a pool thread die silently of what would end the program, so
                // the frame loop runs on a timer of the test's that keeps what escapes UpdateFrame.
                List<Exception> aFaults = new List<Exception>();
                aSteps.Add(() =>
                {
                    // Until the monitor window is open there is no frame timer to replace.
                    if (OpenForm<MonitorForm>() == null)
                        return false;
                    CameraControl aVideo = (CameraControl)Field(OpenForm<MonitorForm>(), "cameraControl");
                    // The control's own frame timer is disposed first, so only the replacement
                    // below goes on calling UpdateFrame.
                    FieldInfo aTimer = typeof(CameraControl).GetField("myFrameTimer", BindingFlags.NonPublic | BindingFlags.Instance);
                    ((System.Threading.Timer)aTimer.GetValue(aVideo)).Dispose();
                    // Created stopped, with due time and period -1, and started with Change only
                    // once it sits in myFrameTimer, so anything UpdateFrame does through that
                    // field already finds this timer; a period of -1 makes each Change fire it
                    // once.
                    System.Threading.Timer aRecorder = new System.Threading.Timer(theState =>
                    {
                        try
                        {
                            Call(aVideo, "UpdateFrame", theState);
                        }
                        catch (Exception anException)
                        {
                            lock (aFaults) aFaults.Add(anException);
                        }
                    }, null, -1, -1);
                    aTimer.SetValue(aVideo, aRecorder);
                    aRecorder.Change(0, -1);
                    return true;
                });
                // Video counts as running once the control reports IsRunning and the Monitor menu
                // item is enabled again.
                aSteps.Add(() => ((CameraControl)Field(OpenForm<MonitorForm>(), "cameraControl")).IsRunning
                    && MenusEnabled(OpenForm<MonitorForm>()));
                foreach (Func<MonitorForm, bool> aStep in theSteps)
                {
                    // The foreach gives each lambda its own aStep, and each call looks the monitor
                    // up afresh through OpenForm.
                    aSteps.Add(() => aStep(OpenForm<MonitorForm>()));
                }
                aSteps.Add(() =>
                {
                    // The window takes a frame's time to go, as on a slow device, so that a frame
                    // is on its way to the closed monitor.
                    OpenForm<MonitorForm>().VisibleChanged += delegate { Thread.Sleep(200); };
                    Click(OpenForm<MonitorForm>(), "menuItemClose_Click");
                    return true;
                });
                // Clicking Monitor in the main window opens the monitor of the selected camera,
                // and the steps then run against that window.
                List<string> aMessages = Drive(() => Click(aMain, "menuItemMonitor_Click"), aSteps.ToArray());
                // After the steps a further second passes, so that frames still on their way reach
                // the closed monitor before the checks below.
                DateTime anEnd = DateTime.Now.AddSeconds(1);
                WaitUntil(() => DateTime.Now > anEnd);
                Assert.Null(OpenForm<MonitorForm>());
                // Any exception that UpdateFrame threw on the replacement timer, before or after
                // the close, fails the test here.
                lock (aFaults) Assert.Empty(aFaults);
                return aMessages;
            }
            finally
            {
                CloseMainForm(aMain);
            }
        }

        /// <summary>
        /// The tests wait on this after each camera command, before sending the next one or
        /// checking the result.
        /// </summary>
        private static bool MenusEnabled(MonitorForm theForm)
        {
            return ((MenuItem)Field(theForm, "menuItemMonitor")).Enabled;
        }

        [Fact]
        public void Job08_MonitorShowsVideoWithTheFocusIndicator_ScalesScrollsAndReconnects()
        {
            Camera aCamera = StartCamera("00408C00A009", "Yard", "pass");
            int aStartX = 0;
            // In order, the steps wait for a positive CurrentAverageSize on the focus indicator,
            // switch to actual size, wait for a horizontal position, scroll with a click at the
            // right edge and reconnect, then wait for the menus and the video to come back.
            List<string> aMessages = DriveMonitor(aCamera,
                theForm => ((FocusIndicatorControl)Field(theForm, "focusIndicatorControl")).CurrentAverageSize > 0,
                theForm =>
                {
                    Click(theForm, "menuItemImageActualSize_Click");
                    Assert.True(((MenuItem)Field(theForm, "menuItemImageActualSize")).Checked);
                    return true;
                },
                theForm => Field(Field(theForm, "cameraControl"), "myXPosition") != null,
                theForm =>
                {
                    CameraControl aVideo = (CameraControl)Field(theForm, "cameraControl");
                    aStartX = (int)Field(aVideo, "myXPosition");
                    // A left-button release at the right edge, halfway down, is expected to move
                    // the view right, raising myXPosition above where it started.
                    Call(aVideo, "CameraControl_MouseUp", aVideo, new MouseEventArgs(MouseButtons.Left, 1, aVideo.Width - 1, aVideo.Height / 2, 0));
                    Assert.True((int)Field(aVideo, "myXPosition") > aStartX);
                    Click(theForm, "menuItemReconnect_Click");
                    return true;
                },
                MenusEnabled,
                theForm => ((CameraControl)Field(theForm, "cameraControl")).IsRunning);
            Assert.Empty(aMessages);

            // Scaled to fit, a frame wider than a nearly square control fits its width, all of it shown.
            using (CameraControl aVideo = new CameraControl())
            using (System.Drawing.Bitmap aCanvas = new System.Drawing.Bitmap(300, 280))
            using (System.Drawing.Bitmap aFrame = new System.Drawing.Bitmap(640, 480))
            {
                aVideo.Size = aCanvas.Size;
                using (System.Drawing.Graphics aPainter = System.Drawing.Graphics.FromImage(aFrame))
                {
                    aPainter.Clear(System.Drawing.Color.Red);
                }
                ((System.Drawing.Graphics)Field(aVideo, "myGraphics")).Dispose();
                // The control's drawing surface is swapped for one on aCanvas, after the first is
                // disposed, so that what PaintBitmap draws can be read back pixel by pixel.
                typeof(CameraControl).GetField("myGraphics", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(aVideo, System.Drawing.Graphics.FromImage(aCanvas));
                Call(aVideo, "PaintBitmap", aFrame);
                // Fitting 640x480 into 300x280 uses the smaller factor, 300/640 = 0.46875 against
                // 280/480 of about 0.583, giving 300x225; the picture then covers the whole middle
                // row from column 0 to 299 but not the full height.
                Assert.Equal(System.Drawing.Color.Red.ToArgb(), aCanvas.GetPixel(0, 140).ToArgb());
                Assert.Equal(System.Drawing.Color.Red.ToArgb(), aCanvas.GetPixel(299, 140).ToArgb());
                // Row 10 staying unpainted means the 225 picture rows are not drawn from the top;
                // centred, they would start near row 27.
                Assert.NotEqual(System.Drawing.Color.Red.ToArgb(), aCanvas.GetPixel(150, 10).ToArgb());
            }

            // A colour set after construction is the one painted.
            using (FocusIndicatorControl anIndicator = new FocusIndicatorControl())
            using (System.Drawing.Bitmap aShot = new System.Drawing.Bitmap(anIndicator.Width, anIndicator.Height))
            {
                anIndicator.HighColor = System.Drawing.Color.Yellow;
                anIndicator.CurrentAverageSize = 100;
                anIndicator.CurrentAverageSize = 200;
                // DrawToBitmap paints the control into aShot without showing it, and the pixel
                // sampled lies three quarters across, halfway down.
                anIndicator.DrawToBitmap(aShot, new System.Drawing.Rectangle(System.Drawing.Point.Empty, aShot.Size));
                Assert.Equal(System.Drawing.Color.Yellow.ToArgb(), aShot.GetPixel(aShot.Width * 3 / 4, aShot.Height / 2).ToArgb());
            }
        }

        [Fact]
        public void Job09_ArrowKeysStepTheHead_AndThePtzMenuMovesItToAnEdge()
        {
            // These limits put the head at (-100 + 100) / 2 = 0 pan and (-50 + 50) / 2 = 0 tilt at
            // the start.
            Camera aCamera = StartCamera("00408C00A00A", "Dome", "pass", "--ptz", "on", "--pan", "-100,100", "--tilt", "-50,50");
            List<string> aMessages = DriveMonitor(aCamera,
                theForm =>
                {
                    Assert.True(((MenuItem)Field(theForm, "menuItemPTZ")).Enabled);
                    // A real key press (XTEST): the arrow keys reach KeyDown rather than moving the focus.
                    System.Diagnostics.Process.Start("xdotool", "key Up").WaitForExit();
                    return true;
                },
                theForm => aCamera.Tilt == 10 && MenusEnabled(theForm),
                theForm => { Click(theForm, "menuItemPTZRight_Click"); return true; },
                theForm => aCamera.Pan == 100 && MenusEnabled(theForm),
                theForm => { Click(theForm, "menuItemPTZBottom_Click"); return true; },
                theForm => aCamera.Tilt == -50 && MenusEnabled(theForm),
                theForm => { Click(theForm, "menuItemPTZCenter_Click"); return true; },
                theForm => aCamera.Pan == 0 && aCamera.Tilt == 0 && MenusEnabled(theForm));
            Assert.Empty(aMessages);
        }

        [Fact]
        public void Job10_AutoIrisIsSwitchedOnTheCameraAndInTheDeviceRecord()
        {
            Camera aCamera = StartCamera("00408C00A00B", "Hall", "pass", "--dciris", "on");
            List<string> aMessages = DriveMonitor(aCamera,
                theForm => { Click(theForm, "menuItemIrisDisabled_Click"); return true; },
                theForm => MenusEnabled(theForm) && ((MenuItem)Field(theForm, "menuItemIrisDisabled")).Checked,
                theForm =>
                {
                    // Disabling is checked in two places: the camera parameter has become no, and
                    // the single device record in the monitor's manager has DCIrisEnabled false.
                    Assert.Equal("no", aCamera.GetParameter("ImageSource.I0.DCIris.Enabled"));
                    Assert.False(((ServiceMgr)Field(theForm, "myManager")).DeviceDB.GetDevices().Single().DCIrisEnabled);
                    Click(theForm, "menuItemIrisEnabled_Click");
                    return true;
                },
                theForm => MenusEnabled(theForm) && ((MenuItem)Field(theForm, "menuItemIrisEnabled")).Checked);
            Assert.Empty(aMessages);
            // After re-enabling, the camera parameter reads yes again.
            Assert.Equal("yes", aCamera.GetParameter("ImageSource.I0.DCIris.Enabled"));
        }

        [Fact]
        public void Job11_MonitorSettingsAreAskedForWhenTheyDontFit_SavedAndUsedInTheVideoRequest()
        {
            Camera aCamera = StartCamera("00408C00A00C", "Shop", "pass", "--resolutions", "320x240,160x120", "--rotations", "0,180");
            MainForm aMain = new MainForm();
            try
            {
                Device aDevice = AddDevice(aMain.Manager, aCamera);
                aMain.Manager.Configuration.Resolution = "1024x768";
                Func<MonitorSettingsForm> aSettings = () => OpenForm<MonitorSettingsForm>();

                // Cancel opens no monitor.
                bool aMonitorSeen = false;
                // ShowMonitor is called directly; the step records whether a monitor is already
                // open while the settings form shows, just before Cancel is pressed.
                Drive(() => Call(aMain, "ShowMonitor", aDevice),
                    () => aSettings() != null,
                    () => { aMonitorSeen |= OpenForm<MonitorForm>() != null; Click(aSettings(), "buttonCancel_Click"); return true; });
                Assert.False(aMonitorSeen);

                System.Drawing.Bitmap aFrame = null;
                Drive(() => Call(aMain, "ShowMonitor", aDevice),
                    () => aSettings() != null,
                    () =>
                    {
                        // With a stored value the camera can't serve, the form's description is
                        // the one asking for a change.
                        Assert.Equal(Resources.MonitorSettingsForm_Change, aSettings().Description);
                        ((ComboBox)Field(aSettings(), "comboBoxResolution")).SelectedItem = "160x120";
                        ((ComboBox)Field(aSettings(), "comboBoxRotation")).SelectedItem = "180";
                        ((ComboBox)Field(aSettings(), "comboBoxFrameRate")).Text = "10";
                        ((ComboBox)Field(aSettings(), "comboBoxCompression")).Text = "40";
                        ((ComboBox)Field(aSettings(), "comboBoxChannel")).SelectedItem = "1";
                        Click(aSettings(), "buttonOK_Click");
                        return true;
                    },
                    () => OpenForm<MonitorForm>() != null && ((CameraControl)Field(OpenForm<MonitorForm>(), "cameraControl")).IsRunning,
                    () => (aFrame = ((MJPEGStreamReader)Field(Field(OpenForm<MonitorForm>(), "cameraControl"), "myReader")).GetCurrentFrame()) != null,
                    () =>
                    {
                        MJPEGStreamReader aReader = (MJPEGStreamReader)Field(Field(OpenForm<MonitorForm>(), "cameraControl"), "myReader");
                        // Each chosen value shows up in the video request: fps 10, resolution
                        // 160x120, rotation 180, compression 40 and camera 1, with date, clock and
                        // text set to 0.
                        Assert.EndsWith("video.cgi?fps=10&date=0&clock=0&text=0&resolution=160x120&rotation=180&compression=40&camera=1", aReader.CreateURL());
                        Click(OpenForm<MonitorForm>(), "menuItemClose_Click");
                        return true;
                    });
                Assert.Equal(new System.Drawing.Size(160, 120), aFrame.Size);
            }
            finally
            {
                CloseMainForm(aMain);
            }
            // A fresh manager reads the settings again, so these values must have been saved when
            // OK was pressed.
            Configuration aSaved = NewManager().Configuration;
            Assert.Equal(new[] { "160x120", "180", "10", "40", "1" },
                new[] { aSaved.Resolution, aSaved.Rotation, aSaved.FrameRate, aSaved.Compression, aSaved.Channel });
        }

        [Fact]
        public void Job12_ApplicationSettingsAreSaved_AndABadPortIsRefused()
        {
            ServiceMgr aManager = NewManager();
            // The form never touches AllowMagnification, yet it is expected to survive the save.
            aManager.Configuration.AllowMagnification = true;
            using (ApplicationSettingsForm aForm = new ApplicationSettingsForm())
            {
                // The first OK carries port "80a" and is expected to be refused with one message
                // while the form stays open; the second, with 8080, is accepted.
                List<string> aMessages = Drive(() => aForm.ShowSettings(aManager.Configuration),
                    () =>
                    {
                        ((ComboBox)Field(aForm, "comboBoxMonitorMode")).SelectedIndex = 0;
                        ((ComboBox)Field(aForm, "comboBoxVideoScale")).SelectedIndex = 1;
                        ((TextBox)Field(aForm, "textBoxDefaultPort")).Text = "80a";
                        Click(aForm, "buttonOK_Click");
                        return true;
                    },
                    () =>
                    {
                        Assert.True(aForm.Visible);
                        ((TextBox)Field(aForm, "textBoxDefaultPort")).Text = "8080";
                        Click(aForm, "buttonOK_Click");
                        return true;
                    });
                Assert.Equal(new[] { Resources.ApplicationSettings_Port_Invalid }, aMessages);
            }
            Configuration aSaved = NewManager().Configuration;
            // Index 0 of the monitor mode box is expected to give StartAsMonitor true, and index 1
            // of the video scale box DefaultScaleToFit false.
            Assert.True(aSaved.StartAsMonitor);
            Assert.False(aSaved.DefaultScaleToFit);
            Assert.Equal(8080, aSaved.DefaultPort);
            Assert.True(aSaved.AllowMagnification);
        }

        [Fact]
        public void Job13_SettingsXmlIsLoadedAtStart_WithTheLoginInBase64()
        {
            ServiceMgr aManager = NewManager();
            aManager.Configuration.UserName = "operator";
            aManager.Configuration.Password = "secret";
            aManager.Configuration.DefaultPort = 8081;
            // Saving writes SettingsFile, which the test then reads as plain text.
            aManager.Configuration.SaveSettings();

            string aText = File.ReadAllText(SettingsFile);
            // The user name and password are stored in Base64 rather than as they were typed, and
            // the fresh manager below reads back the values as typed.
            Assert.Contains("<UserName>b3BlcmF0b3I=</UserName>", aText);
            Assert.Contains("<Password>c2VjcmV0</Password>", aText);
            Configuration aLoaded = NewManager().Configuration;
            Assert.Equal(new object[] { "operator", "secret", 8081 }, new object[] { aLoaded.UserName, aLoaded.Password, aLoaded.DefaultPort });
        }

        [Fact]
        public void Job14_InformationShowsThePlatformAndTheNetwork()
        {
            ServiceMgr aManager = NewManager();
            string[] aRows = null;
            using (InformationForm aForm = new InformationForm())
            {
                Drive(() => aForm.ShowInformationDialog(aManager),
                    () => { aRows = Rows((ListView)Field(aForm, "listView")); aForm.Close(); return true; });
            }
            Assert.Contains(Resources.InformationForm_PlatformType + "|PocketPC", aRows);
            Assert.Contains(aRows, aRow => aRow.StartsWith(Resources.InformationForm_OEMInfo + "|Linux "));
            Assert.Contains(Resources.InformationForm_IPAddress + "|10.77.0.1", aRows);
            Assert.Contains(Resources.InformationForm_NetworkState + "|" + Resources.Adapter_Status_Normal, aRows);
            // The resolution varies with the screen, so only its label is checked.
            Assert.Contains(aRows, aRow => aRow.StartsWith(Resources.InformationForm_Resolution + "|"));
        }

        [Fact]
        public void Job15_EachScreensHelpAsksTheViewerForItsSection()
        {
            string aLog = Path.GetTempFileName();
            string aViewer = Path.GetTempFileName();
            // The viewer is a shell script that appends its first argument, the help location
            // asked for, to aLog.
            File.WriteAllText(aViewer, "#!/bin/sh\necho \"$1\" >> " + aLog + "\n");
            // chmod makes the script executable, so it can be started as the viewer.
            System.Diagnostics.Process.Start("chmod", "+x " + aViewer).WaitForExit();
            // The variable is cleared in the finally block, so that later tests don't start the
            // script.
            Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", aViewer);
            try
            {
                using (MonitorForm aMonitor = new MonitorForm())
                using (IOForm anIO = new IOForm())
                {
                    MainForm aMain = new MainForm();
                    try
                    {
                        foreach (Form aForm in new Form[] { aMain, aMonitor, anIO })
                        {
                            // Each form's handler is named after its type, such as
                            // MainForm_HelpRequested, and is called directly with an empty point.
                            Call(aForm, aForm.GetType().Name + "_HelpRequested", aForm, new HelpEventArgs(System.Drawing.Point.Empty));
                        }
                    }
                    finally
                    {
                        CloseMainForm(aMain);
                    }
                }
                // Each viewer runs as its own process, so the test waits for all three lines and
                // sorts them before comparing, as they may arrive in any order.
                WaitUntil(() => File.ReadAllLines(aLog).Length == 3);
                // Each screen asks for its own section: device, main and monitorwindow follow the
                // help file's name after a "#".
                Assert.Equal(new[] { HelpFile.FileName + "#device", HelpFile.FileName + "#main", HelpFile.FileName + "#monitorwindow" },
                    File.ReadAllLines(aLog).OrderBy(aLine => aLine));
                string aPage = File.ReadAllText(HelpFile.FileName);
                // Every section asked for has to exist as an id in the help page.
                Assert.All(new[] { "main", "device", "monitorwindow" }, aSection => Assert.Contains("id=\"" + aSection + "\"", aPage));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", null);
            }
        }

        [Fact]
        public void Job16_MonitorModeOpensTheFirstFittingCamera_AndADisconnectReturnsToTheList()
        {
            ServiceMgr aSetup = NewManager();
            // StartAsMonitor is saved before the MainForm is built, so the new form starts in
            // monitor mode.
            aSetup.Configuration.StartAsMonitor = true;
            aSetup.Configuration.SaveSettings();
            Camera aCamera = StartCamera("00408C00A010", "Road", "pass");

            MainForm aMain = new MainForm();
            try
            {
                bool aBackToList = false;
                List<string> aMessages = Drive(() => { aMain.Show(); WaitUntil(() => aBackToList, 15); },
                    () => OpenForm<MonitorForm>() != null && ((CameraControl)Field(OpenForm<MonitorForm>(), "cameraControl")).IsRunning,
                    () => { aCamera.Stop(); return true; },
                    () => aBackToList = OpenForm<MonitorForm>() == null);
                Assert.Empty(aMessages);
                // Going back to the list keeps the camera as the list's single row.
                Assert.Single(((ListView)Field(aMain, "listViewDevices")).Items);
            }
            finally
            {
                CloseMainForm(aMain);
            }
        }
    }
}
