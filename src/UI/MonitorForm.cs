/*
 * Shows a modal live camera view for one device and offers menus and arrow keys to move the PTZ
 * head, switch DC auto-iris, reconnect and change image scaling. ShowDeviceMonitor must be called
 * first: it stores the manager and device, configures cameraControl from the configuration, then
 * blocks in ShowDialog. Stream starts, PTZ moves and iris changes run on pool threads.
 * EnableMenus(false) locks the Monitor menu before each of them, and result handlers that marshal
 * back to the UI thread unlock it again. UpdateMenuState derives the enabled and checked menu
 * states from whether the stream is running and from the device's flags.
 */
namespace InstallationMonitor.UI
{
	using System;

	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Threading;

	using InstallationMonitor.Data;
	using InstallationMonitor.Network;

	public partial class MonitorForm : System.Windows.Forms.Form
	{
		#region Fields

		private ServiceMgr myManager;
		private InstallationMonitor.Data.Device myDevice;

		/// <summary>
		/// Kept in a field so that Closing can unsubscribe the same delegate instance it
		/// subscribed.
		/// </summary>
		private CameraStateChangedHandler myCameraStateHandler;
        /// <summary>
        /// Created once in the constructor. Each serves both as the callback handed to JobStarter
        /// and as the delegate Invoke uses to re-enter the same method on the UI thread.
        /// </summary>
        private Process.JobStarter.AsyncJobBoolResult myPTZJobResult;
        private Process.JobStarter.AsyncJobBoolResult myAutoIrisResult;

        /// <summary>
        /// Invoke needs a delegate instance, and this type lets AsyncStartVideoStreamResult
        /// re-enter itself on the UI thread.
        /// </summary>
        private delegate void AsyncStartVideoStreamResultDelegate(bool theSuccess);
		#endregion
		#region Constructor / Dispose

		public MonitorForm()
		{
			InitializeComponent();
			WinCE.MaximizeFixMenu(this);

            myCameraStateHandler = new CameraStateChangedHandler(cameraControl_CameraStateChanged);
			cameraControl.CameraStateChanged += myCameraStateHandler;

            myPTZJobResult = new Process.JobStarter.AsyncJobBoolResult(PTZJobResult);
			myAutoIrisResult = new Process.JobStarter.AsyncJobBoolResult(AutoIrisJobResult);
		}

		#endregion
		#region Methods
		#region Monitor Start

		/// <summary>
		/// Sets myManager and myDevice, which every handler relies on. The Load event fires inside
		/// ShowDialog, after they are set, and this call returns only when the dialog closes.
		/// </summary>
		internal void ShowDeviceMonitor(ServiceMgr theManager, Device theDevice)
		{
			myManager = theManager;
			myDevice = theDevice;
			Text = theDevice.FriendlyName;	

	        cameraControl.HideOverlay = true;

			cameraControl.Credentials = theManager.CredentialsDB.GetAnyCredentials(theDevice.SerialNumber);
			// int.Parse throws FormatException if FrameRate is not an integer string, and nothing
			// here catches it.
			cameraControl.FPS = int.Parse(theManager.Configuration.FrameRate);
			cameraControl.Resolution = theManager.Configuration.Resolution;
			cameraControl.Rotation = theManager.Configuration.Rotation;
			cameraControl.Channel = theManager.Configuration.Channel;
			cameraControl.Compression = theManager.Configuration.Compression;
			cameraControl.Address = theManager.Adapter.GetCommunicationAddress(theDevice);
			cameraControl.Port = theDevice.Port;
			cameraControl.ScaleToFit = theManager.Configuration.DefaultScaleToFit;
			cameraControl.AllowMagnification = theManager.Configuration.AllowMagnification;

			// Runs before ShowDialog so the checked scaling and iris items match the configuration
			// and the device when the window first appears.
			UpdateMenuState();
			ShowDialog();
		}

		#endregion
		
		private void UpdateMenuState()
		{
			bool running = cameraControl.IsRunning;

			// The PTZ and iris submenus each require both a running stream and the matching device
			// capability.
			menuItemAutoIris.Enabled = running && myDevice.HaveDCIris;
			menuItemPTZ.Enabled = running && myDevice.PTZEnabled;

			menuItemImageActualSize.Checked = !cameraControl.ScaleToFit;
			menuItemImageScaleToFit.Checked = cameraControl.ScaleToFit;
			
			menuItemIrisEnabled.Checked = myDevice.DCIrisEnabled;
			menuItemIrisDisabled.Checked = !myDevice.DCIrisEnabled;
		}

