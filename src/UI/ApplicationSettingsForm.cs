/*
 * Edits the monitor mode, the default video scale and the default HTTP port of a Configuration in
 * a modal dialog, and saves them only when OK is chosen. The port is checked when its box loses
 * focus and again every time the form closes. A bad value therefore blocks both OK and Cancel
 * until it is corrected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using InstallationMonitor.Settings ;

namespace InstallationMonitor.UI
{
	public class ApplicationSettingsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelMonitorMode;
		private System.Windows.Forms.Label labelDefaultPort;
		private System.Windows.Forms.Label labelVideoScale;
		private System.Windows.Forms.ComboBox comboBoxMonitorMode;
		private System.Windows.Forms.TextBox textBoxDefaultPort;
		private System.Windows.Forms.ComboBox comboBoxVideoScale;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.MainMenu mainMenu;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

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
            this.labelMonitorMode = new System.Windows.Forms.Label();
            this.labelDefaultPort = new System.Windows.Forms.Label();
            this.labelVideoScale = new System.Windows.Forms.Label();
            this.comboBoxMonitorMode = new System.Windows.Forms.ComboBox();
            this.textBoxDefaultPort = new System.Windows.Forms.TextBox();
            this.comboBoxVideoScale = new System.Windows.Forms.ComboBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // inputPanel
            // 
            this.inputPanel.Enabled = true;
            // 
            // labelMonitorMode
            // 
            this.labelMonitorMode.Location = new System.Drawing.Point(3, 27);
            this.labelMonitorMode.Name = "labelMonitorMode";
            this.labelMonitorMode.Size = new System.Drawing.Size(119, 20);
            this.labelMonitorMode.Text = "Monitor Mode:";
            // 
            // labelDefaultPort
            // 
            this.labelDefaultPort.Location = new System.Drawing.Point(3, 54);
            this.labelDefaultPort.Name = "labelDefaultPort";
            this.labelDefaultPort.Size = new System.Drawing.Size(119, 20);
            this.labelDefaultPort.Text = "Default HTTP Port:";
            // 
            // labelVideoScale
            // 
            this.labelVideoScale.Location = new System.Drawing.Point(3, 82);
            this.labelVideoScale.Name = "labelVideoScale";
            this.labelVideoScale.Size = new System.Drawing.Size(119, 20);
            this.labelVideoScale.Text = "Default Video Scale:";
            // 
            // comboBoxMonitorMode
            // 
            this.comboBoxMonitorMode.Items.Add("Enabled");
            this.comboBoxMonitorMode.Items.Add("Disabled");
            this.comboBoxMonitorMode.Location = new System.Drawing.Point(128, 25);
            this.comboBoxMonitorMode.Name = "comboBoxMonitorMode";
            this.comboBoxMonitorMode.Size = new System.Drawing.Size(100, 22);
            this.comboBoxMonitorMode.TabIndex = 3;
            // 
            // textBoxDefaultPort
            // 
            this.textBoxDefaultPort.Location = new System.Drawing.Point(128, 53);
            this.textBoxDefaultPort.Name = "textBoxDefaultPort";
            this.textBoxDefaultPort.Size = new System.Drawing.Size(100, 21);
            this.textBoxDefaultPort.TabIndex = 4;
            this.textBoxDefaultPort.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxDefaultPort_Validating);
            // 
            // comboBoxVideoScale
            // 
            this.comboBoxVideoScale.Items.Add("Scale-To-Fit");
            this.comboBoxVideoScale.Items.Add("Actual Size");
            this.comboBoxVideoScale.Location = new System.Drawing.Point(128, 80);
            this.comboBoxVideoScale.Name = "comboBoxVideoScale";
            this.comboBoxVideoScale.Size = new System.Drawing.Size(100, 22);
            this.comboBoxVideoScale.TabIndex = 5;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(148, 159);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(72, 22);
            this.buttonCancel.TabIndex = 13;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(20, 159);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(72, 22);
            this.buttonOK.TabIndex = 12;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // ApplicationSettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.comboBoxVideoScale);
            this.Controls.Add(this.textBoxDefaultPort);
            this.Controls.Add(this.comboBoxMonitorMode);
            this.Controls.Add(this.labelVideoScale);
            this.Controls.Add(this.labelDefaultPort);
            this.Controls.Add(this.labelMonitorMode);
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "ApplicationSettingsForm";
            this.Text = "Settings";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ApplicationSettingsForm_Closing);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.ApplicationSettingsForm_HelpRequested);
            this.ResumeLayout(false);

		}
		#endregion

		public ApplicationSettingsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            WinCE.IndentResizeNoMenu(this, false, false);
		}

		private void textBoxDefaultPort_Validating(object sender, CancelEventArgs e)
		{
			try
			{
				// Non-numeric text throws FormatException and a value beyond Int32 throws
				// OverflowException. Both end in the message and the cancel, as does the range
				// check below. For example, "70000" is refused.
				Int32 aPort = Int32.Parse(textBoxDefaultPort.Text) ;
				// A number outside the TCP port range is refused as well.
				if (aPort < 1 || aPort > 65535)
					throw new OverflowException() ;
			}
			catch(Exception)
			{
				MessageBox.Show(Properties.Resources.ApplicationSettings_Port_Invalid, this.Text) ;
				e.Cancel = true ;
			}
		}


		public void ShowSettings(Configuration theConfiguration)
		{
			// Item 0 of each combo box is Enabled or Scale-To-Fit, so true maps to index 0 and is
			// read back the same way.
			comboBoxMonitorMode.SelectedIndex = theConfiguration.StartAsMonitor ? 0 : 1 ;
			comboBoxVideoScale.SelectedIndex = theConfiguration.DefaultScaleToFit ?  0 : 1 ;
			textBoxDefaultPort.Text = theConfiguration.DefaultPort.ToString() ;

			if (ShowDialog() == DialogResult.OK)
			{
				// This runs only after OK. Closing has already checked the port, so the
				// Int32.Parse below does not fail.
				theConfiguration.StartAsMonitor = comboBoxMonitorMode.SelectedIndex == 0 ;
				theConfiguration.DefaultScaleToFit = comboBoxVideoScale.SelectedIndex == 0 ;
				// AllowMagnification has no field here and keeps its stored value.
				theConfiguration.DefaultPort = Int32.Parse(textBoxDefaultPort.Text) ;
				theConfiguration.SaveSettings() ;
			}
		}

		private void ApplicationSettingsForm_Closing(object sender, CancelEventArgs e)
		{
			// The closing event's own arguments are passed, so a failed check cancels the close
			// itself.
			textBoxDefaultPort_Validating(sender, e) ;

			if (!e.Cancel)
			{
				inputPanel.Enabled = false;
			}
		}

		private void ApplicationSettingsForm_HelpRequested(object sender, HelpEventArgs hlpevent)
		{
			hlpevent.Handled = true;
			HelpFile.ShowHelp(this, HelpFile.FileName + "#main");
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}
	}
}
