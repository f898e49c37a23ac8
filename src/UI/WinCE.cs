/*
 * Adjusts Windows Forms layout only when PlatformInfo.IsWinCE() reports true; otherwise each
 * public method does nothing. Two methods remove the form's menu, set its minimize and maximize
 * boxes, then either enlarge it and move it near the top-left or center it within the primary
 * screen's working area. The third makes room for the menu bar by pushing controls down before
 * resizing and maximizing.
 */
using System;
using System.Windows.Forms;
using InstallationMonitor.Process;
using System.Collections.Generic;
using System.Drawing;

namespace InstallationMonitor.UI
{
    class WinCE
    {

        const int INDENT_OFFSET_X = 20;
        const int INDENT_OFFSET_Y = 40;
        /// <summary>
        /// Added to the font size to estimate the menu bar height, e.g. a 9pt font gives an offset
        /// of 24 pixels.
        /// </summary>
        const int MENUBAR_MAGIC_NUMBER = 15;

		public static void IndentResizeNoMenu(Form theForm, Boolean theMinimizeBox, Boolean theMaximizeBox)
		{
			if (PlatformInfo.IsWinCE())
			{
				theForm.Menu = null;
				theForm.MinimizeBox = theMinimizeBox;
				theForm.MaximizeBox = theMaximizeBox;

				ResizeForm(theForm);
				IndentForm(theForm);
			}
		}

		private static void ResizeForm(Form theForm)
		{
			// Only grows the form: with a 240-wide working area, a 100-wide form becomes 120 wide
			// and a 300-wide form stays 300.
			theForm.Width = Math.Max(Screen.PrimaryScreen.WorkingArea.Width / 2, theForm.Width);
			theForm.Height = Math.Max(Screen.PrimaryScreen.WorkingArea.Height / 2, theForm.Height);
		}

		private static void IndentForm(Form theForm)
		{
			// Each offset is applied only if the form still fits with that margin, e.g. width 200
			// in a 240 area: 220 < 240, so Left becomes 20.
			if (theForm.Width + INDENT_OFFSET_X < Screen.PrimaryScreen.WorkingArea.Width)
			{
				theForm.Left = INDENT_OFFSET_X;
			}
			if (theForm.Height + INDENT_OFFSET_Y < Screen.PrimaryScreen.WorkingArea.Height)
			{
				theForm.Top = INDENT_OFFSET_Y;
			}
		}

        public static void CenterNoMenu(Form theForm, Boolean theMinimizeBox, Boolean theMaximizeBox)
        {
            if (PlatformInfo.IsWinCE())
            {
                theForm.Menu = null;
                theForm.MinimizeBox = theMinimizeBox;
                theForm.MaximizeBox = theMaximizeBox;

                int aLeft;
                int aTop;

                aLeft = Screen.PrimaryScreen.WorkingArea.Width / 2 - theForm.Width / 2;
                aTop = Screen.PrimaryScreen.WorkingArea.Height / 2 - theForm.Height / 2;

                // Pulls the form back so its edge meets the working area's edge; Math.Max keeps
                // the position at 0 when the form is larger than the area.
                if (theForm.Width + aLeft > Screen.PrimaryScreen.WorkingArea.Width)
                {
                    aLeft = Math.Max(Screen.PrimaryScreen.WorkingArea.Width - theForm.Width, 0);
                }

                if (theForm.Height + aTop > Screen.PrimaryScreen.WorkingArea.Height)
                {
                    aTop = Math.Max(Screen.PrimaryScreen.WorkingArea.Height - theForm.Height, 0);
                }

                theForm.Top = aTop;
                theForm.Left = aLeft;
            }
        }

        public static void MaximizeFixMenu(Form theForm)
        {
            if (PlatformInfo.IsWinCE())
            {
                AdjustItemsForMenuSpace(theForm);
                ResizeForm(theForm);
                theForm.WindowState = FormWindowState.Maximized;
            }
        }

        private static void AdjustItemsForMenuSpace(Form theForm)
        {
            if (theForm.Menu != null)
            {
                int anOffset = (int)(theForm.Font.Size + MENUBAR_MAGIC_NUMBER);
                Dictionary<Control, AnchorStyles> aControlAnchors = new Dictionary<Control, AnchorStyles>();

                // Anchors are set to Top|Left so growing the form doesn't stretch or move anchored
                // controls; the saved anchors are restored after the shift.
                foreach (Control aControl in theForm.Controls)
                {
                    aControlAnchors.Add(aControl, aControl.Anchor);
                    aControl.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left);
                }

                theForm.Height += anOffset;

                foreach (Control aControl in theForm.Controls)
                {
                    aControl.Top += anOffset;
                    aControl.Anchor = aControlAnchors[aControl];
                }
            }
        }
    }
}
