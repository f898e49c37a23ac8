namespace InstallationMonitor.UI
{
	using System.Windows.Forms;
	using System.ComponentModel;

	public partial class MonitorForm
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
            this.menuItemPTZ = new System.Windows.Forms.MenuItem();
            this.menuItemPTZTop = new System.Windows.Forms.MenuItem();
            this.menuItemPTZLeft = new System.Windows.Forms.MenuItem();
            this.menuItemPTZCenter = new System.Windows.Forms.MenuItem();
            this.menuItemPTZRight = new System.Windows.Forms.MenuItem();
            this.menuItemPTZBottom = new System.Windows.Forms.MenuItem();
            this.menuItemAutoIris = new System.Windows.Forms.MenuItem();
            this.menuItemIrisEnabled = new System.Windows.Forms.MenuItem();
            this.menuItemIrisDisabled = new System.Windows.Forms.MenuItem();
            this.menuItemAutoIrisSplitter = new System.Windows.Forms.MenuItem();
            this.menuItemReconnect = new System.Windows.Forms.MenuItem();
            this.menuItemReconnectSplitter = new System.Windows.Forms.MenuItem();
            this.menuItemResetFocusIndicator = new System.Windows.Forms.MenuItem();
            this.menuItemImage = new System.Windows.Forms.MenuItem();
            this.menuItemImageScaleToFit = new System.Windows.Forms.MenuItem();
            this.menuItemImageActualSize = new System.Windows.Forms.MenuItem();
            this.menuItemImageSplitter = new System.Windows.Forms.MenuItem();
            this.menuItemClose = new System.Windows.Forms.MenuItem();
            this.timerUpdateFocus = new System.Windows.Forms.Timer();
            this.focusIndicatorControl = new InstallationMonitor.UI.FocusIndicatorControl();
            this.cameraControl = new InstallationMonitor.UI.CameraControl();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuItemMonitor);
            // 
            // menuItemMonitor
            // 
            this.menuItemMonitor.MenuItems.Add(this.menuItemPTZ);
            this.menuItemMonitor.MenuItems.Add(this.menuItemAutoIris);
            this.menuItemMonitor.MenuItems.Add(this.menuItemAutoIrisSplitter);
            this.menuItemMonitor.MenuItems.Add(this.menuItemReconnect);
            this.menuItemMonitor.MenuItems.Add(this.menuItemReconnectSplitter);
            this.menuItemMonitor.MenuItems.Add(this.menuItemResetFocusIndicator);
            this.menuItemMonitor.MenuItems.Add(this.menuItemImage);
            this.menuItemMonitor.MenuItems.Add(this.menuItemImageSplitter);
            this.menuItemMonitor.MenuItems.Add(this.menuItemClose);
            this.menuItemMonitor.Text = "Monitor";
            // 
            // menuItemPTZ
            // 
            this.menuItemPTZ.MenuItems.Add(this.menuItemPTZTop);
            this.menuItemPTZ.MenuItems.Add(this.menuItemPTZLeft);
            this.menuItemPTZ.MenuItems.Add(this.menuItemPTZCenter);
            this.menuItemPTZ.MenuItems.Add(this.menuItemPTZRight);
            this.menuItemPTZ.MenuItems.Add(this.menuItemPTZBottom);
            this.menuItemPTZ.Text = "PTZ";
            // 
            // menuItemPTZTop
            // 
            this.menuItemPTZTop.Text = "Top";
            this.menuItemPTZTop.Click += new System.EventHandler(this.menuItemPTZTop_Click);
            // 
            // menuItemPTZLeft
            // 
            this.menuItemPTZLeft.Text = "Left";
            this.menuItemPTZLeft.Click += new System.EventHandler(this.menuItemPTZLeft_Click);
            // 
            // menuItemPTZCenter
            // 
            this.menuItemPTZCenter.Text = "Center";
            this.menuItemPTZCenter.Click += new System.EventHandler(this.menuItemPTZCenter_Click);
            // 
            // menuItemPTZRight
            // 
            this.menuItemPTZRight.Text = "Right";
            this.menuItemPTZRight.Click += new System.EventHandler(this.menuItemPTZRight_Click);
            // 
            // menuItemPTZBottom
            // 
            this.menuItemPTZBottom.Text = "Bottom";
            this.menuItemPTZBottom.Click += new System.EventHandler(this.menuItemPTZBottom_Click);
            // 
            // menuItemAutoIris
            // 
            this.menuItemAutoIris.MenuItems.Add(this.menuItemIrisEnabled);
            this.menuItemAutoIris.MenuItems.Add(this.menuItemIrisDisabled);
            this.menuItemAutoIris.Text = "Auto Iris";
            // 
            // menuItemIrisEnabled
            // 
            this.menuItemIrisEnabled.Text = "Enabled";
            this.menuItemIrisEnabled.Click += new System.EventHandler(this.menuItemIrisEnabled_Click);
            // 
            // menuItemIrisDisabled
            // 
            this.menuItemIrisDisabled.Text = "Disabled";
            this.menuItemIrisDisabled.Click += new System.EventHandler(this.menuItemIrisDisabled_Click);
            // 
            // menuItemAutoIrisSplitter
            // 
            this.menuItemAutoIrisSplitter.Text = "-";
            // 
            // menuItemReconnect
            // 
            this.menuItemReconnect.Text = "Reconnect";
            this.menuItemReconnect.Click += new System.EventHandler(this.menuItemReconnect_Click);
            // 
            // menuItemReconnectSplitter
            // 
            this.menuItemReconnectSplitter.Text = "-";
            // 
            // menuItemResetFocusIndicator
            // 
            this.menuItemResetFocusIndicator.Text = "Reset Focus Indicator";
            this.menuItemResetFocusIndicator.Click += new System.EventHandler(this.menuItemResetFocusIndicator_Click);
            // 
            // menuItemImage
            // 
            this.menuItemImage.MenuItems.Add(this.menuItemImageScaleToFit);
            this.menuItemImage.MenuItems.Add(this.menuItemImageActualSize);
            this.menuItemImage.Text = "Image";
            // 
            // menuItemImageScaleToFit
            // 
            this.menuItemImageScaleToFit.Text = "Scale-To-Fit";
            this.menuItemImageScaleToFit.Click += new System.EventHandler(this.menuItemImageScaleToFit_Click);
            // 
            // menuItemImageActualSize
            // 
            this.menuItemImageActualSize.Text = "Actual Size";
            this.menuItemImageActualSize.Click += new System.EventHandler(this.menuItemImageActualSize_Click);
            // 
            // menuItemImageSplitter
            // 
            this.menuItemImageSplitter.Text = "-";
            // 
            // menuItemClose
            // 
            this.menuItemClose.Text = "Close";
            this.menuItemClose.Click += new System.EventHandler(this.menuItemClose_Click);
            // 
            // timerUpdateFocus
            // 
            this.timerUpdateFocus.Enabled = true;
            this.timerUpdateFocus.Interval = 500;
            this.timerUpdateFocus.Tick += new System.EventHandler(this.timerUpdateFocus_Tick);
            // 
            // focusIndicatorControl
            // 
            this.focusIndicatorControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.focusIndicatorControl.Location = new System.Drawing.Point(3, 244);
            this.focusIndicatorControl.Name = "focusIndicatorControl";
            this.focusIndicatorControl.Size = new System.Drawing.Size(234, 19);
            this.focusIndicatorControl.TabIndex = 1;
            // 
            // cameraControl
            // 
            this.cameraControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cameraControl.BackColor = System.Drawing.SystemColors.Window;
            this.cameraControl.DisconnectedMessage = "Disconnected";
            this.cameraControl.Location = new System.Drawing.Point(3, 3);
            this.cameraControl.Name = "cameraControl";
            this.cameraControl.Size = new System.Drawing.Size(234, 235);
            this.cameraControl.TabIndex = 0;
            // 
            // MonitorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.focusIndicatorControl);
            this.Controls.Add(this.cameraControl);
            this.KeyPreview = true;
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "MonitorForm";
            this.Text = "[Monitor]";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MonitorForm_Closing);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.MonitorForm_HelpRequested);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MonitorForm_KeyDown);
            this.Load += new System.EventHandler(this.MonitorForm_Load);
            this.ResumeLayout(false);
		}

		private MainMenu mainMenu;
		private CameraControl cameraControl;
		private Timer timerUpdateFocus;
		private FocusIndicatorControl focusIndicatorControl;
		private MenuItem menuItemMonitor;
		private MenuItem menuItemAutoIrisSplitter;
		private MenuItem menuItemReconnect;
		private MenuItem menuItemReconnectSplitter;
		private MenuItem menuItemResetFocusIndicator;
		private MenuItem menuItemImage;
		private MenuItem menuItemImageScaleToFit;
		private MenuItem menuItemImageActualSize;
        private MenuItem menuItemClose;
        private MenuItem menuItemPTZ;
        private MenuItem menuItemPTZTop;
        private MenuItem menuItemPTZLeft;
        private MenuItem menuItemPTZCenter;
        private MenuItem menuItemPTZRight;
        private MenuItem menuItemPTZBottom;
        private MenuItem menuItemAutoIris;
        private MenuItem menuItemIrisEnabled;
        private MenuItem menuItemIrisDisabled;
        private MenuItem menuItemImageSplitter;
	}

}
