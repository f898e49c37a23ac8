/*
 * Reads a motion-JPEG stream over HTTP and keeps frames in a pool of three reusable buffers. Index
 * 0 of the pool is the oldest buffer and the last index is the newest. Start opens the response
 * and launches a background worker. The worker finds each part's Content-Length, fills the oldest
 * buffer with that many bytes and appends it as newest. GetCurrentFrame decodes the newest buffer.
 * A one-shot timer and Stop end a stalled read by closing the connection. A ManualResetEvent stays
 * reset while a worker runs.
 */
using System;
using System.IO;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using System.Text;

namespace InstallationMonitor.Network
{
    /// <summary>
    /// Stopped is reported after Stop ends the worker, and Disconnected after a read failure or a
    /// frame timeout.
    /// </summary>
    public enum StreamState { Stopped, Reading, Disconnected };

    public delegate void StreamStateChangedHandler(object theSender, StreamState theState);

    internal class MJPEGStreamReader
    {
        public event StreamStateChangedHandler StreamStateChanged;

        #region Constants

        /// <summary>
        /// Milliseconds allowed for the HTTP request to return a response.
        /// </summary>
        private const int WebRequest_Timeout            = 12000;
        /// <summary>
        /// Milliseconds allowed for reading one whole frame, header and body, before the timer
        /// closes the stream.
        /// </summary>
        private const int ReadFrame_Timeout             = 3000;
        /// <summary>
        /// Milliseconds that Stop and Start wait for the worker to signal that it has finished.
        /// </summary>
        private const int Stop_Timeout                  = 5000;

        /// <summary>
        /// Marker searched for in each part header; the decimal byte count follows it.
        /// </summary>
        private const string Stream_ContentLength       = "Content-Length: ";
        /// <summary>
        /// The blank line that ends a part header; the JPEG bytes begin right after it.
        /// </summary>
        private const string Stream_ImageStart          = "\r\n\r\n";

        /// <summary>
        /// Size of the header scratch buffer; a header without both markers inside this many bytes
        /// is discarded.
        /// </summary>
        private const int Stream_BufferSize             = 512;
        /// <summary>
        /// Number of frame sizes kept for GetAverageFrameSize.
        /// </summary>
        private const int FrameSampleCount              = 10;

        #endregion

        #region Attributes
        
        private string myAddress;
        private string myResolution;
        private string myRotation;
        private string myChannel;
        private string myCompression;
        private int myPort;
        private NetworkCredential myCredentials;

        private int myFPS;
        /// <summary>
        /// Volatile because Start and Stop write it while the worker thread polls it.
        /// </summary>
        private volatile bool myIsRunning;
        private bool myHideOverlay;
        
        private WebResponse myConnection;
        private Stream myVideoStream;
        /// <summary>
        /// Buffer pool: index 0 is the oldest buffer and the last element is the newest completed
        /// frame.
        /// </summary>
        private List<FrameBuffer> myReadFrames;
        /// <summary>
        /// Recent frame sizes in bytes, newest first.
        /// </summary>
        private LinkedList<int> myFrameSamples;
        
        /// <summary>
        /// Signalled while no worker runs; Start resets it and the worker sets it on exit.
        /// </summary>
        private ManualResetEvent myStoppedEvent;
        
        #endregion

        #region Construction

        public MJPEGStreamReader()
        {
            myIsRunning = false;
            myHideOverlay = false;
            myResolution = null;
            myFPS = 25;
            myPort = 80;
            // Starts signalled, so the first Start does not wait.
            myStoppedEvent = new ManualResetEvent(true);
            myReadFrames = new List<FrameBuffer>();
            // Three buffers: even while the worker fills one and one GetCurrentFrame call holds
            // another, one is still in the list.
            myReadFrames.Add(new FrameBuffer());
            myReadFrames.Add(new FrameBuffer());
            myReadFrames.Add(new FrameBuffer());
            myFrameSamples = new LinkedList<int>();
        }
        #endregion

        #region Properties

        public string Compression
        {
            get
            {
                return myCompression;
            }
            set
            {
                myCompression = value;
            }
        }
        
        public string Channel
        {
            get
            {
                return myChannel;
            }
            set
            {
                myChannel = value;
            }
        }
        
        public string Rotation
        {
            get
            {
                return myRotation;
            }
            set
            {
                myRotation = value;
            }
        }
        