		/// <summary>
		/// Disabling the top Monitor item blocks all of its submenus at once. MonitorForm_KeyDown
		/// also tests this item, so while a job is pending no new PTZ move starts.
		/// </summary>
		private void EnableMenus(bool theEnabled)
		{
			Cursor.Current = theEnabled ? Cursors.Default : Cursors.WaitCursor;
			menuItemMonitor.Enabled = theEnabled;
		}
		#endregion
		
		#region Handlers

		private void MonitorForm_Load(object sender, System.EventArgs e)
		{
            EnableMenus(false);
            // The stream start runs off the UI thread. The menus stay locked until
            // AsyncStartVideoStreamResult re-enables them.
            ThreadPool.QueueUserWorkItem(new WaitCallback(AsyncStartVideoStream));
		}

		private void MonitorForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Cursor.Current = Cursors.Default;
			// Unsubscribes before Stop, so any state change raised while stopping does not reach
			// this form.
			cameraControl.CameraStateChanged -= myCameraStateHandler;

			cameraControl.Stop();
		}

		private void timerUpdateFocus_Tick(object sender, System.EventArgs e)
		{
			if (cameraControl.IsRunning)
			{
				// Every 500 ms tick copies the average frame size into the indicator. While the
				// stream is stopped the indicator keeps its last value.
				focusIndicatorControl.CurrentAverageSize = cameraControl.AverageFrameSize;
			}
		}

		private void menuItemResetFocusIndicator_Click(object sender, System.EventArgs e)
		{
			focusIndicatorControl.ResetIndicator();
		}

