// Stand-in for one network camera, which can't be had here. It serves what the program calls and
// nothing more: Basic authentication, the parameter list and its update, MJPEG video drawn on the
// fly, I/O port states and outputs, PTZ moves within limits, and answers to Bonjour queries. It
// prints each request it serves and each state it changes.
//
// mono Camera.exe --port 8081 --address 127.0.0.1 --serial 00408C000001 --name "Camera 1"
//     --user root --password pass --inputs 2 --outputs 2 --active-inputs 1 --ptz on
//     --pan -170,170 --tilt -90,0 --dciris on --resolutions 320x240,160x120 --rotations 0,180
//     --sources 1
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace InstallationMonitor.Stubs
{
    public class Camera
    {
        private const int BonjourPort = 5353;
        private static readonly IPAddress BonjourMulticastAddress = IPAddress.Parse("224.0.0.251");

        private int myPort = 8081;
        private string myAddress = "127.0.0.1";
        private string mySerialNumber = "00408C000001";
        private string myUserName = "root";
        private string myPassword = "pass";
        private bool myPtz;
        private int myMinPan = -170, myMaxPan = 170, myMinTilt = -90, myMaxTilt = 0;
        private string[] myResolutions = { "320x240", "160x120" };

        private Dictionary<string, string> myParameters = new Dictionary<string, string>();
        private bool[] myInputs;
        private bool[] myOutputs;
        private int myPan;
        private int myTilt;

        private volatile bool myIsRunning;
        private HttpListener myListener;
        private UdpClient myBonjourClient;

        public static void Main(string[] theArgs)
        {
            Camera aCamera = new Camera(theArgs);
            aCamera.Start();
            Console.WriteLine("{0}: serving on port {1} until stopped", aCamera.mySerialNumber, aCamera.myPort);
            Thread.Sleep(Timeout.Infinite);
        }

        public Camera(string[] theArgs)
        {
            Dictionary<string, string> anOptions = new Dictionary<string, string>();
            for (int i = 0; i + 1 < theArgs.Length; i += 2)
            {
                anOptions[theArgs[i].TrimStart('-')] = theArgs[i + 1];
            }
            string aValue;
            if (anOptions.TryGetValue("port", out aValue)) myPort = Int32.Parse(aValue);
            if (anOptions.TryGetValue("address", out aValue)) myAddress = aValue;
            if (anOptions.TryGetValue("serial", out aValue)) mySerialNumber = aValue;
            if (anOptions.TryGetValue("user", out aValue)) myUserName = aValue;
            if (anOptions.TryGetValue("password", out aValue)) myPassword = aValue;
            if (anOptions.TryGetValue("resolutions", out aValue)) myResolutions = aValue.Split(',');
            myPtz = Option(anOptions, "ptz", "off") == "on";
            if (anOptions.TryGetValue("pan", out aValue))
            {
                myMinPan = Int32.Parse(aValue.Split(',')[0]);
                myMaxPan = Int32.Parse(aValue.Split(',')[1]);
            }
            if (anOptions.TryGetValue("tilt", out aValue))
            {
                myMinTilt = Int32.Parse(aValue.Split(',')[0]);
                myMaxTilt = Int32.Parse(aValue.Split(',')[1]);
            }
            myPan = (myMinPan + myMaxPan) / 2;
            myTilt = (myMinTilt + myMaxTilt) / 2;

            myInputs = new bool[Int32.Parse(Option(anOptions, "inputs", "1"))];
            myOutputs = new bool[Int32.Parse(Option(anOptions, "outputs", "1"))];
            foreach (string anInput in Option(anOptions, "active-inputs", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                myInputs[Int32.Parse(anInput) - 1] = true;
            }

            string aDCIris = Option(anOptions, "dciris", "on") == "on" ? "yes" : "no";
            myParameters["Brand.Brand"] = "AXIS";
            myParameters["Brand.ProdShortName"] = "Camera " + mySerialNumber.Substring(mySerialNumber.Length - 4);
            myParameters["Brand.ProdType"] = "Network Camera";
            myParameters["ImageSource.NbrOfSources"] = Option(anOptions, "sources", "1");
            myParameters["ImageSource.I0.DCIris.Enabled"] = aDCIris;
            myParameters["Properties.Image.Resolution"] = String.Join(",", myResolutions);
            myParameters["Properties.Image.Rotation"] = Option(anOptions, "rotations", "0,180");
            myParameters["Properties.ImageSource.DCIris"] = aDCIris;
            myParameters["Properties.System.SerialNumber"] = mySerialNumber;
            myParameters["Properties.Firmware.Version"] = "1.0";
            myParameters["Properties.PTZ.PTZ"] = myPtz ? "yes" : "no";
            myParameters["Network.UPnP.FriendlyName"] = Option(anOptions, "name", "Camera");
            myParameters["Input.NbrOfInputs"] = myInputs.Length.ToString();
            for (int i = 0; i < myInputs.Length; i++)
            {
                myParameters["Input.I" + i + ".Name"] = "Input " + (i + 1);
            }
            myParameters["Output.NbrOfOutputs"] = myOutputs.Length.ToString();
            for (int i = 0; i < myOutputs.Length; i++)
            {
                myParameters["Output.O" + i + ".Name"] = "Output " + (i + 1);
            }
        }

        private static string Option(Dictionary<string, string> theOptions, string theName, string theDefault)
        {
            string aValue;
            return theOptions.TryGetValue(theName, out aValue) ? aValue : theDefault;
        }

        #region State, as the program leaves it

        public int Pan { get { return myPan; } }
        public int Tilt { get { return myTilt; } }
        public bool[] Outputs { get { return myOutputs; } }
        public string GetParameter(string theName) { lock (myParameters) { return myParameters[theName]; } }

        #endregion

        public void Start()
        {
            myIsRunning = true;
            myListener = new HttpListener();
            myListener.Prefixes.Add("http://*:" + myPort + "/");
            myListener.Start();
            StartThread(ListenWorker, null);

            myBonjourClient = new UdpClient();
            myBonjourClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            myBonjourClient.Client.Bind(new IPEndPoint(IPAddress.Any, BonjourPort));
            myBonjourClient.JoinMulticastGroup(BonjourMulticastAddress);
            StartThread(BonjourWorker, null);
        }

        public void Stop()
        {
            myIsRunning = false;
            try
            {
                myListener.Close();
                myBonjourClient.Close();
            }
            catch (Exception)
            {
            }
        }

        private static void StartThread(ParameterizedThreadStart theWorker, object theState)
        {
            Thread aThread = new Thread(theWorker);
            aThread.IsBackground = true;
            aThread.Start(theState);
        }

        private void Log(string theFormat, params object[] theArgs)
        {
            Console.WriteLine(mySerialNumber + ": " + String.Format(theFormat, theArgs));
        }

        #region HTTP

        private void ListenWorker(object theState)
        {
            try
            {
                while (myIsRunning)
                {
                    StartThread(Serve, myListener.GetContext());
                }
            }
            catch (Exception)
            {
                // The listener was closed.
            }
        }

        private void Serve(object theState)
        {
            HttpListenerContext aContext = (HttpListenerContext)theState;
            HttpListenerResponse aResponse = aContext.Response;
            string aPath = aContext.Request.Url.AbsolutePath;
            NameValueCollection aQuery = aContext.Request.QueryString;
            Log("{0}", aContext.Request.RawUrl);
            try
            {
                if (!IsAuthorized(aContext.Request))
                {
                    Log("401, no login or a wrong one");
                    aResponse.StatusCode = 401;
                    aResponse.AddHeader("WWW-Authenticate", "Basic realm=\"camera\"");
                    aResponse.Close();
                }
                else if (aPath.EndsWith("/admin/param.cgi"))
                {
                    Reply(aResponse, (aQuery["action"] == "update") ? UpdateParameters(aQuery) : ListParameters(aQuery["group"]));
                }
                else if (aPath.EndsWith("/io/input.cgi"))
                {
                    Reply(aResponse, CheckActive("input", myInputs, aQuery["checkactive"]));
                }
                else if (aPath.EndsWith("/io/output.cgi"))
                {
                    Reply(aResponse, (aQuery["action"] != null) ? SetOutput(aQuery["action"]) : CheckActive("output", myOutputs, aQuery["checkactive"]));
                }
                else if (aPath.EndsWith("/com/ptz.cgi") && myPtz)
                {
                    Reply(aResponse, Ptz(aQuery));
                }
                else if (aPath.EndsWith("/mjpg/video.cgi"))
                {
                    StreamVideo(aResponse, aQuery);
                }
                else
                {
                    aResponse.StatusCode = 404;
                    aResponse.Close();
                }
            }
            catch (Exception anException)
            {
                Log("{0} ended: {1}", aPath, anException.Message);
                try
                {
                    aResponse.Abort();
                }
                catch (Exception)
                {
                }
            }
        }

        private bool IsAuthorized(HttpListenerRequest theRequest)
        {
            string anAuthorization = theRequest.Headers["Authorization"];
            if (anAuthorization == null || !anAuthorization.StartsWith("Basic "))
            {
                return false;
            }
            string aLogin = Encoding.ASCII.GetString(Convert.FromBase64String(anAuthorization.Substring(6)));
            return aLogin == myUserName + ":" + myPassword;
        }

        private static void Reply(HttpListenerResponse theResponse, string theText)
        {
            byte[] aBytes = Encoding.ASCII.GetBytes(theText);
            theResponse.ContentType = "text/plain";
            theResponse.ContentLength64 = aBytes.Length;
            theResponse.OutputStream.Write(aBytes, 0, aBytes.Length);
            theResponse.Close();
        }

        /// <summary>
        /// A "root.name=value" line for each parameter whose name is a group, or starts with one and
        /// a dot.
        /// </summary>
        private string ListParameters(string theGroups)
        {
            StringBuilder aReply = new StringBuilder();
            lock (myParameters)
            {
                foreach (KeyValuePair<string, string> aParameter in myParameters)
                {
                    foreach (string aGroup in (theGroups ?? "").Split(','))
                    {
                        if (aParameter.Key == aGroup || aParameter.Key.StartsWith(aGroup + "."))
                        {
                            aReply.Append("root." + aParameter.Key + "=" + aParameter.Value + "\r\n");
                            break;
                        }
                    }
                }
            }
            return aReply.ToString();
        }

        private string UpdateParameters(NameValueCollection theQuery)
        {
            lock (myParameters)
            {
                foreach (string aName in theQuery.AllKeys)
                {
                    if (aName == "action")
                    {
                        continue;
                    }
                    if (!myParameters.ContainsKey(aName))
                    {
                        return "# error: no parameter " + aName + "\r\n";
                    }
                    myParameters[aName] = theQuery[aName];
                    Log("{0} set to {1}", aName, theQuery[aName]);
                }
            }
            return "OK\r\n";
        }

        /// <summary>
        /// theList holds port numbers from 1, such as "1,2".
        /// </summary>
        private static string CheckActive(string theKind, bool[] theStates, string theList)
        {
            StringBuilder aReply = new StringBuilder();
            foreach (string aPort in theList.Split(','))
            {
                aReply.Append(theKind + aPort + "=" + (theStates[Int32.Parse(aPort) - 1] ? "active" : "inactive") + "\r\n");
            }
            return aReply.ToString();
        }

        /// <summary>
        /// theAction is "n:/" to activate output n (from 1) or "n:\" to deactivate it.
        /// </summary>
        private string SetOutput(string theAction)
        {
            string[] aParts = theAction.Split(':');
            int aPort = Int32.Parse(aParts[0]);
            if (aPort < 1 || aPort > myOutputs.Length || (aParts[1] != "/" && aParts[1] != "\\"))
            {
                return "# error: bad action " + theAction + "\r\n";
            }
            myOutputs[aPort - 1] = aParts[1] == "/";
            Log("output{0} {1}", aPort, myOutputs[aPort - 1] ? "active" : "inactive");
            return "OK\r\n";
        }

        private string Ptz(NameValueCollection theQuery)
        {
            if (theQuery["query"] == "limits")
            {
                return "MinPan=" + myMinPan + "\r\nMaxPan=" + myMaxPan + "\r\nMinTilt=" + myMinTilt + "\r\nMaxTilt=" + myMaxTilt + "\r\n";
            }
            const int Step = 10;
            switch (theQuery["move"])
            {
                case null: break;
                case "up": myTilt += Step; break;
                case "down": myTilt -= Step; break;
                case "left": myPan -= Step; break;
                case "right": myPan += Step; break;
                case "home": myPan = (myMinPan + myMaxPan) / 2; myTilt = (myMinTilt + myMaxTilt) / 2; break;
                default: return "# error: bad move\r\n";
            }
            if (theQuery["pan"] != null)
            {
                myPan = Int32.Parse(theQuery["pan"]);
            }
            if (theQuery["tilt"] != null)
            {
                myTilt = Int32.Parse(theQuery["tilt"]);
            }
            myPan = Math.Max(myMinPan, Math.Min(myMaxPan, myPan));
            myTilt = Math.Max(myMinTilt, Math.Min(myMaxTilt, myTilt));
            Log("head at pan {0}, tilt {1}", myPan, myTilt);
            return "OK\r\n";
        }

        #endregion
        #region Video

        /// <summary>
        /// Sends JPEG parts at the asked rate until the client goes or the camera stops.
        /// </summary>
        private void StreamVideo(HttpListenerResponse theResponse, NameValueCollection theQuery)
        {
            // The request's date, clock and text options are never read, so the frames carry none
            // of those overlays whatever the request asks; a camera's video.cgi draws the date,
            // the clock or the text on the picture when the option is set to 1.
            int aFps = Int32.Parse(theQuery["fps"]);
            string aResolution = Array.IndexOf(myResolutions, theQuery["resolution"]) >= 0 ? theQuery["resolution"] : myResolutions[0];
            int aWidth = Int32.Parse(aResolution.Split('x')[0]);
            int aHeight = Int32.Parse(aResolution.Split('x')[1]);
            int aRotation = Int32.Parse(theQuery["rotation"] ?? "0");
            long aQuality = 100 - Int64.Parse(theQuery["compression"] ?? "30");
            string aChannel = theQuery["camera"] ?? "1";

            theResponse.ContentType = "multipart/x-mixed-replace; boundary=myboundary";
            theResponse.SendChunked = true;
            Stream aStream = theResponse.OutputStream;
            for (int aFrame = 0; myIsRunning; aFrame++)
            {
                byte[] anImage = DrawFrame(aWidth, aHeight, aRotation, aQuality, aFrame, aChannel);
                byte[] aHeader = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: " + anImage.Length + "\r\n\r\n");
                aStream.Write(aHeader, 0, aHeader.Length);
                aStream.Write(anImage, 0, anImage.Length);
                aStream.Write(new byte[] { 13, 10 }, 0, 2);
                aStream.Flush();
                Thread.Sleep(1000 / aFps);
            }
            theResponse.Abort();
        }

        /// <summary>
        /// A mark moves across the picture and the frame number counts, so every frame differs.
        /// </summary>
        private byte[] DrawFrame(int theWidth, int theHeight, int theRotation, long theQuality, int theFrame, string theChannel)
        {
            using (Bitmap aBitmap = new Bitmap(theWidth, theHeight))
            {
                using (Graphics aGraphics = Graphics.FromImage(aBitmap))
                using (Font aFont = new Font(FontFamily.GenericSansSerif, 10))
                {
                    aGraphics.Clear(Color.FromArgb(40, 60, 90));
                    for (int x = 0; x < theWidth; x += 16)
                    {
                        aGraphics.DrawLine(Pens.Gray, x, 0, x, theHeight);
                    }
                    int aMark = (theFrame * 8) % theWidth;
                    aGraphics.FillEllipse(Brushes.Orange, aMark, theHeight / 2 - 20, 40, 40);
                    aGraphics.DrawString("Frame " + theFrame, aFont, Brushes.White, 4, 4);
                    aGraphics.DrawString(mySerialNumber + " channel " + theChannel, aFont, Brushes.White, 4, theHeight - 20);
                    aGraphics.DrawString("pan " + myPan + " tilt " + myTilt, aFont, Brushes.White, 4, 20);
                }
                switch (theRotation)
                {
                    case 90: aBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone); break;
                    case 180: aBitmap.RotateFlip(RotateFlipType.Rotate180FlipNone); break;
                    case 270: aBitmap.RotateFlip(RotateFlipType.Rotate270FlipNone); break;
                }

                ImageCodecInfo aCodec = Array.Find(ImageCodecInfo.GetImageEncoders(), delegate(ImageCodecInfo theInfo) { return theInfo.MimeType == "image/jpeg"; });
                EncoderParameters aParameters = new EncoderParameters(1);
                aParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, theQuality);
                using (MemoryStream aStream = new MemoryStream())
                {
                    aBitmap.Save(aStream, aCodec, aParameters);
                    return aStream.ToArray();
                }
            }
        }

        #endregion
        #region Bonjour

        private void BonjourWorker(object theState)
        {
            try
            {
                IPEndPoint aFrom = new IPEndPoint(IPAddress.Any, 0);
                while (myIsRunning)
                {
                    byte[] aPacket = myBonjourClient.Receive(ref aFrom);
                    byte[] aService = ReadPtrQuestion(aPacket);
                    if (aService != null)
                    {
                        byte[] aResponse = BuildResponse(aService);
                        // Every answer goes to the multicast group on port 5353, whatever port the
                        // query came from; an mDNS responder answers a query sent from any other
                        // port by unicast to that port, so such a querier gets nothing from this
                        // stub.
                        myBonjourClient.Send(aResponse, aResponse.Length, new IPEndPoint(BonjourMulticastAddress, BonjourPort));
                        Log("answered a Bonjour query from {0}", aFrom);
                    }
                }
            }
            catch (Exception)
            {
                // The client was closed.
            }
        }

        /// <summary>
        /// The name asked for, with its closing zero, when the packet is a query with one PTR
        /// question; null otherwise.
        /// </summary>
        private static byte[] ReadPtrQuestion(byte[] thePacket)
        {
            // Only a query with exactly one question is answered, as the count in bytes 4 and 5
            // must read 0 and 1; mDNS lets one query carry several questions and a responder
            // answers each one it owns, whereas this stub answers none of them.
            if (thePacket.Length < 17 || (thePacket[2] & 0x80) != 0 || thePacket[4] != 0 || thePacket[5] != 1)
            {
                return null;
            }
            int anEnd = 12;
            while (anEnd < thePacket.Length && thePacket[anEnd] != 0)
            {
                anEnd += thePacket[anEnd] + 1;
            }
            if (anEnd + 2 >= thePacket.Length || thePacket[anEnd + 1] != 0 || thePacket[anEnd + 2] != 12)
            {
                return null;
            }
            byte[] aName = new byte[anEnd + 1 - 12];
            Array.Copy(thePacket, 12, aName, 0, aName.Length);
            return aName;
        }

        /// <summary>
        /// A response with one PTR answer for this camera's instance of the service, then SRV (its
        /// HTTP port), TXT (its serial number) and A (its address) as additional records.
        /// </summary>
        private byte[] BuildResponse(byte[] theService)
        {
            MemoryStream aPacket = new MemoryStream();
            Write(aPacket, 0, 0, 0x84, 0, 0, 0, 0, 1, 0, 0, 0, 3);

            byte[] anInstance = Concat(Label(myParameters["Network.UPnP.FriendlyName"]), theService);
            byte[] aHost = Concat(Label("camera-" + mySerialNumber), Label("local"), new byte[] { 0 });

            WriteRecord(aPacket, theService, 12, anInstance);
            WriteRecord(aPacket, anInstance, 33, Concat(new byte[] { 0, 0, 0, 0, (byte)(myPort >> 8), (byte)myPort }, aHost));
            WriteRecord(aPacket, anInstance, 16, Label("macaddress=" + mySerialNumber));
            WriteRecord(aPacket, aHost, 1, IPAddress.Parse(myAddress).GetAddressBytes());
            return aPacket.ToArray();
        }

        private static void WriteRecord(MemoryStream thePacket, byte[] theName, int theType, byte[] theData)
        {
            thePacket.Write(theName, 0, theName.Length);
            // Type, class IN with the cache-flush bit, a TTL of 120 seconds, the data's length.
            Write(thePacket, 0, theType, 0x80, 1, 0, 0, 0, 120, theData.Length >> 8, theData.Length & 0xff);
            thePacket.Write(theData, 0, theData.Length);
        }

        private static void Write(MemoryStream thePacket, params int[] theBytes)
        {
            foreach (int aByte in theBytes)
            {
                thePacket.WriteByte((byte)aByte);
            }
        }

        private static byte[] Label(string theText)
        {
            byte[] aText = Encoding.ASCII.GetBytes(theText);
            return Concat(new byte[] { (byte)aText.Length }, aText);
        }

        private static byte[] Concat(params byte[][] theParts)
        {
            MemoryStream aResult = new MemoryStream();
            foreach (byte[] aPart in theParts)
            {
                aResult.Write(aPart, 0, aPart.Length);
            }
            return aResult.ToArray();
        }

        #endregion
    }
}