        public bool HideOverlay
        {
            get
            {
                return myHideOverlay;
            }
            set
            {
                myHideOverlay = value;
            }
        }

        public int FPS
        {
            get
            {
                return myFPS;
            }
            set
            {
                myFPS = value;
            }
        }

        public string Resolution
        {
            get
            {
                return myResolution;
            }
            set
            {
                myResolution = value;
            }
        }

        public string Address
        {
            get
            {
                return myAddress;
            }
            set
            {
                myAddress = value;
            }
        }

        public int Port
        {
            get
            {
                return myPort;
            }
            set
            {
                myPort = value;
            }
        }

        public NetworkCredential Credentials
        {
            get
            {
                return myCredentials;
            }
            set
            {
                myCredentials = value;
            }
        }

        public bool IsRunning
        {
            get
            {
                return myIsRunning;
            }
        }

        #endregion

        #region Public methods
        public string CreateURL()
        {
            string uri = string.Format("http://{0}:{1}/axis-cgi/mjpg/video.cgi?fps={2}", myAddress, myPort.ToString(), myFPS.ToString());
            
            if (myHideOverlay)
                uri += "&date=0&clock=0&text=0";

            // A null value is not "Default", so string.Format appends the parameter with an empty
            // value. The constructor leaves all four of these fields null.
            if (myResolution != "Default")
                uri += string.Format("&resolution={0}", myResolution);

            if (myRotation != "Default")
                uri += string.Format("&rotation={0}", myRotation);

            if (myCompression != "Default")
                uri += string.Format("&compression={0}", myCompression);

            if (myChannel != "Default")
                uri += string.Format("&camera={0}", myChannel);

            return uri;
        }


        /// <summary>
        /// Returns true if a worker is already running or a new one was started. Returns false if a
        /// previous worker is still running after Stop_Timeout, or if the request fails.
        /// </summary>
        public bool Start()
        {
            // Locking on the instance keeps Start and Stop from interleaving.
            lock (this)
            {
                if (myIsRunning)
                    return true;
                // A worker that Stop gave up waiting for still uses the stream fields.
                if (!myStoppedEvent.WaitOne(Stop_Timeout, false))
                    return false;

                lock (myFrameSamples)
                {
                    // Cleared so the average covers only frames of the new stream.
                    myFrameSamples.Clear();
                }
                
                string uri = CreateURL();
                try
                {
                    WebRequest request = WebRequest.Create(uri);
                    request.Timeout = WebRequest_Timeout;
                    request.Credentials = myCredentials;

                    // Blocks for up to WebRequest_Timeout; any exception here falls through to
                    // return false.
                    myConnection = request.GetResponse();
                    myVideoStream = myConnection.GetResponseStream();

                    myIsRunning = true;
                    // Reset before the worker runs, so that a Stop right after this Start waits for it.
                    myStoppedEvent.Reset();

                    Thread workerThread = new Thread(new ThreadStart(ThreadWorker));
                    // A background thread does not keep the process alive on exit.
                    workerThread.IsBackground = true;
                    workerThread.Name = "Worker for: " + myAddress;
                    workerThread.Start();

                    return true;
                }
                catch (Exception)
                { }

                myIsRunning = false;
                return false;
            }


        }

        /// <summary>
        /// Clears the running flag before closing the stream, so the worker's read fails and the
        /// worker reports Stopped rather than Disconnected. If no stream was ever opened, the
        /// exception is swallowed. The wait is bounded, so Stop can return while the worker is
        /// still running.
        /// </summary>
        public void Stop()
        {
            lock (this)
            {
                myIsRunning = false;
                try
                {
                    myVideoStream.Close();
                    myConnection.Close();
                }
                catch (Exception)
                { }
                myStoppedEvent.WaitOne(Stop_Timeout, false);
            }
        }

        #endregion

        #region Threadfunctions

