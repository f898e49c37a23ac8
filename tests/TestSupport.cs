using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using InstallationMonitor.Data;
using InstallationMonitor.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallationMonitor.Tests
{
    /// <summary>
    /// Starts camera stand-ins in this process and removes Settings.xml before and after each test,
    /// so that every test starts from Configuration's defaults.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        private static int myNextPort = 18100;
        private List<Camera> myCameras = new List<Camera>();
        private List<ServiceMgr> myManagers = new List<ServiceMgr>();

        static TestBase()
        {
            // The forms run on the test's own thread; xunit keeps its context there.
            WindowsFormsSynchronizationContext.AutoInstall = false;
        }

        protected TestBase()
        {
            File.Delete(SettingsFile);
        }

        public virtual void Dispose()
        {
            foreach (Camera aCamera in myCameras)
            {
                aCamera.Stop();
            }
            foreach (ServiceMgr aManager in myManagers)
            {
                aManager.DiscoverDevices.Stop();
            }
            File.Delete(SettingsFile);
        }

        internal static string SettingsFile
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(ServiceMgr).Assembly.Location), "Settings.xml"); }
        }

        /// <summary>
        /// A manager as the program makes it, stopped at the end of the test.
        /// </summary>
        internal ServiceMgr NewManager()
        {
            ServiceMgr aManager = new ServiceMgr();
            myManagers.Add(aManager);
            return aManager;
        }

        /// <summary>
        /// A camera on 127.0.0.1 with the login root and thePassword; theOptions add to or
        /// override its command line.
        /// </summary>
        internal Camera StartCamera(string theSerialNumber, string theName, string thePassword, params string[] theOptions)
        {
            List<string> anArgs = new List<string> { "--port", Interlocked.Increment(ref myNextPort).ToString(),
                "--address", "127.0.0.1", "--serial", theSerialNumber, "--name", theName,
                "--user", "root", "--password", thePassword };
            anArgs.AddRange(theOptions);
            Camera aCamera = new Camera(anArgs.ToArray());
            aCamera.Start();
            myCameras.Add(aCamera);
            return aCamera;
        }

        internal static int PortOf(Camera theCamera)
        {
            return (int)Field(theCamera, "myPort");
        }

        /// <summary>
        /// The device record of a camera as the add dialog makes it, filled by UpdateDevice and kept
        /// in DeviceDB when the camera answers.
        /// </summary>
        internal static Device AddDevice(ServiceMgr theManager, Camera theCamera)
        {
            Device aDevice = new Device();
            aDevice.IPAddress = "127.0.0.1";
            aDevice.Port = PortOf(theCamera);
            Assert.True(theManager.UpdateDevice.Update(ref aDevice, null));
            theManager.DeviceDB.UpdateDevice(aDevice);
            return aDevice;
        }

        internal static object Field(object theObject, string theName)
        {
            return theObject.GetType().GetField(theName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(theObject);
        }

        internal static object Call(object theObject, string theName, params object[] theArgs)
        {
            try
            {
                return theObject.GetType().GetMethod(theName, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(theObject, theArgs);
            }
            catch (TargetInvocationException anException)
            {
                throw anException.InnerException;
            }
        }

        /// <summary>
        /// Calls a form's event handler as its control would.
        /// </summary>
        internal static void Click(Form theForm, string theHandler)
        {
            Call(theForm, theHandler, theForm, EventArgs.Empty);
        }

        /// <summary>
        /// Pumps this thread's messages until theCondition holds.
        /// </summary>
        internal static void WaitUntil(Func<bool> theCondition, int theSeconds = 20)
        {
            DateTime aLimit = DateTime.Now.AddSeconds(theSeconds);
            while (!theCondition())
            {
                Assert.True(DateTime.Now < aLimit, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Runs theShow, which opens a modal dialog on this thread. A timer inside its modal loop runs
        /// theSteps in turn, each again at every tick until it returns true; the last step closes the
        /// dialog. Message boxes are closed at once and their texts returned.
        /// </summary>
        internal static List<string> Drive(Action theShow, params Func<bool>[] theSteps)
        {
            List<string> aMessages = new List<string>();
            int aStep = 0;
            bool aTimedOut = false;
            DateTime aLimit = DateTime.Now.AddSeconds(30);
            // Two timers: Mono fires no timer again while its own Tick runs, and a step may be
            // held in a message box that the other timer closes.
            using (System.Windows.Forms.Timer aCloser = new System.Windows.Forms.Timer())
            using (System.Windows.Forms.Timer aStepper = new System.Windows.Forms.Timer())
            {
                aCloser.Interval = 50;
                aCloser.Tick += delegate
                {
                    foreach (Form aForm in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (aForm.GetType().Name == "MessageBoxForm")
                        {
                            aMessages.Add((string)aForm.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(aForm));
                            aForm.Close();
                        }
                        else if (DateTime.Now > aLimit && aForm.Modal)
                        {
                            aTimedOut = true;
                            aForm.Close();
                        }
                    }
                };
                aStepper.Interval = 50;
                aStepper.Tick += delegate
                {
                    if (aStep < theSteps.Length && theSteps[aStep]())
                    {
                        aStep++;
                    }
                };
                aCloser.Start();
                aStepper.Start();
                theShow();
            }
            Assert.False(aTimedOut, "timed out at step " + aStep);
            Assert.True(aStep == theSteps.Length, "stopped at step " + aStep + "; messages: " + string.Join(" | ", aMessages));
            return aMessages;
        }

        /// <summary>
        /// A server that answers every request with theReply, for replies that no camera gives.
        /// </summary>
        internal static HttpListener StartFakeCamera(int thePort, string theReply)
        {
            HttpListener aListener = new HttpListener();
            aListener.Prefixes.Add("http://127.0.0.1:" + thePort + "/");
            aListener.Start();
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext aContext = aListener.GetContext();
                        byte[] aBytes = Encoding.ASCII.GetBytes(theReply);
                        aContext.Response.OutputStream.Write(aBytes, 0, aBytes.Length);
                        aContext.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            });
            return aListener;
        }

        internal static void CloseMainForm(UI.MainForm theForm)
        {
            theForm.Close();
            theForm.Dispose();
        }

        internal static T OpenForm<T>() where T : Form
        {
            foreach (Form aForm in Application.OpenForms)
            {
                if (aForm is T && aForm.Visible)
                {
                    return (T)aForm;
                }
            }
            return null;
        }
    }
}
