/*
 * Shows one Device's settings as Name and Value rows in a modal dialog. A caller creates the form
 * and calls ShowProperties, which fills the list from the Device and then blocks in ShowDialog
 * until the user closes the form.
 */
using System.Windows.Forms;
using InstallationMonitor.Process;
using InstallationMonitor.Data;
using InstallationMonitor.Properties;

namespace InstallationMonitor.UI
{
    public class DevicePropertiesForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.ListView listViewProperties;
        private System.Windows.Forms.ColumnHeader columnHeaderName;
        private System.Windows.Forms.ColumnHeader columnHeaderValue;

        public DevicePropertiesForm()
        {
            InitializeComponent();
            WinCE.IndentResizeNoMenu(this, false, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.listViewProperties = new System.Windows.Forms.ListView();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderValue = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // listViewProperties
            // 
            this.listViewProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewProperties.Columns.Add(this.columnHeaderName);
            this.listViewProperties.Columns.Add(this.columnHeaderValue);
            this.listViewProperties.FullRowSelect = true;
            this.listViewProperties.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewProperties.Location = new System.Drawing.Point(3, 3);
            this.listViewProperties.Name = "listViewProperties";
            this.listViewProperties.Size = new System.Drawing.Size(234, 262);
            this.listViewProperties.TabIndex = 0;
            this.listViewProperties.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderName
            // 
            this.columnHeaderName.Text = "Name";
            this.columnHeaderName.Width = 99;
            // 
            // columnHeaderValue
            // 
            this.columnHeaderValue.Text = "Value";
            this.columnHeaderValue.Width = 130;
            // 
            // DevicePropertiesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.listViewProperties);
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "DevicePropertiesForm";
            this.Text = "Properties";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Rows from firmware version down are added only when DeviceStatus is OK; for any other
        /// status the table ends at the status row. BeginUpdate and EndUpdate around the adds stop
        /// the list from redrawing after each row.
        /// </summary>
        internal void ShowProperties(Device theDevice)
        {
            listViewProperties.BeginUpdate();
            AddLine(Resources.Properties_FriendlyName, theDevice.FriendlyName);
            AddLine(Resources.Properties_IPAddress, theDevice.IPAddress);
            AddLine(Resources.Properties_AutoIPAddress, theDevice.AutoIPAddress);
            AddLine(Resources.Properties_Port, theDevice.Port.ToString());
            AddLine(Resources.Properties_SerialNumber, theDevice.SerialNumber);
            AddLine(Resources.Properties_Status, Utils.StatusToString(theDevice.DeviceStatus));
            if (theDevice.DeviceStatus == DeviceStatus.OK)
            {
                AddLine(Resources.Properties_FirmwareVersion, theDevice.FirmwareVersion);
                AddLine(Resources.Properties_Model, theDevice.ProdShortName);
                AddLine(Resources.Properties_DeviceType, theDevice.ProdType);
                AddLine(Resources.Properties_DCIris, theDevice.HaveDCIris ? Resources.Properties_Yes : Resources.Properties_No);
                // When the device has at least one input or output, the I/O row shows both counts
                // formatted into Properties_IO_Yes, for example 4 inputs and 1 output; with zero
                // of both it shows Properties_No.
                if (theDevice.NbrOfInputs > 0 || theDevice.NbrOfOutputs > 0)
                    AddLine(Resources.Properties_IO, 
                        string.Format(Resources.Properties_IO_Yes, theDevice.NbrOfInputs, theDevice.NbrOfOutputs));
                else AddLine(Resources.Properties_IO, Resources.Properties_No);
                AddLine(Resources.Properties_Channels, theDevice.NbrOfSources.ToString());
                AddLine(Resources.Properties_PTZ, theDevice.PTZEnabled ? Resources.Properties_Yes : Resources.Properties_No);
            }
            listViewProperties.EndUpdate();
            ShowDialog();
        }

        /// <summary>
        /// Each row is one ListViewItem: its text fills the Name column and its single subitem
        /// fills the Value column.
        /// </summary>
        private void AddLine(string theName, string theValue)
        {
            ListViewItem item = new ListViewItem();
            item.Text = theName;
            item.SubItems.Add(theValue);
            listViewProperties.Items.Add(item);
        }
    }
}
