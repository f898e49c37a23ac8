namespace InstallationMonitor.UI
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;

	using InstallationMonitor.Data;
	using InstallationMonitor.Network;
	using InstallationMonitor.Process;
	using InstallationMonitor.Properties;

	/// <summary>
	/// The device list that every other screen opens from.
	/// </summary>
	public partial class MainForm : System.Windows.Forms.Form
	{
		#region Fields

		private ServiceMgr myManager;
		private DeviceComparer myComparer;
		private DeviceDB.DeviceUpdatedHandler myDeviceUpdatedHandler;
		/// <summary>
		/// Set while one of the menu's dialogs is open. Discovery is paused then, because
		/// JobStarter leaves it to its callers to keep jobs for one device from overlapping.
		/// </summary>
		private bool myDialogIsOpen;
		/// <summary>
		/// Monitor mode opens a monitor by itself only once after the start.
		/// </summary>
		private bool myMonitorModeDone;

		#endregion
		#region Constructor

		public MainForm()
		{
			InitializeComponent();
			WinCE.MaximizeFixMenu(this);
			// The handle exists before the first update can arrive, so every update is marshalled.
			CreateHandle();

			myManager = new ServiceMgr();
			myComparer = new DeviceComparer();
			// The comparer starts descending, so this first assignment sorts by name ascending.
			myComparer.CurrentSortParameter = DeviceComparer.SortParameter.Name;

			myDeviceUpdatedHandler = new DeviceDB.DeviceUpdatedHandler(DeviceDB_DeviceUpdated);
			myManager.DeviceDB.DeviceUpdated += myDeviceUpdatedHandler;
			// A SocketException here (the discovery port can't be bound) leaves the constructor,
			// and Program then shows Startup_BonjourFailed.
			myManager.DiscoverDevices.Start();
		}

		#endregion
		#region Methods

		internal ServiceMgr Manager
		{
			get { return myManager; }
		}

		private Device SelectedDevice
		{
			get
			{
				if (listViewDevices.SelectedItems.Count == 0)
				{
					return null;
				}
				return (Device)listViewDevices.SelectedItems[0].Tag;
			}
		}

		/// <summary>
		/// Fills the list from DeviceDB in the comparer's order, keeps the selection, and reads the
		/// network state again.
		/// </summary>
		internal void RefreshDeviceList()
		{
			Device aSelected = SelectedDevice;
			// Read once: each reading walks every network interface.
			NetworkState aNetworkState = myManager.Adapter.NetworkState;
			List<Device> aDevices = myManager.DeviceDB.GetDevices();
			aDevices.Sort(myComparer);

			listViewDevices.BeginUpdate();
			listViewDevices.Items.Clear();
			foreach (Device aDevice in aDevices)
			{
				string anAddress = Adapter.GetCommunicationAddress(aNetworkState, aDevice);
				ListViewItem anItem = new ListViewItem(aDevice.FriendlyName);
				anItem.SubItems.Add((anAddress != null) ? anAddress : Resources.DeviceList_Address_NA);
				anItem.SubItems.Add(Utils.StatusToString(aDevice.DeviceStatus));
				anItem.SubItems.Add(aDevice.SerialNumber);
				anItem.Tag = aDevice;
				listViewDevices.Items.Add(anItem);
				if (aSelected != null && aSelected.SerialNumber == aDevice.SerialNumber)
				{
					anItem.Selected = true;
				}
			}
			listViewDevices.EndUpdate();

			labelNetwork.Text = Resources.MainForm_Network + " " + Utils.NetworkStateToString(aNetworkState);

			UpdateMenuState();
		}

		private void UpdateMenuState()
		{
			Device aDevice = SelectedDevice;
			bool aDeviceOK = aDevice != null && aDevice.DeviceStatus == DeviceStatus.OK;

			menuItemMonitor.Enabled = aDeviceOK;
			menuItemMonitorSettings.Enabled = aDeviceOK;
			// IOForm lists both inputs and outputs.
			menuItemIOPorts.Enabled = aDeviceOK && aDevice.InputNames != null && aDevice.OutputNames != null;
			menuItemProperties.Enabled = aDevice != null;
		}

		/// <summary>
		/// True for the first device after the start that reaches the list with status OK and
		/// fits the monitor settings, when monitor mode is on and no dialog is open.
		/// </summary>
		internal bool TakeMonitorModeDevice(Device theDevice)
		{
			if (!myManager.Configuration.StartAsMonitor || myMonitorModeDone || myDialogIsOpen ||
				theDevice.DeviceStatus != DeviceStatus.OK ||
				!Utils.MonitorMatchesDevice(myManager.Configuration, theDevice))
			{
				return false;
			}
			myMonitorModeDone = true;
			return true;
		}

		/// <summary>
		/// Shows one of the menu's dialogs with discovery paused. theShow disposes the dialog after
		/// use: Mono's finalizer of an undisposed form can fail.
		/// </summary>
		private void RunDialog(Action theShow)
		{
			myDialogIsOpen = true;
			myManager.DiscoverDevices.Pause();
			try
			{
				theShow();
			}
			finally
			{
				myManager.DiscoverDevices.Resume();
				myDialogIsOpen = false;
				RefreshDeviceList();
			}
		}

		private void ShowMonitor(Device theDevice)
		{
			RunDialog(delegate
			{
				// A device that doesn't fit the monitor settings asks for them first; Cancel
				// opens no monitor.
				if (!Utils.MonitorMatchesDevice(myManager.Configuration, theDevice))
				{
					using (MonitorSettingsForm aSettings = new MonitorSettingsForm(myManager.Configuration))
					{
						aSettings.Description = Resources.MonitorSettingsForm_Change;
						if (aSettings.ShowSettings(theDevice.ResolutionOptions, theDevice.RotationOptions,
							theDevice.NbrOfSources) != DialogResult.OK)
						{
							return;
						}
					}
				}
				using (MonitorForm aMonitor = new MonitorForm())
				{
					aMonitor.ShowDeviceMonitor(myManager, theDevice);
				}
			});
		}

		#endregion
		#region Handlers

		private void MainForm_Load(object sender, EventArgs e)
		{
			RefreshDeviceList();
		}

		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			myManager.DeviceDB.DeviceUpdated -= myDeviceUpdatedHandler;
			myManager.DiscoverDevices.Stop();
		}

		/// <summary>
		/// Runs on the thread that updated the database; the list is refreshed on the UI thread.
		/// </summary>
		private void DeviceDB_DeviceUpdated(object theSender, Device theDevice)
		{
			try
			{
				if (InvokeRequired)
				{
					BeginInvoke(myDeviceUpdatedHandler, new object[] { theSender, theDevice });
					return;
				}

				RefreshDeviceList();
				if (TakeMonitorModeDevice(theDevice))
				{
					ShowMonitor(theDevice);
				}
			}
			catch (ObjectDisposedException)
			{
			}
			catch (InvalidOperationException)
			{
				// The window is gone.
			}
		}

		private void listViewDevices_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// The columns stand in the order of SortParameter: Name, IPAddress, Status,
			// SerialNumber.
			myComparer.CurrentSortParameter = (DeviceComparer.SortParameter)e.Column;
			RefreshDeviceList();
		}

		private void listViewDevices_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateMenuState();
		}

		private void menuItemMonitor_Click(object sender, EventArgs e)
		{
			if (SelectedDevice != null)
			{
				ShowMonitor(SelectedDevice);
			}
		}

		private void menuItemMonitorSettings_Click(object sender, EventArgs e)
		{
			Device aDevice = SelectedDevice;
			if (aDevice != null)
			{
				RunDialog(delegate
				{
					using (MonitorSettingsForm aSettings = new MonitorSettingsForm(myManager.Configuration))
					{
						aSettings.ShowSettings(aDevice.ResolutionOptions, aDevice.RotationOptions, aDevice.NbrOfSources);
					}
				});
			}
		}

		private void menuItemIOPorts_Click(object sender, EventArgs e)
		{
			Device aDevice = SelectedDevice;
			if (aDevice != null)
			{
				RunDialog(delegate
				{
					using (IOForm aForm = new IOForm())
					{
						aForm.ShowIOForDevice(myManager, aDevice);
					}
				});
			}
		}

		private void menuItemProperties_Click(object sender, EventArgs e)
		{
			Device aDevice = SelectedDevice;
			if (aDevice != null)
			{
				RunDialog(delegate
				{
					using (DevicePropertiesForm aForm = new DevicePropertiesForm())
					{
						aForm.ShowProperties(aDevice);
					}
				});
			}
		}

		private void menuItemAddDevice_Click(object sender, EventArgs e)
		{
			RunDialog(delegate
			{
				using (AddDeviceForm aForm = new AddDeviceForm())
				{
					aForm.ShowAddDeviceDialog(myManager);
				}
			});
		}

		private void menuItemRefresh_Click(object sender, EventArgs e)
		{
			myManager.DiscoverDevices.ReJoinMulticastGroup();
			myManager.DiscoverDevices.Refresh();
		}

		private void menuItemSettings_Click(object sender, EventArgs e)
		{
			RunDialog(delegate
			{
				using (ApplicationSettingsForm aForm = new ApplicationSettingsForm())
				{
					aForm.ShowSettings(myManager.Configuration);
				}
			});
		}

		private void menuItemInformation_Click(object sender, EventArgs e)
		{
			RunDialog(delegate
			{
				using (InformationForm aForm = new InformationForm())
				{
					aForm.ShowInformationDialog(myManager);
				}
			});
		}

		private void menuItemHelp_Click(object sender, EventArgs e)
		{
			HelpFile.ShowHelp(this, HelpFile.FileName + "#main");
		}

		private void MainForm_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			hlpevent.Handled = true;
			HelpFile.ShowHelp(this, HelpFile.FileName + "#main");
		}

		private void menuItemExit_Click(object sender, EventArgs e)
		{
			Close();
		}

		#endregion
	}
}
