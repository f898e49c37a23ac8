/*
 * Fills a two-column list with facts about the device the program runs on and its network, one row
 * per name and value, and shows it as a modal dialog.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using InstallationMonitor.Data;
using Resources = InstallationMonitor.Properties.Resources;

namespace InstallationMonitor.UI {
  public class InformationForm : Form {
    private System.ComponentModel.IContainer components;
    private MainMenu mainMenu;
    private InputPanel inputPanel;
    private ListView listView;
    private ColumnHeader columnHeaderName;
    private ColumnHeader columnHeaderValue;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.mainMenu = new System.Windows.Forms.MainMenu();
      this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
      this.listView = new System.Windows.Forms.ListView();
      this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
      this.columnHeaderValue = new System.Windows.Forms.ColumnHeader();
      this.SuspendLayout();
      // 
      // listView
      // 
      this.listView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
      this.listView.Columns.Add(this.columnHeaderName);
      this.listView.Columns.Add(this.columnHeaderValue);
      this.listView.FullRowSelect = true;
      this.listView.Location = new System.Drawing.Point(3, 3);
      this.listView.Name = "listView";
      this.listView.Size = new System.Drawing.Size(234, 262);
      this.listView.TabIndex = 0;
      this.listView.View = System.Windows.Forms.View.Details;
      // 
      // columnHeaderName
      // 
      this.columnHeaderName.Text = "Name";
      this.columnHeaderName.Width = 110;
      // 
      // columnHeaderValue
      // 
      this.columnHeaderValue.Text = "Value";
      this.columnHeaderValue.Width = 250;
      // 
      // InformationForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.AutoScroll = true;
      this.ClientSize = new System.Drawing.Size(240, 268);
      this.Controls.Add(this.listView);
      this.Menu = this.mainMenu;
      this.Name = "InformationForm";
      this.Text = "PDA Information";
      this.ResumeLayout(false);

    }

    #endregion

    public InformationForm() {
      InitializeComponent();

      WinCE.IndentResizeNoMenu(this, false, true);
    }

    /// <summary>
    /// Clears old rows first, so the form can be shown again with fresh values; blocks in
    /// ShowDialog until the user closes it.
    /// </summary>
    public void ShowInformationDialog(ServiceMgr theManager) {
      listView.Items.Clear();
      AddItem(Resources.InformationForm_OSVersion, Environment.OSVersion.ToString());
      AddItem(Resources.InformationForm_FrameworkVersion, Environment.Version.ToString());
      AddItem(Resources.InformationForm_PlatformType, Process.PlatformInfo.GetPlatformType());
      AddItem(Resources.InformationForm_OEMInfo, Process.PlatformInfo.GetOemInfo());

      // One row per address; with no address, no IP row appears.
      foreach (string ipAddress in theManager.Adapter.GetNetworkAddresses()) {
        AddItem(Resources.InformationForm_IPAddress, ipAddress);
      }

      AddItem(Resources.InformationForm_NetworkState, Process.Utils.NetworkStateToString(theManager.Adapter.NetworkState));

      Rectangle bounds = Screen.PrimaryScreen.Bounds;
      // The resolution text is a format resource filled with width, then height.
      AddItem(Resources.InformationForm_Resolution, string.Format(Resources.InformationForm_Resolution_Value, bounds.Width, bounds.Height));

      this.ShowDialog();
    }

    private void AddItem(string theName, string theValue) {
      ListViewItem item = new ListViewItem();
      item.Text = theName;
      // The value goes in the second column, under the Value header.
      item.SubItems.Add(theValue);
      listView.Items.Add(item);
    }
  }
}
