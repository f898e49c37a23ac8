/*
 * Draws a bar comparing the current average size with the first size set after a reset: growth
 * fills right of the centre line in the high colour, shrinking fills left in the low colour, and a
 * line marks the peak. Pens and brushes are made once in the constructor, recoloured by the colour
 * setters and freed in Dispose.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace InstallationMonitor.UI {
  public class FocusIndicatorControl : UserControl {
    private System.ComponentModel.IContainer components;

    public FocusIndicatorControl() 
      : base() {
      InitializeComponent();

      myHighColor = Color.Green;
      myLowColor = Color.Red;
      myPeakColor = Color.Blue;
      myBorderColor = Color.Black;
      CreatePensAndBrushes();

      ResetIndicator();
    }

    // Each setter recolours the pen or brush that paints with the colour.
    public Color HighColor {
      get { return myHighColor; }
      set { myHighColor = value; myHighBrush.Color = value; }
    }
    public Color LowColor {
      get { return myLowColor; }
      set { myLowColor = value; myLowBrush.Color = value; }
    }
    public Color PeakColor {
      get { return myPeakColor; }
      set { myPeakColor = value; myPeakPen.Color = value; }
    }
    public Color BorderColor {
      get { return myBorderColor; }
      set { myBorderColor = value; myBorderPen.Color = value; }
    }
    public int CurrentAverageSize {
      get { return myCurrentAverageSize; }
      set { 
        // Only a changed value repaints. The first value after a reset becomes the baseline, and
        // the peak is the largest value since.
        if (value != myCurrentAverageSize) {
          myCurrentAverageSize = value;

          if (myCurrentAverageSize > myPeakAverageSize) {
            myPeakAverageSize = myCurrentAverageSize;
          }
          if (myInitialAverageSize == 0) {
            myInitialAverageSize = myCurrentAverageSize;
          }

          Invalidate();
        }
      }
    }

    /// <summary>
    /// Does not repaint; the cleared state shows on the next paint, and the next value set becomes
    /// the new baseline.
    /// </summary>
    public void ResetIndicator() {
      myInitialAverageSize = 0;
      myPeakAverageSize = 0;
      myCurrentAverageSize = 0;
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      if (disposing) {
        myBorderPen.Dispose();
        myPeakPen.Dispose();
        myHighBrush.Dispose();
        myLowBrush.Dispose();
        myBackBrush.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.SuspendLayout();
      // 
      // FocusIndicatorControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.Name = "FocusIndicatorControl";
      this.Size = new System.Drawing.Size(198, 64);
      this.Paint += new System.Windows.Forms.PaintEventHandler(this.FocusIndicatorControl_Paint);
      this.ResumeLayout(false);

    }

    #endregion

    private void CreatePensAndBrushes() {
      myBorderPen = new Pen(myBorderColor);
      myHighBrush = new SolidBrush(myHighColor);
      myLowBrush = new SolidBrush(myLowColor);
      myPeakPen = new Pen(myPeakColor);
      // BackColor is read once here, as it is when the constructor runs.
      myBackBrush = new SolidBrush(BackColor);
    }

    private void FocusIndicatorControl_Paint(object sender, PaintEventArgs e) {
      Rectangle clientRect = this.ClientRectangle;
      e.Graphics.DrawRectangle(myBorderPen, clientRect.Left, clientRect.Top, clientRect.Width-1, clientRect.Height-1);
      e.Graphics.FillRectangle(myBackBrush, clientRect.Left + 1, clientRect.Top + 1, clientRect.Width - 2, clientRect.Height - 2);

      int middleX = clientRect.Left + clientRect.Width / 2;

      // Until a baseline exists only the frame and centre line are drawn.
      if (myInitialAverageSize != 0) {
        int halfWidth = (clientRect.Width / 2) - 1;
        // With width 200, halfWidth is 99; baseline 50 and current 60 give 0.2, and 99 × 0.2
        // truncates to 19, a 19-pixel high bar. Current 40 gives -19, drawn leftward. Bars stop at
        // half the width, so tripling the size still fills just the right half.
        float percentageChange = (float)myCurrentAverageSize / myInitialAverageSize - 1.0f;
        int change = (int)(halfWidth * percentageChange);
        if (change > 0) {
          change = Math.Min(change, halfWidth);
          e.Graphics.FillRectangle(myHighBrush, middleX, clientRect.Top + 1, change, clientRect.Height - 2);
        }
        else if (change < 0) {
          change = Math.Max(change, -halfWidth);
          e.Graphics.FillRectangle(myLowBrush, middleX + change, clientRect.Top + 1, -change, clientRect.Height - 2);
        }

        percentageChange = (float)myPeakAverageSize / myInitialAverageSize - 1.0f;
        change = (int)(halfWidth * percentageChange);
        // The peak is never below the baseline, so only the right edge needs clamping.
        change = Math.Min(change, halfWidth);
        e.Graphics.DrawLine(myPeakPen, middleX + change, clientRect.Top + 1, middleX + change, clientRect.Bottom - 2);
      }

      e.Graphics.DrawLine(myBorderPen, middleX, clientRect.Top, middleX, clientRect.Bottom);
    }

    private int myInitialAverageSize = 0;
    private int myPeakAverageSize = 0;
    private int myCurrentAverageSize = 0;

    private Color myHighColor;
    private Color myLowColor;
    private Color myPeakColor;
    private Color myBorderColor;

    private Pen myBorderPen;
    private Pen myPeakPen;
    private SolidBrush myHighBrush;
    private SolidBrush myLowBrush;
    private SolidBrush myBackBrush;

  }
}
