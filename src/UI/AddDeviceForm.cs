/*
 * Takes a device address, an HTTP port and optional credentials, checks them, and passes a new
 * Device to JobStarter.UpdateDevice to be checked in the background. While that job runs, the form
 * is disabled and cannot close. The job's callback shows the resulting status and closes the
 * dialog only when the device is OK. The last entries are kept in static fields, so the next
 * dialog opened in the same process starts with them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Net;

using InstallationMonitor.Process ;
using InstallationMonitor.Data ;

namespace InstallationMonitor.UI
{
	public class AddDeviceForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// These fields are static, so every instance of the form shares the remembered entries and
        /// they outlive each dialog.
        /// </summary>
        private static string myLastUserName = "";
        private static string myLastPassword = "";
        private static string myLastAddress = "";
        private static bool myLastUseMasterCredentials = true;
        /// <summary>
        /// Null means no port other than the configured default has been remembered, and the dialog
        /// then shows Configuration.DefaultPort.
        /// </summary>
        private static string myLastPortNumber = null;

		private ServiceMgr myManager ;
		private JobStarter.AsyncJobDeviceStatusResult myCallback ;

		private System.Windows.Forms.TextBox textBoxIPAddress;
		private System.Windows.Forms.Label labelIPAddress;
		private System.Windows.Forms.TextBox textBoxPort;
		private System.Windows.Forms.Label labelPort;
		private System.Windows.Forms.TextBox textBoxUsername;
		private System.Windows.Forms.Label labelUsername;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.CheckBox checkBoxUseMasterCredentials;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.MainMenu mainMenu;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public AddDeviceForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			WinCE.IndentResizeNoMenu(this, false, false);

			// The delegate is built once, so the same one is passed to the job and reused to
			// marshal the call in UpdateDeviceCallback.
			myCallback = new JobStarter.AsyncJobDeviceStatusResult(UpdateDeviceCallback);
		}

		private void UpdateCredentialsInputs()
		{
			// When master credentials are used, the typed username and password are ignored, so
			// both boxes are disabled and made read-only.
			bool aEnabled = (!checkBoxUseMasterCredentials.Checked);
	
			textBoxUsername.Enabled = aEnabled;
			textBoxPassword.Enabled = aEnabled;
			textBoxUsername.ReadOnly = !aEnabled;
			textBoxPassword.ReadOnly = !aEnabled;	
		}

		public void ShowAddDeviceDialog(ServiceMgr theManager)
		{
			myManager = theManager;

			textBoxIPAddress.Text = myLastAddress;
			textBoxPassword.Text = myLastPassword;
			textBoxUsername.Text = myLastUserName;
			textBoxPort.Text = (myLastPortNumber != null) ? myLastPortNumber : myManager.Configuration.DefaultPort.ToString();
			checkBoxUseMasterCredentials.Checked = myLastUseMasterCredentials;
			UpdateCredentialsInputs();
			
			this.ShowDialog();
		}

        private bool ValidateInput()
        {
            IPAddress anAddress = null;
            try
            {
                if (textBoxIPAddress.Text != "")
                {
                    string[] anIpParts = textBoxIPAddress.Text.Split('.');
                    // Text without four dot-separated parts is rejected without parsing, as the
                    // parser would read a shorter form as another address. A parse exception also
                    // leaves the address null.
                    if (anIpParts.Length == 4)
                    {
                        anAddress = IPAddress.Parse(textBoxIPAddress.Text);
                    }
                }
            }
            catch (Exception)
            {
            }
            if (anAddress == null)
            {
                MessageBox.Show(Properties.Resources.AddDeviceForm_IPAddress_Invalid, this.Text);
                return false;
            }
            try
            {
                // This only checks that the text parses as an Int32. buttonAdd_Click parses it
                // again and relies on this check having passed.
                Int32.Parse(textBoxPort.Text);
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.AddDeviceForm_Port_Invalid, this.Text);
                return false;
            }
            return true;
        }

		private void AddDeviceForm_Closing(object sender, CancelEventArgs e)
		{
			// Enabled is false only while an update job is pending, so the close is refused until
			// the callback enables the form again.
			if (!this.Enabled)
			{
				e.Cancel = true;
				return;
			}

			inputPanel.Enabled = false;
		}

		private void buttonAdd_Click(object sender, System.EventArgs e)
		{
			if (ValidateInput())
			{
				Device aDevice = new Device() ;
				
				// An address with this prefix is stored as AutoIPAddress and IPAddress stays null.
				// Any other address goes to IPAddress.
				if (textBoxIPAddress.Text.StartsWith("169.254"))
				{
					aDevice.AutoIPAddress = textBoxIPAddress.Text;
				}
				else
				{
					aDevice.IPAddress =  textBoxIPAddress.Text;
				}
				aDevice.Port = Int32.Parse(textBoxPort.Text) ;

				// The credential stays null when master credentials are selected, and the job then
				// receives null.
				System.Net.NetworkCredential aCredential = null ;
				if (!checkBoxUseMasterCredentials.Checked)
				{
					aCredential = new NetworkCredential(textBoxUsername.Text, textBoxPassword.Text) ;
				}
                myLastAddress = textBoxIPAddress.Text;
                myLastPassword = textBoxPassword.Text;
                myLastUserName = textBoxUsername.Text;
                myLastUseMasterCredentials = checkBoxUseMasterCredentials.Checked;
                // The port is remembered only when it differs from the default, for example 8080
                // against a default of 80.
                if (textBoxPort.Text != myManager.Configuration.DefaultPort.ToString())
                {
                    myLastPortNumber = textBoxPort.Text;
                }

				// The form is disabled before the job starts, so no second Add can be issued and
				// Closing refuses to close while the job runs.
				this.Enabled = false ;
				Cursor.Current = Cursors.WaitCursor ;
				myManager.JobStarter.UpdateDevice(aDevice, aCredential, myCallback) ;
			}
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void UpdateDeviceCallback(Device theDevice)
		{
			// The job may report from another thread. The call is sent again to the UI thread with
			// the same delegate, and this invocation ends.
			if (this.InvokeRequired)
			{
				this.Invoke(myCallback, new object[]{theDevice});
				return;
			}

			Cursor.Current = Cursors.Default ;
			switch(theDevice.DeviceStatus)
			{
				case DeviceStatus.OK: 
				{
					MessageBox.Show(Properties.Resources.AddDeviceForm_OK, this.Text) ;
					break;
				}
				case DeviceStatus.CredentialsMissmatch: 
				{
					MessageBox.Show(Properties.Resources.AddDeviceForm_CredentialsMissmatch, this.Text) ;
					break;
				}
				case DeviceStatus.NotAccessible: 
				{
					MessageBox.Show(Properties.Resources.AddDeviceForm_NA, this.Text) ;
					break;
				}
			}
			
			this.Enabled = true ;
			// Any other status leaves the dialog open and enabled, so the user can correct the
			// input and try again.
			if (theDevice.DeviceStatus == DeviceStatus.OK)
			{
				DialogResult = DialogResult.OK;
			}
		}

		private void checkBoxUseMasterCredentials_CheckStateChanged(object sender, System.EventArgs e)
		{
			UpdateCredentialsInputs();
		}

        private void AddDeviceForm_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            hlpevent.Handled = true;
            HelpFile.ShowHelp(this, HelpFile.FileName + "#device");
        }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
            this.labelIPAddress = new System.Windows.Forms.Label();
            this.textBoxIPAddress = new System.Windows.Forms.TextBox();
            this.labelPort = new System.Windows.Forms.Label();
            this.textBoxPort = new System.Windows.Forms.TextBox();
            this.labelUsername = new System.Windows.Forms.Label();
            this.textBoxUsername = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.checkBoxUseMasterCredentials = new System.Windows.Forms.CheckBox();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // inputPanel
            // 
            this.inputPanel.Enabled = true;
            // 
            // labelIPAddress
            // 
            this.labelIPAddress.Location = new System.Drawing.Point(3, 4);
            this.labelIPAddress.Name = "labelIPAddress";
            this.labelIPAddress.Size = new System.Drawing.Size(72, 20);
            this.labelIPAddress.Text = "IP Address:";
            // 
            // textBoxIPAddress
            // 
            this.textBoxIPAddress.Location = new System.Drawing.Point(81, 3);
            this.textBoxIPAddress.MaxLength = 255;
            this.textBoxIPAddress.Name = "textBoxIPAddress";
            this.textBoxIPAddress.Size = new System.Drawing.Size(148, 21);
            this.textBoxIPAddress.TabIndex = 0;
            // 
            // labelPort
            // 
            this.labelPort.Location = new System.Drawing.Point(3, 31);
            this.labelPort.Name = "labelPort";
            this.labelPort.Size = new System.Drawing.Size(72, 20);
            this.labelPort.Text = "HTTP Port:";
            // 
            // textBoxPort
            // 
            this.textBoxPort.Location = new System.Drawing.Point(81, 30);
            this.textBoxPort.MaxLength = 10;
            this.textBoxPort.Name = "textBoxPort";
            this.textBoxPort.Size = new System.Drawing.Size(73, 21);
            this.textBoxPort.TabIndex = 1;
            // 
            // labelUsername
            // 
            this.labelUsername.Location = new System.Drawing.Point(3, 58);
            this.labelUsername.Name = "labelUsername";
            this.labelUsername.Size = new System.Drawing.Size(72, 20);
            this.labelUsername.Text = "Username:";
            // 
            // textBoxUsername
            // 
            this.textBoxUsername.Location = new System.Drawing.Point(81, 57);
            this.textBoxUsername.MaxLength = 255;
            this.textBoxUsername.Name = "textBoxUsername";
            this.textBoxUsername.Size = new System.Drawing.Size(148, 21);
            this.textBoxUsername.TabIndex = 2;
            // 
            // labelPassword
            // 
            this.labelPassword.Location = new System.Drawing.Point(3, 85);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(72, 20);
            this.labelPassword.Text = "Password:";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(81, 84);
            this.textBoxPassword.MaxLength = 255;
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(148, 21);
            this.textBoxPassword.TabIndex = 3;
            // 
            // checkBoxUseMasterCredentials
            // 
            this.checkBoxUseMasterCredentials.Location = new System.Drawing.Point(77, 111);
            this.checkBoxUseMasterCredentials.Name = "checkBoxUseMasterCredentials";
            this.checkBoxUseMasterCredentials.Size = new System.Drawing.Size(160, 20);
            this.checkBoxUseMasterCredentials.TabIndex = 4;
            this.checkBoxUseMasterCredentials.Text = "Use Master Credentials";
            this.checkBoxUseMasterCredentials.CheckStateChanged += new System.EventHandler(this.checkBoxUseMasterCredentials_CheckStateChanged);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Location = new System.Drawing.Point(79, 146);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(72, 22);
            this.buttonAdd.TabIndex = 5;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(157, 146);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(72, 22);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // AddDeviceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.checkBoxUseMasterCredentials);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.textBoxUsername);
            this.Controls.Add(this.textBoxPort);
            this.Controls.Add(this.textBoxIPAddress);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.labelUsername);
            this.Controls.Add(this.labelPort);
            this.Controls.Add(this.labelIPAddress);
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "AddDeviceForm";
            this.Text = "Add Device";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.AddDeviceForm_Closing);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.AddDeviceForm_HelpRequested);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
