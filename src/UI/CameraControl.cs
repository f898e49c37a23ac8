using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Net;
using InstallationMonitor.Network;

namespace InstallationMonitor.UI
{
    /// <summary>
    /// Same members and values as StreamState, which CameraControl casts to this type.
    /// </summary>
    public enum CameraState { Stopped, Reading, Disconnected };

    public delegate void CameraStateChangedHandler(object theSender, CameraState theState);

    /// <summary>
    /// Paints MJPEG frames straight onto a cached Graphics from a timer callback. It either scales
    /// the frame to fit or shows an unscaled part that can be scrolled by tapping.
    /// </summary>
    public class CameraControl : UserControl
    {
        private delegate void PaintBitmapDelegate(Bitmap theImage);

        private System.ComponentModel.IContainer components;
        private MJPEGStreamReader myReader;
        private System.Threading.Timer myFrameTimer;
        private PaintBitmapDelegate myPainter;
        private Graphics myGraphics;
        private SolidBrush myBlackBrush;
        private SolidBrush myWhiteBrush;
        private bool myScaleToFit;
        private bool myAllowMagnification;
        /// <summary>
        /// In scroll mode, the top-left of the visible source area in image pixels. Null means
        /// centre the view on the next frame.
        /// </summary>
        private int? myXPosition;
        private int? myYPosition;
        /// <summary>
        /// Requests a background fill before the next frame, so pixels left from an earlier size,
        /// position or mode are erased.
        /// </summary>
        private volatile bool myClearAll;
        private CameraState myCurrentState;
        private string myDisconnectedMessage;
        public event CameraStateChangedHandler CameraStateChanged;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (myFrameTimer != null))
                myFrameTimer.Dispose();
            if (disposing && (myGraphics != null))
            {
                myGraphics.Dispose();
                myGraphics = null;
            }
            if (disposing && (components != null))
                components.Dispose();
            if (disposing)
            {
                myBlackBrush.Dispose();
                myWhiteBrush.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // CameraControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Name = "CameraControl";
            this.Resize += new System.EventHandler(this.CameraControl_Resize);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CameraControl_MouseUp);
            this.ResumeLayout(false);

        }
        #endregion

        public CameraControl()
        {
            InitializeComponent();
            // Created once and reused for every frame; disposed in Dispose.
            myGraphics = CreateGraphics();
            myReader = new MJPEGStreamReader();
            myReader.StreamStateChanged += new StreamStateChangedHandler(MJPEGStreamReader_StreamStateChanged);
            myPainter = PaintBitmap;
            // An infinite period makes this one-shot. Each UpdateFrame re-arms it, so callbacks never
            // overlap. The first tick fires at once, before Start, but only once the field holds
            // the timer that UpdateFrame re-arms.
            myFrameTimer = new System.Threading.Timer(UpdateFrame, null, Timeout.Infinite, Timeout.Infinite);
            myFrameTimer.Change(0, Timeout.Infinite);
            myScaleToFit = true;
            myAllowMagnification = false;
            myXPosition = null;
            myYPosition = null;
            myClearAll = false;
            myCurrentState = CameraState.Stopped;
            myBlackBrush = new SolidBrush(Color.Black);
            myWhiteBrush = new SolidBrush(Color.White);
            myDisconnectedMessage = null;
        }

        public string DisconnectedMessage
        {
            get { return myDisconnectedMessage; }
            set { myDisconnectedMessage = value; }
        }

        public bool AllowMagnification
        {
            get { return myAllowMagnification; }
            set
            {
                myAllowMagnification = value;
                // Always forces a clear, even if the value is unchanged.
                myClearAll = true;
            }
        }

        public bool ScaleToFit
        {
            get { return myScaleToFit; }
            set 
            {
                if (myScaleToFit != value)
                {
                    myScaleToFit = value;
                    if (!myScaleToFit)
                    {
                        // Leaving fit mode drops the old position, so the next frame re-centres.
                        myXPosition = null;
                        myYPosition = null;
                    }
                    myClearAll = true;
                }
            }
        }

        public bool HideOverlay
        {
            get { return myReader.HideOverlay; }
            set { myReader.HideOverlay = value; }
        }

        public int FPS
        {
            get { return myReader.FPS; }
            set { myReader.FPS = value; }
        }

        public string Resolution
        {
            get { return myReader.Resolution; }
            set { myReader.Resolution = value; }
        }

        public string Rotation
        {
            get { return myReader.Rotation; }
            set { myReader.Rotation = value; }
        }

        public string Channel
        {
            get { return myReader.Channel; }
            set { myReader.Channel = value; }
        }

        public string Compression
        {
            get { return myReader.Compression; }
            set { myReader.Compression = value; }
        }

        public string Address
        {
            get { return myReader.Address; }
            set { myReader.Address = value; }
        }

        public int Port
        {
            get { return myReader.Port; }
            set { myReader.Port = value; }
        }

        public NetworkCredential Credentials
        {
            get { return myReader.Credentials; }
            set { myReader.Credentials = value; }
        }

        public bool IsRunning
        {
            get { return myReader.IsRunning; }
        }

        public int AverageFrameSize
        {
            get { return myReader.GetAverageFrameSize(); }
        }

        private void MJPEGStreamReader_StreamStateChanged(object theSender, StreamState theState)
        {
            // The cast relies on StreamState and CameraState sharing underlying values.
            myCurrentState = (CameraState)theState;
            if (CameraStateChanged != null)
                CameraStateChanged(this, (CameraState)theState);
        }

        public bool Start()
        {
            if (myReader.Start())
            {
                myClearAll = true;
                // FPS must be nonzero, or the division throws. For example, 10 FPS gives a 100 ms
                // delay.
                myFrameTimer.Change(1000 / myReader.FPS, Timeout.Infinite);
                return true;
            }
            return false;
        }

        public void Stop()
        {
            myReader.Stop();
        }

        /// <summary>
        /// Runs on a timer thread. The timer is re-armed even when no frame is available. An
        /// ObjectDisposedException during teardown skips the re-arm, so the loop ends.
        /// </summary>
        private void UpdateFrame(object theState)
        {
            try
            {
                Bitmap aImage = myReader.GetCurrentFrame();
                if (aImage != null)
                {
                    PaintBitmap(aImage);
                    // Safe here because Invoke in PaintBitmap waits until painting has finished.
                    aImage.Dispose();
                }
                myFrameTimer.Change(1000 / myReader.FPS, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
                // Mono raises this instead once the closed form's window handle is gone.
            }
        }

        private void PaintBitmap(Bitmap theImage)
        {
            try
            {
                if (InvokeRequired)
                {
                    Invoke(myPainter, new object[] { theImage });
                    return;
                }
                // A frame handed to Invoke just before Dispose is painted after it, when the
                // Graphics is gone. Without a handle InvokeRequired is false on the timer thread
                // too, and painting there would race with Dispose.
                if (myGraphics == null || !IsHandleCreated)
                    return;

                if (myClearAll)
                {
                    SolidBrush aBrush = new SolidBrush(BackColor);
                    myGraphics.FillRectangle(aBrush, ClientRectangle);
                    aBrush.Dispose();
                    myClearAll = false;
                }
                if (myScaleToFit)
                {                    
                    // Calculate the scale factor
                    double aScale = 1.0;
                    // The frame is scaled only if it exceeds the control or magnification is
                    // allowed. The side with the smaller ratio is fitted, so the whole frame shows.
                    // For example, a 640x480 frame in a 240x268 control uses 240/640 = 0.375,
                    // giving 240x180 drawn at y = 134 - 90 = 44.
                    if ((theImage.Width > Width || theImage.Height > Height) || myAllowMagnification)
                    {
                        aScale = Math.Min((double)Width / theImage.Width, (double)Height / theImage.Height);
                    }
                    
                    // Calc the actual size of the image we'll use
                    int aWidth = (int)(theImage.Width * aScale);
                    int aHeight = (int)(theImage.Height * aScale);

                    // Calc where we'll draw it
                    int aX = Width / 2 - aWidth / 2;
                    int aY = Height / 2 - aHeight / 2;

                    // Draw the image
                    myGraphics.DrawImage(theImage, new Rectangle(aX, aY, aWidth, aHeight),
                        new Rectangle(0, 0, theImage.Width, theImage.Height), GraphicsUnit.Pixel);
                }
                else
                {
                    // Calc how much of the image will be visible and where we'll draw it
                    int aWidth = Math.Min(Width, theImage.Width);
                    int aHeight = Math.Min(Height, theImage.Height);
                    int aX = Width / 2 - aWidth / 2;
                    int aY = Height / 2 - aHeight / 2;

                    // Position it if we need to
                    if (myXPosition == null || myYPosition == null)
                    {
                        // On the first frame the view centres on the image. For example, a 640x480
                        // frame in a 240x268 control gives X = 200 and Y = 106.
                        myXPosition = theImage.Width / 2 - Width / 2;
                        myYPosition = theImage.Height / 2 - Height / 2;
                        if (myXPosition < 0)
                            myXPosition = 0;
                        if (myYPosition < 0)
                            myYPosition = 0;
                    }
                    // Pulls the view back inside the right and bottom edges, which taps and
                    // resizes can push past.
                    if (myXPosition + aWidth > theImage.Width)
                        myXPosition = theImage.Width - aWidth;
                    if (myYPosition + aHeight > theImage.Height)
                        myYPosition = theImage.Height - aHeight;

                    // Calc how much of the image will be drawn
                    Rectangle aSourceRect = new Rectangle(myXPosition.Value, myYPosition.Value, aWidth, aHeight);

                    // Calc where we'll draw it
                    Rectangle aDestRect = new Rectangle(aX, aY, aWidth, aHeight);

                    // Draw the image. Mono's libgdiplus draws nothing for an unscaled JPEG frame
                    // on a control, so the visible part goes through a 32-bit bitmap first.
                    using (Bitmap aPart = new Bitmap(aWidth, aHeight))
                    {
                        using (Graphics aPartGraphics = Graphics.FromImage(aPart))
                        {
                            aPartGraphics.DrawImage(theImage, new Rectangle(0, 0, aWidth, aHeight), aSourceRect, GraphicsUnit.Pixel);
                        }
                        myGraphics.DrawImage(aPart, aDestRect, new Rectangle(0, 0, aWidth, aHeight), GraphicsUnit.Pixel);
                    }
                }

                // Add the disconnected message if needed
                if (!myReader.IsRunning && myDisconnectedMessage != null)
                {
                    // The message is drawn white, offset by one pixel, under the black text, so it
                    // stays readable on light or dark frames.
                    myGraphics.DrawString(myDisconnectedMessage, Font, myWhiteBrush, 1.0f, 1.0f);
                    myGraphics.DrawString(myDisconnectedMessage, Font, myBlackBrush, 0.0f, 0.0f);
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// The tapped point becomes the new centre. For example, a tap at x = 200 in a 240-wide
        /// control adds 80 to X. Only the left and top edges are clamped here; the next paint
        /// clamps the others. Taps are ignored until a frame has set the position.
        /// </summary>
        private void CameraControl_MouseUp(object sender, MouseEventArgs e)
        {
            // Scroll the image if we're not scaling to fit
            if (!myScaleToFit && myXPosition != null && myYPosition != null)
            {
                if (e.X < Width / 2)
                    myXPosition -= (Width / 2 - e.X);
                else myXPosition += e.X - (Width / 2);
                if (myXPosition < 0)
                    myXPosition = 0;
                if (e.Y < Height / 2)
                    myYPosition -= (Height / 2 - e.Y);
                else myYPosition += e.Y - (Height / 2);
                if (myYPosition < 0)
                    myYPosition = 0;
            }
        }

        private void CameraControl_Resize(object sender, EventArgs e)
        {
            // A size change can leave old pixels outside the new image area.
            myClearAll = true;
            // The cached Graphics keeps the clip of the size it was made at, so it is made again.
            if (myGraphics != null)
            {
                myGraphics.Dispose();
                myGraphics = CreateGraphics();
            }
        }
    }
}