        private void ThreadWorker()
        {// Note that the thread MUST return data in "myReadFrames", otherwise the call to "GetCurrentFrame" will never return data! 
         
            // Raised on the worker thread, not on the caller's.
            if (StreamStateChanged != null)
                StreamStateChanged(this, StreamState.Reading);

            StreamState finalReason = StreamState.Stopped;

            byte[] readBuffer = new byte[Stream_BufferSize];
            // One-shot timer; it is re-armed at the start of each frame, so it only fires when a
            // single frame takes longer than ReadFrame_Timeout.
            Timer frameTimer = new Timer(FrameTimeoutCallback, null, ReadFrame_Timeout, Timeout.Infinite);
            FrameBuffer frameBuffer = null;
            try
            {
                while (myIsRunning)
                {
                    int accumulate = 0, read = 0;
                    int start = -1, beginLength = -1;
                    frameTimer.Change(ReadFrame_Timeout, Timeout.Infinite);
                    // Reads header bytes into readBuffer until both markers are found. Because
                    // ASCII maps one byte to one character, string indexes equal byte offsets. If
                    // 512 bytes fill without both markers, the loop breaks, the check below skips,
                    // and the scan starts over from empty.
                    while (start == -1 || beginLength == -1)
                    {
                        accumulate += read;
                        if (accumulate >= Stream_BufferSize)
                            break;
                    
                        read = myVideoStream.Read(readBuffer, accumulate, Stream_BufferSize - accumulate);
                        // The end of the stream is a disconnect; reading on would spin for ever.
                        if (read == 0)
                            throw new EndOfStreamException();

                        // The whole buffer is searched again after each read; accumulate counts
                        // the bytes from earlier reads, and read the bytes just received.
                        string buffer = Encoding.ASCII.GetString(readBuffer, 0, accumulate + read);
                        start = buffer.IndexOf(Stream_ContentLength);
                        beginLength = buffer.IndexOf(Stream_ImageStart);
                    }

                    if (start != -1 && beginLength != -1)
                    {
                        start += Stream_ContentLength.Length;
                        // For "Content-Length: 1234\r\n\r\n", start points at "1234" and the slice
                        // ends at the blank line, giving 1234. If a blank line comes before the
                        // marker, the count is negative, GetString throws and the worker ends as
                        // Disconnected.
                        string lengthStr = Encoding.ASCII.GetString(readBuffer, start, beginLength - start);
                        int imageLength = int.Parse(lengthStr);
                        if (imageLength < 0)
                            throw new FormatException("Invalid frame length.");

                        // This buffer is removed from the pool while it fills, so GetCurrentFrame
                        // cannot decode a partial frame.
                        frameBuffer = GetOldestBuffer();
                        if (frameBuffer.Buffer == null || frameBuffer.Buffer.Length < imageLength)
                        {
                            // Allocates 50% headroom so slightly larger frames reuse the array,
                            // for example 10000 bytes gives 15000. The check skips the headroom
                            // where adding it would overflow int.
                            int capacity = imageLength <= int.MaxValue - imageLength / 2 ? imageLength + imageLength / 2 : imageLength;
                            frameBuffer.Buffer = new byte[capacity];
                        }

                        frameBuffer.Size = imageLength;

                        int imageStart = 0;
                        beginLength += Stream_ImageStart.Length;
                        // The header read may already hold the first image bytes; Min keeps the
                        // copy within this frame.
                        if (beginLength < accumulate + read)
                        {
                            int available = Math.Min(accumulate + read - beginLength, imageLength);
                            System.Buffer.BlockCopy(readBuffer, beginLength, frameBuffer.Buffer, 0, available);
                            imageStart = available;
                            imageLength -= imageStart;
                        }

                        while (imageLength > 0)
                        {
                            // Reads straight into the frame buffer until exactly the remaining
                            // byte count has arrived.
                            read = myVideoStream.Read(frameBuffer.Buffer, imageStart, imageLength);
                            if (read == 0)
                                throw new EndOfStreamException();
                            imageStart += read;
                            imageLength -= read;
                        }

                        // Appending marks the buffer as the newest complete frame.
                        AddNewBuffer(frameBuffer);

                        AddNewFrameSample(frameBuffer.Size);

                        // Cleared so the finally block does not return a buffer that is already in
                        // the pool.
                        frameBuffer = null;
                    }
                }
            }
            catch (Exception)
            {
                // The timer callback closes the stream without clearing the flag, so a frame
                // timeout is reported as Disconnected.
                if (myIsRunning)
                {
                    finalReason = StreamState.Disconnected;
                }
            }
            finally
            {
                if (frameBuffer != null)
                {
                    // A half-filled buffer goes back at the front as oldest, so the worker
                    // overwrites it next and GetCurrentFrame never picks it up.
                    AddOldBuffer(frameBuffer);
                }

                try
                {
                    myVideoStream.Close();
                    myConnection.Close();
                }
                catch (Exception)
                {
                }
            }

            // The flag is cleared and the event set before the state is reported, so a handler can
            // call Start again without waiting.
            frameTimer.Dispose();
            myIsRunning = false;
            myStoppedEvent.Set();

            if (StreamStateChanged != null)
                StreamStateChanged(this, finalReason);

        }

