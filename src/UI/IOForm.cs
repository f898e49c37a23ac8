/*
 * Shows the input and output port states of one Device and lets the user switch a single output on
 * or off. ShowIOForDevice stores the ServiceMgr and Device, fills both lists with port names and
 * blank status cells, then opens the form modally. The Load handler then asks the manager's
 * JobStarter for both sets of states. Each JobStarter callback moves itself onto the UI thread
 * with Invoke before it touches any control.
 */
using System;
using System.Windows.Forms;
using InstallationMonitor.Process;
using InstallationMonitor.Data;
using InstallationMonitor.Properties;

namespace InstallationMonitor.UI
{
    public class IOForm : Form
    {
        /// <summary>
        /// ShowIOForDevice sets both fields, and it must run before the form loads because
        /// IOForm_Load and every click handler use them.
        /// </summary>
        private ServiceMgr myManager;
        private Device myDevice;
        /// <summary>
        /// These delegates are made once in the constructor, so the same instance goes to each
        /// JobStarter call and to Invoke when a reply arrives off the UI thread.
        /// </summary>
        private JobStarter.AsyncJobBoolArrayResult myInputHandler;
        private JobStarter.AsyncJobBoolArrayResult myOutputHandler;
        private JobStarter.AsyncJobBoolResult myOutputCallback;
        /// <summary>
        /// Set from an Activate or Deactivate click until ChangeOutputStateCallback handles the
        /// result; while it is set, UpdateOutputButtons keeps both buttons disabled whatever the
        /// selection.
        /// </summary>
        private volatile bool myOutputIsBusy = false;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.Button buttonActivate;
        private System.Windows.Forms.Button buttonDeactivate;
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
        private System.Windows.Forms.Panel panelDivider;
        private System.Windows.Forms.ListView listViewInput;
        private System.Windows.Forms.ColumnHeader columnHeaderInput;
        private System.Windows.Forms.ColumnHeader columnHeaderStatus;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.ListView listViewOutput;
        private System.Windows.Forms.ColumnHeader columnHeaderOutput;
        private System.Windows.Forms.ColumnHeader columnHeaderOutputStatus;

