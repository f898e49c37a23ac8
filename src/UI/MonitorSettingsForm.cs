/*
 * Dialog where the user picks resolution, rotation, frame rate, compression and channel for
 * viewing a device. ShowSettings fills the resolution, rotation and channel lists from what the
 * caller passes in, each led by "Default". It preselects the values held in the Configuration
 * given to the constructor and shows the form modally. Only when OK is pressed does it write the
 * choices back and call SaveSettings. Cancel leaves the configuration untouched.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using InstallationMonitor.Data;
using InstallationMonitor.Settings;

namespace InstallationMonitor.UI
{
	public class MonitorSettingsForm : System.Windows.Forms.Form
    {
        #region Private stuff
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.Label labelFrameRate;
		private System.Windows.Forms.Label labelCompression;
		private System.Windows.Forms.Label labelResolution;
		private System.Windows.Forms.Label labelRotation;
		private System.Windows.Forms.Label labelChannel;
		private System.Windows.Forms.ComboBox comboBoxResolution;
		private System.Windows.Forms.ComboBox comboBoxRotation;
		private System.Windows.Forms.ComboBox comboBoxFrameRate;
		private System.Windows.Forms.ComboBox comboBoxCompression;
		private System.Windows.Forms.ComboBox comboBoxChannel;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
        /// <summary>
        /// Edited in place by ShowSettings; the caller's Configuration object receives the new
        /// values.
        /// </summary>
        private Configuration myConfiguration;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only managed disposal releases components; base.Dispose runs in both cases.
            if( disposing )
            {
                if( components != null ) 
                    components.Dispose();
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
		{
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.labelDescription = new System.Windows.Forms.Label();
            this.labelFrameRate = new System.Windows.Forms.Label();
            this.labelCompression = new System.Windows.Forms.Label();
            this.labelResolution = new System.Windows.Forms.Label();
            this.labelRotation = new System.Windows.Forms.Label();
            this.labelChannel = new System.Windows.Forms.Label();
            this.comboBoxResolution = new System.Windows.Forms.ComboBox();
            this.comboBoxRotation = new System.Windows.Forms.ComboBox();
            this.comboBoxFrameRate = new System.Windows.Forms.ComboBox();
            this.comboBoxCompression = new System.Windows.Forms.ComboBox();
            this.comboBoxChannel = new System.Windows.Forms.ComboBox();
            this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelDescription
            // 
            this.labelDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDescription.Location = new System.Drawing.Point(3, 9);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(234, 34);
            this.labelDescription.Text = "These settings are used when viewing a device.";
            // 
            // labelFrameRate
            // 
            this.labelFrameRate.Location = new System.Drawing.Point(3, 108);
            this.labelFrameRate.Name = "labelFrameRate";
            this.labelFrameRate.Size = new System.Drawing.Size(88, 20);
            this.labelFrameRate.Text = "Frame Rate:";
            // 
            // labelCompression
            // 
            this.labelCompression.Location = new System.Drawing.Point(3, 138);
            this.labelCompression.Name = "labelCompression";
            this.labelCompression.Size = new System.Drawing.Size(88, 20);
            this.labelCompression.Text = "Compression:";
            // 
            // labelResolution
            // 
            this.labelResolution.Location = new System.Drawing.Point(3, 52);
            this.labelResolution.Name = "labelResolution";
            this.labelResolution.Size = new System.Drawing.Size(88, 20);
            this.labelResolution.Text = "Resolution:";
            // 
            // labelRotation
            // 
            this.labelRotation.Location = new System.Drawing.Point(3, 80);
            this.labelRotation.Name = "labelRotation";
            this.labelRotation.Size = new System.Drawing.Size(88, 20);
            this.labelRotation.Text = "Rotation:";
            // 
            // labelChannel
            // 
            this.labelChannel.Location = new System.Drawing.Point(3, 166);
            this.labelChannel.Name = "labelChannel";
            this.labelChannel.Size = new System.Drawing.Size(88, 20);
            this.labelChannel.Text = "Channel:";
            // 
            // comboBoxResolution
            // 
            this.comboBoxResolution.Location = new System.Drawing.Point(97, 50);
            this.comboBoxResolution.Name = "comboBoxResolution";
            this.comboBoxResolution.Size = new System.Drawing.Size(122, 22);
            this.comboBoxResolution.TabIndex = 0;
            // 
            // comboBoxRotation
            // 
            this.comboBoxRotation.Location = new System.Drawing.Point(97, 78);
            this.comboBoxRotation.Name = "comboBoxRotation";
            this.comboBoxRotation.Size = new System.Drawing.Size(122, 22);
            this.comboBoxRotation.TabIndex = 1;
            // 
            // comboBoxFrameRate
            // 
            this.comboBoxFrameRate.Items.Add("5");
            this.comboBoxFrameRate.Items.Add("10");
            this.comboBoxFrameRate.Items.Add("15");
            this.comboBoxFrameRate.Items.Add("20");
            this.comboBoxFrameRate.Location = new System.Drawing.Point(97, 106);
            this.comboBoxFrameRate.Name = "comboBoxFrameRate";
            this.comboBoxFrameRate.Size = new System.Drawing.Size(122, 22);
            this.comboBoxFrameRate.TabIndex = 2;
            // 
            // comboBoxCompression
            // 
            this.comboBoxCompression.Items.Add("Default");
            this.comboBoxCompression.Items.Add("10");
            this.comboBoxCompression.Items.Add("25");
            this.comboBoxCompression.Items.Add("40");
            this.comboBoxCompression.Items.Add("55");
            this.comboBoxCompression.Items.Add("70");
            this.comboBoxCompression.Items.Add("85");
            this.comboBoxCompression.Location = new System.Drawing.Point(97, 136);
            this.comboBoxCompression.Name = "comboBoxCompression";
            this.comboBoxCompression.Size = new System.Drawing.Size(122, 22);
            this.comboBoxCompression.TabIndex = 3;
            // 
            // comboBoxChannel
            // 
            this.comboBoxChannel.Location = new System.Drawing.Point(97, 164);
            this.comboBoxChannel.Name = "comboBoxChannel";
            this.comboBoxChannel.Size = new System.Drawing.Size(122, 22);
            this.comboBoxChannel.TabIndex = 4;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(19, 210);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(72, 22);
            this.buttonOK.TabIndex = 11;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(147, 210);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(72, 22);
            this.buttonCancel.TabIndex = 11;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // MonitorSettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.comboBoxChannel);
            this.Controls.Add(this.comboBoxCompression);
            this.Controls.Add(this.comboBoxFrameRate);
            this.Controls.Add(this.comboBoxRotation);
            this.Controls.Add(this.comboBoxResolution);
            this.Controls.Add(this.labelChannel);
            this.Controls.Add(this.labelRotation);
            this.Controls.Add(this.labelResolution);
            this.Controls.Add(this.labelCompression);
            this.Controls.Add(this.labelFrameRate);
            this.Controls.Add(this.labelDescription);
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "MonitorSettingsForm";
            this.Text = "Monitor Settings";
            this.ResumeLayout(false);
        }
        #endregion

        #region Construction & destruction

        public MonitorSettingsForm(Configuration theConfiguration)
		{
			InitializeComponent();


            // Called after InitializeComponent, because it works on controls that must already
            // exist.
            WinCE.IndentResizeNoMenu(this, false, false);

            myConfiguration = theConfiguration;
        }
        #endregion

        #region Properties
        public string Description
        {
            get
            {
                return labelDescription.Text;
            }
            set
            {
                labelDescription.Text = value;
            }
        }
        #endregion
        #region Event handlers
        private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult closes the modal form, and the value becomes what ShowDialog
			// returns.
			DialogResult = DialogResult.OK;
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
            DialogResult = DialogResult.Cancel;
		}

        #endregion

        #region Public methods

        /// <summary>
        /// Returns OK only after the new values have been saved; every other close returns Cancel.
        /// </summary>
        public DialogResult ShowSettings(string[] theSupportedResolutions, string[] theSupportedRotations, int theChannelCount)
        {
            PopulateComboBox(comboBoxResolution, "Default", theSupportedResolutions);
            PopulateComboBox(comboBoxRotation, "Default", theSupportedRotations);
            PopulateChannelsComboBox(theChannelCount);

            // Selects "Default" first, so each list has a selection before the stored value is
            // applied.
            comboBoxChannel.SelectedIndex = 0;
            comboBoxResolution.SelectedIndex = 0;
            comboBoxRotation.SelectedIndex = 0;

            comboBoxResolution.SelectedItem = myConfiguration.Resolution;
            comboBoxRotation.SelectedItem = myConfiguration.Rotation;
            comboBoxChannel.SelectedItem = myConfiguration.Channel;
            // Compression and frame rate use Text rather than SelectedItem, so a stored value that
            // is not in the list can still be shown.
            comboBoxCompression.Text = myConfiguration.Compression;
            comboBoxFrameRate.Text = myConfiguration.FrameRate;

            if (ShowDialog() == DialogResult.OK)
            {
                myConfiguration.Compression = comboBoxCompression.Text;
                myConfiguration.FrameRate = comboBoxFrameRate.Text;
                // If nothing is selected, SelectedItem is null and null is stored.
                myConfiguration.Resolution = (string)comboBoxResolution.SelectedItem;
                myConfiguration.Rotation = (string)comboBoxRotation.SelectedItem;
                myConfiguration.Channel = (string)comboBoxChannel.SelectedItem;
                myConfiguration.SaveSettings();
                return DialogResult.OK;
            }
            return DialogResult.Cancel;
        }

        #endregion

        #region Private methods

        private void PopulateComboBox(ComboBox theComboBox, string theDefault, string[] theOptions)
        {
            theComboBox.Items.Clear();
            theComboBox.Items.Add(theDefault);
            // A null options array leaves only the default entry.
            if (theOptions != null)
            {
                foreach (string option in theOptions)
                {
                    theComboBox.Items.Add(option);
                }
            }
        }

        private void PopulateChannelsComboBox(int theChannelCount)
        {
            comboBoxChannel.Items.Clear();
            comboBoxChannel.Items.Add("Default");
            // A count of 4 gives Default, 1, 2, 3, 4; zero or a negative count leaves only
            // Default.
            for (int i = 1; i <= theChannelCount; ++i)
            {
                comboBoxChannel.Items.Add(i.ToString());
            }
        }
        #endregion



    }
}