        /// <summary>
        /// Runs on a thread-pool thread; closing the stream makes the worker's blocking Read fail.
        /// </summary>
        private void FrameTimeoutCallback(object theState)
        {// "Force" a read timeout...
            try
            {
                myVideoStream.Close();
                myConnection.Close();
            }
            catch (Exception)
            { }
        }

        #endregion

        #region Frame Sample handling
        private void AddNewFrameSample(int theSample)
        {
            lock (myFrameSamples)
            {
                // Drops the oldest size once ten are held.
                if (myFrameSamples.Count == FrameSampleCount)
                {
                    myFrameSamples.RemoveLast();
                }
                myFrameSamples.AddFirst(theSample);
            }
        }
        #endregion

        #region Buffer handling
        
        /// <summary>
        /// Takes the front, oldest buffer; the worker fills this one next.
        /// </summary>
        private FrameBuffer GetOldestBuffer()
        {
            lock (myReadFrames)
            {
                FrameBuffer buffer = myReadFrames[0];
                myReadFrames.RemoveAt(0);
                return buffer;
            }
        }

        /// <summary>
        /// Takes the last, newest buffer for decoding.
        /// </summary>
        private FrameBuffer GetNewBuffer()
        {
            lock (myReadFrames)
            {
                FrameBuffer buffer = myReadFrames[myReadFrames.Count - 1];
                myReadFrames.RemoveAt(myReadFrames.Count - 1);
                return buffer;
            }
        }

        private void AddNewBuffer(FrameBuffer theBuffer)
        {
            lock (myReadFrames)
            {
                myReadFrames.Add(theBuffer);
            }
        }

        private void AddOldBuffer(FrameBuffer theBuffer)
        {
            lock (myReadFrames)
            {
                myReadFrames.Insert(0,theBuffer);
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Returns 0 until ten sizes are collected. Otherwise it uses integer division, so sizes
        /// that sum to 123456 give 12345.
        /// </summary>
        public int GetAverageFrameSize()
        {
            lock (myFrameSamples)
            {
                if (myFrameSamples.Count == FrameSampleCount)
                {
                    int total = 0;
                    foreach (int val in myFrameSamples)
                    {
                        total += val;
                    }

                    total = total / FrameSampleCount;

                    return total;

                }
                return 0;
            }
        }

        /// <summary>
        /// Return most recent frame as bitmap.
        /// </summary>
        /// <returns>Bitmap representing the current frame, or null if none exists.</returns>
        public Bitmap GetCurrentFrame()
        {
            // The newest buffer is removed from the pool while it is decoded, so the worker cannot
            // refill it in the meantime.
            Bitmap currentFrame = null;
            FrameBuffer frameBuffer = GetNewBuffer();
            bool success = false;

            // Before any frame arrives, the newest buffer has no array, so null is returned.
            if (frameBuffer.Buffer != null)
            {
                try
                {
                    MemoryStream bufferStream = new MemoryStream(frameBuffer.Buffer, 0, frameBuffer.Size, false);
                    // A bitmap may read its stream for as long as it lives, and the worker fills
                    // this buffer again, so the caller gets a copy with pixels of its own.
                    Bitmap decodedFrame = new Bitmap(bufferStream);
                    // The copy constructor gives pixels that no longer depend on bufferStream.
                    currentFrame = new Bitmap(decodedFrame);
                    decodedFrame.Dispose();
                    bufferStream.Close();
                    success = true;
                }
                catch (Exception)
                { }
            }

            // Add the buffer back to the free list once we are done...
            if (success)
            {
                // Put back as newest, so a following call can decode the same frame again if no
                // newer one has arrived.
                AddNewBuffer(frameBuffer);
            }
            else
            {
                // On failure the buffer goes to the front, so the worker overwrites it next.
                AddOldBuffer(frameBuffer);
            }

            return currentFrame;
        }
        #endregion


    }
}