        public IOForm()
        {
            InitializeComponent();
            WinCE.IndentResizeNoMenu(this, false, false);
            myInputHandler = UpdateInputState;
            myOutputHandler = UpdateOutputState;
            myOutputCallback = ChangeOutputStateCallback;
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
            this.buttonActivate = new System.Windows.Forms.Button();
            this.buttonDeactivate = new System.Windows.Forms.Button();
            this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
            this.panelDivider = new System.Windows.Forms.Panel();
            this.listViewInput = new System.Windows.Forms.ListView();
            this.columnHeaderInput = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderStatus = new System.Windows.Forms.ColumnHeader();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.listViewOutput = new System.Windows.Forms.ListView();
            this.columnHeaderOutput = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderOutputStatus = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // buttonActivate
            // 
            this.buttonActivate.Enabled = false;
            this.buttonActivate.Location = new System.Drawing.Point(3, 102);
            this.buttonActivate.Name = "buttonActivate";
            this.buttonActivate.Size = new System.Drawing.Size(83, 22);
            this.buttonActivate.TabIndex = 4;
            this.buttonActivate.Text = "Activate";
            this.buttonActivate.Click += new System.EventHandler(this.buttonActivate_Click);
            // 
            // buttonDeactivate
            // 
            this.buttonDeactivate.Enabled = false;
            this.buttonDeactivate.Location = new System.Drawing.Point(92, 102);
            this.buttonDeactivate.Name = "buttonDeactivate";
            this.buttonDeactivate.Size = new System.Drawing.Size(83, 22);
            this.buttonDeactivate.TabIndex = 5;
            this.buttonDeactivate.Text = "Deactivate";
            this.buttonDeactivate.Click += new System.EventHandler(this.buttonDeactivate_Click);
            // 
            // panelDivider
            // 
            this.panelDivider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panelDivider.BackColor = System.Drawing.SystemColors.InactiveCaption;
            this.panelDivider.Location = new System.Drawing.Point(3, 134);
            this.panelDivider.Name = "panelDivider";
            this.panelDivider.Size = new System.Drawing.Size(234, 1);
            // 
            // listViewInput
            // 
            this.listViewInput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewInput.Columns.Add(this.columnHeaderInput);
            this.listViewInput.Columns.Add(this.columnHeaderStatus);
            this.listViewInput.FullRowSelect = true;
            this.listViewInput.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewInput.Location = new System.Drawing.Point(3, 146);
            this.listViewInput.Name = "listViewInput";
            this.listViewInput.Size = new System.Drawing.Size(234, 87);
            this.listViewInput.TabIndex = 7;
            this.listViewInput.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderInput
            // 
            this.columnHeaderInput.Text = "Input";
            this.columnHeaderInput.Width = 117;
            // 
            // columnHeaderStatus
            // 
            this.columnHeaderStatus.Text = "Status";
            this.columnHeaderStatus.Width = 96;
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Enabled = false;
            this.buttonRefresh.Location = new System.Drawing.Point(3, 239);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(72, 22);
            this.buttonRefresh.TabIndex = 8;
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // listViewOutput
            // 
            this.listViewOutput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewOutput.Columns.Add(this.columnHeaderOutput);
            this.listViewOutput.Columns.Add(this.columnHeaderOutputStatus);
            this.listViewOutput.FullRowSelect = true;
            this.listViewOutput.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewOutput.Location = new System.Drawing.Point(3, 9);
            this.listViewOutput.Name = "listViewOutput";
            this.listViewOutput.Size = new System.Drawing.Size(234, 87);
            this.listViewOutput.TabIndex = 10;
            this.listViewOutput.View = System.Windows.Forms.View.Details;
            this.listViewOutput.SelectedIndexChanged += new System.EventHandler(this.listViewOutput_SelectedIndexChanged);
            // 
            // columnHeaderOutput
            // 
            this.columnHeaderOutput.Text = "Output";
            this.columnHeaderOutput.Width = 117;
            // 
            // columnHeaderOutputStatus
            // 
            this.columnHeaderOutputStatus.Text = "Status";
            this.columnHeaderOutputStatus.Width = 96;
            // 
            // IOForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.listViewOutput);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.listViewInput);
            this.Controls.Add(this.panelDivider);
            this.Controls.Add(this.buttonDeactivate);
            this.Controls.Add(this.buttonActivate);
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "IOForm";
            this.Text = "I/O Ports";
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.IOForm_HelpRequested);
            this.Load += new System.EventHandler(this.IOForm_Load);
            this.ResumeLayout(false);

        }
        #endregion

        internal void ShowIOForDevice(ServiceMgr theManager, Device theDevice)
        {
            myManager = theManager;
            myDevice = theDevice;
            PopulateInputList();
            PopulateOutputList();
            ShowDialog();
        }

        private void IOForm_Load(object sender, EventArgs e)
        {
            // Get the state of all the ports
            myManager.JobStarter.AsyncGetActiveInput(myDevice, myInputHandler);
            myManager.JobStarter.AsyncGetActiveOutput(myDevice, myOutputHandler);
        }

        /// <summary>
        /// Adds one row per entry in InputNames, in the same order, so row i matches value i of the
        /// array later passed to UpdateInputState.
        /// </summary>
        private void PopulateInputList()
        {
            listViewInput.BeginUpdate();
            listViewInput.Items.Clear();
            for (int i = 0; i < myDevice.InputNames.Length; i++)
            {
                ListViewItem item = new ListViewItem();
                item.Text = myDevice.InputNames[i];
                item.SubItems.Add("");
                listViewInput.Items.Add(item);
            }
            listViewInput.EndUpdate();
        }

        private void PopulateOutputList()
        {
            listViewOutput.BeginUpdate();
            listViewOutput.Items.Clear();
            for (int i = 0; i < myDevice.OutputNames.Length; i++)
            {
                ListViewItem item = new ListViewItem();
                item.Text = myDevice.OutputNames[i];
                item.SubItems.Add("");
                listViewOutput.Items.Add(item);
            }
            listViewOutput.EndUpdate();
        }