		private void menuItemClose_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult closes the modal form, which returns control from ShowDialog in
			// ShowDeviceMonitor.
			DialogResult = DialogResult.OK;
		}
		
		private void menuItemReconnect_Click(object sender, System.EventArgs e)
		{
		    EnableMenus(false);
            // Follows the same path as Load. AsyncStartVideoStream stops a running stream before
            // starting it again.
            ThreadPool.QueueUserWorkItem(new WaitCallback(AsyncStartVideoStream));
		}
		private void menuItemImageScaleToFit_Click(object sender, System.EventArgs e)
		{
			cameraControl.ScaleToFit = true;
			UpdateMenuState();
		}

		private void menuItemImageActualSize_Click(object sender, System.EventArgs e)
		{
			cameraControl.ScaleToFit = false;
			UpdateMenuState();
		}

		private void menuItemIrisEnabled_Click(object sender, System.EventArgs e)
		{
			EnableMenus(false);

			myManager.JobStarter.AsyncSetAutoIris(myDevice, true, myAutoIrisResult);
		}

		private void menuItemIrisDisabled_Click(object sender, System.EventArgs e)
		{
			EnableMenus(false);
			
			myManager.JobStarter.AsyncSetAutoIris(myDevice, false, myAutoIrisResult);
		}

		private void PTZJobResult(bool theSuccess)
		{
			// JobStarter calls this on a pool thread, so it first marshals to the UI thread and
			// returns to avoid running twice. If the form was closed meanwhile, the
			// ObjectDisposedException is swallowed and the result is dropped.
			try
			{
				if (InvokeRequired)
				{
					Invoke(myPTZJobResult, new object[] {theSuccess});
					return;
				}

				EnableMenus(true);
				UpdateMenuState();
				if (!theSuccess)
				{
					MessageBox.Show(Properties.Resources.PtzCGI_Failed,
						Properties.Resources.MessageBox_Title_Monitor);
				}
			}
			catch(ObjectDisposedException)
			{
			}
		}

		private void AutoIrisJobResult(bool theSuccess)
		{
			try
			{
				if (InvokeRequired)
				{
					Invoke(myAutoIrisResult, new object[] {theSuccess});
					return;
				}

				// The menus are unlocked before any failure message, so they are usable again once
				// the message box is dismissed.
				EnableMenus(true);
				UpdateMenuState();

				if (!theSuccess)
				{
					MessageBox.Show(Properties.Resources.AutoIris_Change_Failed,
						Properties.Resources.MessageBox_Title_Monitor);
				}
			}
			catch(ObjectDisposedException)
			{
			}
		}

        /// <summary>
        /// Runs on a thread-pool thread. Menus stay disabled until the result comes back on the UI
        /// thread through AsyncStartVideoStreamResult.
        /// </summary>
        private void AsyncStartVideoStream(object theState)
        {
            // Stopping first lets Reconnect restart a stream that is still running. The bool from
            // Start is then passed on for marshalling to the UI thread.
            if (cameraControl.IsRunning)
                cameraControl.Stop();

            AsyncStartVideoStreamResult(cameraControl.Start());
        }

        private void AsyncStartVideoStreamResult(bool theSuccess)
        {
            try
            {
                if (InvokeRequired)
                {
                    Invoke(new AsyncStartVideoStreamResultDelegate(AsyncStartVideoStreamResult), new object[]{theSuccess});
                    return;
                }
                EnableMenus(true);

                if (!theSuccess)
                {
                    MessageBox.Show(Properties.Resources.Monitor_VideoStream_Start_Failed,
                        Properties.Resources.MessageBox_Title_Monitor);
                }
                // The indicator is reset after every start attempt, whether it succeeded or
                // failed.
                focusIndicatorControl.ResetIndicator();
                UpdateMenuState();
            }
            catch (ObjectDisposedException)
            {
            }
        }
		private void cameraControl_CameraStateChanged(object theSender, CameraState theState)
		{
			// The state event may arrive on another thread, so the call is re-invoked on the UI
			// thread before any menus are touched.
			if (InvokeRequired)
			{
				Invoke(new CameraStateChangedHandler(cameraControl_CameraStateChanged), new object[]{theSender, theState});
				return;
			}

			UpdateMenuState();

			// TCT-172576: If the camera control realizes its disconnected somewhere before
			// we want to, and if we are starting as a monitor for one device, we need to close
			// this monitor so we don't get stuck without being able to see all the devices.
			// Closes the monitor on a disconnect only when the program was started as a monitor
			// for a single device. Otherwise the form stays open and shows the disconnected state.
			if (theState == CameraState.Disconnected && myManager.Configuration.StartAsMonitor)
			{
				DialogResult = DialogResult.OK;
			}
		}

		private void MonitorForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Each arrow press queues one single-step move, and only when the stream runs, the
			// device supports PTZ and no job is pending.
			if (cameraControl.IsRunning && myDevice.PTZEnabled && menuItemMonitor.Enabled)
			{
				if (e.KeyCode == Keys.Up)
				{
                    EnableMenus(false);
                    myManager.JobStarter.AsyncPtzMove(myDevice, PtzMoveDirection.Up, myPTZJobResult);
				}
				if (e.KeyCode == Keys.Down)
				{
                    EnableMenus(false);
                    myManager.JobStarter.AsyncPtzMove(myDevice, PtzMoveDirection.Down, myPTZJobResult);
				}
				if (e.KeyCode == Keys.Left)
				{
                    EnableMenus(false);
                    myManager.JobStarter.AsyncPtzMove(myDevice, PtzMoveDirection.Left, myPTZJobResult);
				}
				if (e.KeyCode == Keys.Right)
				{
                    EnableMenus(false);
                    myManager.JobStarter.AsyncPtzMove(myDevice, PtzMoveDirection.Right, myPTZJobResult);
				}
			}
		}

		/// <summary>
		/// The arrow keys step the PTZ head in MonitorForm_KeyDown, so they don't move the focus.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if (keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left || keyData == Keys.Right)
			{
				// Returning false leaves the arrow key unhandled as a dialog key, so with
				// KeyPreview set it reaches MonitorForm_KeyDown.
				return false;
			}
			return base.ProcessDialogKey(keyData);
		}

		private void menuItemPTZTop_Click(object sender, System.EventArgs e)
		{
			EnableMenus(false);

			// The PTZ menu entries use MoveToEdge, and the Center entry passes
			// PtzMoveDirection.Center to it.
			myManager.JobStarter.AsyncPtzMoveToEdge(myDevice, PtzMoveDirection.Up, myPTZJobResult);
		}

		private void menuItemPTZLeft_Click(object sender, System.EventArgs e)
		{
			EnableMenus(false);

			myManager.JobStarter.AsyncPtzMoveToEdge(myDevice, PtzMoveDirection.Left, myPTZJobResult);
		}

		private void menuItemPTZCenter_Click(object sender, System.EventArgs e)
		{
			EnableMenus(false);

			myManager.JobStarter.AsyncPtzMoveToEdge(myDevice, PtzMoveDirection.Center, myPTZJobResult);
		}

		private void menuItemPTZRight_Click(object sender, System.EventArgs e)
		{
			EnableMenus(false);

			myManager.JobStarter.AsyncPtzMoveToEdge(myDevice, PtzMoveDirection.Right, myPTZJobResult);
		}

		private void menuItemPTZBottom_Click(object sender, System.EventArgs e)
		{
			EnableMenus(false);

			myManager.JobStarter.AsyncPtzMoveToEdge(myDevice, PtzMoveDirection.Down, myPTZJobResult);
		}

		private void MonitorForm_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
		{
			// Marking the request handled stops further help processing before the monitor window
			// section of the help file opens.
			hlpevent.Handled = true;
			HelpFile.ShowHelp(this, HelpFile.FileName + "#monitorwindow");
		}
		
		#endregion
	}
}
