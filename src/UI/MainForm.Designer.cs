namespace InstallationMonitor.UI
{
	using System.Windows.Forms;
	using System.ComponentModel;

	public partial class MainForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuItemMonitor = new System.Windows.Forms.MenuItem();
            this.menuItemMenu = new System.Windows.Forms.MenuItem();
            this.menuItemMonitorSettings = new System.Windows.Forms.MenuItem();
            this.menuItemIOPorts = new System.Windows.Forms.MenuItem();
            this.menuItemProperties = new System.Windows.Forms.MenuItem();
            this.menuItemDeviceSplitter = new System.Windows.Forms.MenuItem();
            this.menuItemAddDevice = new System.Windows.Forms.MenuItem();
            this.menuItemRefresh = new System.Windows.Forms.MenuItem();
            this.menuItemRefreshSplitter = new System.Windows.Forms.MenuItem();
            this.menuItemSettings = new System.Windows.Forms.MenuItem();
            this.menuItemInformation = new System.Windows.Forms.MenuItem();
            this.menuItemHelp = new System.Windows.Forms.MenuItem();
            this.menuItemHelpSplitter = new System.Windows.Forms.MenuItem();
            this.menuItemExit = new System.Windows.Forms.MenuItem();
            this.listViewDevices = new System.Windows.Forms.ListView();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderAddress = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderStatus = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderSerialNumber = new System.Windows.Forms.ColumnHeader();
            this.labelNetwork = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuItemMonitor);
            this.mainMenu.MenuItems.Add(this.menuItemMenu);
            // 
            // menuItemMonitor
            // 
            this.menuItemMonitor.Text = "Monitor";
            this.menuItemMonitor.Click += new System.EventHandler(this.menuItemMonitor_Click);
            // 
            // menuItemMenu
            // 
            this.menuItemMenu.MenuItems.Add(this.menuItemMonitorSettings);
            this.menuItemMenu.MenuItems.Add(this.menuItemIOPorts);
            this.menuItemMenu.MenuItems.Add(this.menuItemProperties);
            this.menuItemMenu.MenuItems.Add(this.menuItemDeviceSplitter);
            this.menuItemMenu.MenuItems.Add(this.menuItemAddDevice);
            this.menuItemMenu.MenuItems.Add(this.menuItemRefresh);
            this.menuItemMenu.MenuItems.Add(this.menuItemRefreshSplitter);
            this.menuItemMenu.MenuItems.Add(this.menuItemSettings);
            this.menuItemMenu.MenuItems.Add(this.menuItemInformation);
            this.menuItemMenu.MenuItems.Add(this.menuItemHelp);
            this.menuItemMenu.MenuItems.Add(this.menuItemHelpSplitter);
            this.menuItemMenu.MenuItems.Add(this.menuItemExit);
            this.menuItemMenu.Text = "Menu";
            // 
            // menuItemMonitorSettings
            // 
            this.menuItemMonitorSettings.Text = "Monitor Settings";
            this.menuItemMonitorSettings.Click += new System.EventHandler(this.menuItemMonitorSettings_Click);
            // 
            // menuItemIOPorts
            // 
            this.menuItemIOPorts.Text = "I/O Ports";
            this.menuItemIOPorts.Click += new System.EventHandler(this.menuItemIOPorts_Click);
            // 
            // menuItemProperties
            // 
            this.menuItemProperties.Text = "Properties";
            this.menuItemProperties.Click += new System.EventHandler(this.menuItemProperties_Click);
            // 
            // menuItemDeviceSplitter
            // 
            this.menuItemDeviceSplitter.Text = "-";
            // 
            // menuItemAddDevice
            // 
            this.menuItemAddDevice.Text = "Add Device";
            this.menuItemAddDevice.Click += new System.EventHandler(this.menuItemAddDevice_Click);
            // 
            // menuItemRefresh
            // 
            this.menuItemRefresh.Text = "Refresh";
            this.menuItemRefresh.Click += new System.EventHandler(this.menuItemRefresh_Click);
            // 
            // menuItemRefreshSplitter
            // 
            this.menuItemRefreshSplitter.Text = "-";
            // 
            // menuItemSettings
            // 
            this.menuItemSettings.Text = "Settings";
            this.menuItemSettings.Click += new System.EventHandler(this.menuItemSettings_Click);
            // 
            // menuItemInformation
            // 
            this.menuItemInformation.Text = "Information";
            this.menuItemInformation.Click += new System.EventHandler(this.menuItemInformation_Click);
            // 
            // menuItemHelp
            // 
            this.menuItemHelp.Text = "Help";
            this.menuItemHelp.Click += new System.EventHandler(this.menuItemHelp_Click);
            // 
            // menuItemHelpSplitter
            // 
            this.menuItemHelpSplitter.Text = "-";
            // 
            // menuItemExit
            // 
            this.menuItemExit.Text = "Exit";
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
            // 
            // listViewDevices
            // 
            this.listViewDevices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewDevices.Columns.Add(this.columnHeaderName);
            this.listViewDevices.Columns.Add(this.columnHeaderAddress);
            this.listViewDevices.Columns.Add(this.columnHeaderStatus);
            this.listViewDevices.Columns.Add(this.columnHeaderSerialNumber);
            this.listViewDevices.FullRowSelect = true;
            this.listViewDevices.Location = new System.Drawing.Point(3, 3);
            this.listViewDevices.MultiSelect = false;
            this.listViewDevices.Name = "listViewDevices";
            this.listViewDevices.Size = new System.Drawing.Size(234, 240);
            this.listViewDevices.TabIndex = 0;
            this.listViewDevices.View = System.Windows.Forms.View.Details;
            this.listViewDevices.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewDevices_ColumnClick);
            this.listViewDevices.SelectedIndexChanged += new System.EventHandler(this.listViewDevices_SelectedIndexChanged);
            // 
            // columnHeaderName
            // 
            this.columnHeaderName.Text = "Name";
            this.columnHeaderName.Width = 80;
            // 
            // columnHeaderAddress
            // 
            this.columnHeaderAddress.Text = "Address";
            this.columnHeaderAddress.Width = 80;
            // 
            // columnHeaderStatus
            // 
            this.columnHeaderStatus.Text = "Status";
            this.columnHeaderStatus.Width = 70;
            // 
            // columnHeaderSerialNumber
            // 
            this.columnHeaderSerialNumber.Text = "Serial Number";
            this.columnHeaderSerialNumber.Width = 90;
            // 
            // labelNetwork
            // 
            this.labelNetwork.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelNetwork.Location = new System.Drawing.Point(3, 247);
            this.labelNetwork.Name = "labelNetwork";
            this.labelNetwork.Size = new System.Drawing.Size(234, 18);
            this.labelNetwork.Text = "Network:";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.labelNetwork);
            this.Controls.Add(this.listViewDevices);
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Text = "Installation Monitor";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.MainForm_HelpRequested);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.ResumeLayout(false);
		}

		private MainMenu mainMenu;
		private MenuItem menuItemMonitor;
		private MenuItem menuItemMenu;
		private MenuItem menuItemMonitorSettings;
		private MenuItem menuItemIOPorts;
		private MenuItem menuItemProperties;
		private MenuItem menuItemDeviceSplitter;
		private MenuItem menuItemAddDevice;
		private MenuItem menuItemRefresh;
		private MenuItem menuItemRefreshSplitter;
		private MenuItem menuItemSettings;
		private MenuItem menuItemInformation;
		private MenuItem menuItemHelp;
		private MenuItem menuItemHelpSplitter;
		private MenuItem menuItemExit;
		private ListView listViewDevices;
		private ColumnHeader columnHeaderName;
		private ColumnHeader columnHeaderAddress;
		private ColumnHeader columnHeaderStatus;
		private ColumnHeader columnHeaderSerialNumber;
		private Label labelNetwork;
	}

}