        /// <summary>
        /// Each row shows active or inactive from the matching array value; rows with no value, or
        /// every row when theStates is null, show the failed status. For example, three inputs and
        /// a two-value array leave the third row marked failed. Only this handler re-enables
        /// Refresh and restores the cursor, so a refresh counts as finished when the input reply
        /// arrives.
        /// </summary>
        private void UpdateInputState(bool[] theStates)
        {
            if (listViewInput.InvokeRequired)
            {
                listViewInput.Invoke(myInputHandler, new object[] { theStates });
                return;
            }

            listViewInput.BeginUpdate();
            for (int i = 0; i < listViewInput.Items.Count; i++)
            {
                ListViewItem item = listViewInput.Items[i];
                if (theStates != null && i < theStates.Length)
                {
                    item.SubItems[1].Text = theStates[i] ? Resources.IO_Active : Resources.IO_Inactive;
                }
                else
                {
                    item.SubItems[1].Text = Resources.IO_Failed_Status;
                }
            }
            listViewInput.EndUpdate();
            buttonRefresh.Enabled = true;
            Cursor.Current = Cursors.Default;
        }

        private void UpdateOutputState(bool[] theStates)
        {
            if (listViewOutput.InvokeRequired)
            {
                listViewOutput.Invoke(myOutputHandler, new object[] { theStates });
                return;
            }

            listViewOutput.BeginUpdate();
            for (int i = 0; i < listViewOutput.Items.Count; i++)
            {
                ListViewItem item = listViewOutput.Items[i];
                if (theStates != null && i < theStates.Length)
                {
                    item.SubItems[1].Text = theStates[i] ? Resources.IO_Active : Resources.IO_Inactive;
                }
                else
                {
                    item.SubItems[1].Text = Resources.IO_Failed_Status;
                }
            }
            listViewOutput.EndUpdate();
        }

        /// <summary>
        /// On success the outputs are queried again so the list shows the new state; on failure a
        /// message box reports it. In both cases the busy flag is cleared and the buttons follow
        /// the selection again.
        /// </summary>
        private void ChangeOutputStateCallback(bool theResult)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(myOutputCallback, new object[] { theResult });
                return;
            }

            Cursor.Current = Cursors.Default;
            if (theResult)
            {
                myManager.JobStarter.AsyncGetActiveOutput(myDevice, myOutputHandler);
            }
            else
            {
                MessageBox.Show(Resources.IO_SetOutput_Failed, this.Text);
            }
            myOutputIsBusy = false;
            UpdateOutputButtons();
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            buttonRefresh.Enabled = false;
            myManager.JobStarter.AsyncGetActiveInput(myDevice, myInputHandler);
            myManager.JobStarter.AsyncGetActiveOutput(myDevice, myOutputHandler);
        }

        private void listViewOutput_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateOutputButtons();
        }

        /// <summary>
        /// Acts only when exactly one output is selected. The selected row's index is passed with
        /// true, and both buttons stay disabled until the callback runs.
        /// </summary>
        private void buttonActivate_Click(object sender, EventArgs e)
        {
            if (listViewOutput.SelectedIndices.Count == 1)
            {
                Cursor.Current = Cursors.WaitCursor;
                myOutputIsBusy = true;
                UpdateOutputButtons();
                myManager.JobStarter.AsyncSetActiveOutput(myDevice, listViewOutput.SelectedIndices[0], true, myOutputCallback);
            }
        }

        private void buttonDeactivate_Click(object sender, EventArgs e)
        {
            if (listViewOutput.SelectedIndices.Count == 1)
            {
                Cursor.Current = Cursors.WaitCursor;
                myOutputIsBusy = true;
                UpdateOutputButtons();
                myManager.JobStarter.AsyncSetActiveOutput(myDevice, listViewOutput.SelectedIndices[0], false, myOutputCallback);
            }
        }

        /// <summary>
        /// Both buttons need exactly one selected output and no pending change. The current state
        /// of that output is not checked, so an active output can be activated again.
        /// </summary>
        private void UpdateOutputButtons()
        {
            bool aOneSelected = listViewOutput.SelectedIndices.Count == 1;
            buttonActivate.Enabled = aOneSelected && !myOutputIsBusy;
            buttonDeactivate.Enabled = aOneSelected && !myOutputIsBusy;
        }

        /// <summary>
        /// Marking the event handled stops it from going on to parent controls; the help file then
        /// opens at its device anchor.
        /// </summary>
        private void IOForm_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            hlpevent.Handled = true;
            HelpFile.ShowHelp(this, HelpFile.FileName + "#device");
        }
    }
}
