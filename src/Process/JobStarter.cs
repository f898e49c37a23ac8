/*
 * Runs device jobs on thread-pool threads so the caller's thread is not blocked. Each public
 * method packs its arguments and callback into a small private state object and queues the
 * matching worker. The worker calls a component reached through the ServiceMgr and reports the
 * outcome through the callback, which runs on the pool thread, not on the caller's thread. The
 * device update and auto-iris workers also write their results back to DeviceDB, and the device
 * update also writes to CredentialsDB. The only state the class holds is the manager reference,
 * which the workers read but never change.
 */
namespace InstallationMonitor.Process
{
	using System.Net;
	using System.Threading;
	
	using InstallationMonitor.Data;
	using InstallationMonitor.Network;

	internal class JobStarter
	{
		#region Fields

		/// <summary>
		/// Set once by the constructor. Every worker uses it from a pool thread to reach the CGI
		/// helpers, the adapter and the databases.
		/// </summary>
		private ServiceMgr myManager;

		#endregion
		#region Constructor/Dispose

		public JobStarter(ServiceMgr theManager)
		{
			myManager = theManager;
		}
		#endregion
		#region Methods

		/// <summary>
		/// The callback receives the device whether or not the update succeeded, so callers must
		/// inspect its DeviceStatus themselves.
		/// </summary>
		public void UpdateDevice(Device theDevice, NetworkCredential theCredentials,
			AsyncJobDeviceStatusResult theCallback)
		{
			UpdateDeviceState owner = new UpdateDeviceState(theDevice, 
				theCredentials, theCallback);
			// From here on the job runs on a thread-pool thread, and the callback is invoked there
			// as well.
			ThreadPool.QueueUserWorkItem(new WaitCallback(WorkerUpdateDevice), owner);
		}

		public void AsyncPtzMove(Device theDevice, PtzMoveDirection theDirection, AsyncJobBoolResult theCallback)
		{
			PTZMoveState owner = new PTZMoveState(theDevice, theDirection, theCallback);
			ThreadPool.QueueUserWorkItem(new WaitCallback(WorkerPtzMove), owner);
		}

		public void AsyncPtzMoveToEdge(Device theDevice, PtzMoveDirection theDirection, AsyncJobBoolResult theCallback)
		{
			PTZMoveState owner = new PTZMoveState(theDevice, theDirection, theCallback);
			ThreadPool.QueueUserWorkItem(new WaitCallback(WorkerPtzMoveToEdge), owner);
		}

		public void AsyncSetAutoIris(Device theDevice, bool theEnabled, AsyncJobBoolResult theCallback)
		{
            SetAutoIrisState owner = new SetAutoIrisState(theDevice, theEnabled, theCallback);
            ThreadPool.QueueUserWorkItem(new WaitCallback(WorkerSetAutoIris), owner);
		}

		public void AsyncGetActiveInput(Device theDevice, AsyncJobBoolArrayResult theCallback)
		{
			// Input and output reads share one worker, and the boolean flag picks the branch: true
			// reads inputs, false reads outputs.
			ActiveIOState owner = new ActiveIOState(theDevice, theCallback, true);
			ThreadPool.QueueUserWorkItem(new WaitCallback(WorkerActiveIOState), owner);
		}

		public void AsyncGetActiveOutput(Device theDevice, AsyncJobBoolArrayResult theCallback)
		{
			ActiveIOState owner = new ActiveIOState(theDevice, theCallback, false);
			ThreadPool.QueueUserWorkItem(new WaitCallback(WorkerActiveIOState), owner);
		}

		public void AsyncSetActiveOutput(Device theDevice, int theOutputPort, bool theActive, 
			AsyncJobBoolResult theCallback)
		{
			SetActiveOutputState owner = new SetActiveOutputState(theDevice, theOutputPort, 
				theActive, theCallback);
			ThreadPool.QueueUserWorkItem(new WaitCallback(WorkerSetActiveOutput), owner);
		}

		private void WorkerUpdateDevice(object theState)
		{
			UpdateDeviceState owner = (UpdateDeviceState)theState;

			// Device is passed by ref, so Update may replace the instance held in the state
			// object. The later steps and the callback then see that replaced instance.
			if (myManager.UpdateDevice.Update(ref owner.Device, owner.Credentials))
			{	
			    // A record is stored only when Update returned true and the resulting status is
			    // OK. In every other case nothing is persisted, but the callback still fires.
			    if (owner.Device.DeviceStatus == DeviceStatus.OK)
                {
                    // With null credentials only the device record is stored. Otherwise the user
                    // name and password are saved under the device's serial number first.
                    if (owner.Credentials != null)
                    {
                        myManager.CredentialsDB.SetDeviceCredentials(owner.Device.SerialNumber, 
						    owner.Credentials.UserName, owner.Credentials.Password);
                    }
                    myManager.DeviceDB.UpdateDevice(owner.Device);
                }
			}
			
			owner.Callback(owner.Device);
		}

		private void WorkerSetActiveOutput(object theState)
		{
			SetActiveOutputState owner = (SetActiveOutputState)theState;

			DeviceStatus result = myManager.IoCGI.SetOutputActive(owner.Device, 
				owner.OutputPort, owner.Active);
			// The DeviceStatus is reduced to a bool: only OK counts as success.
			owner.Callback(result == DeviceStatus.OK);
		}

		private void WorkerActiveIOState(object theState)
		{
			ActiveIOState owner = (ActiveIOState)theState;

			bool[] states;
			if (owner.IsInput)
			{
				// Whatever array the IoCGI call returns, including a null one, is handed to the
				// callback unchanged.
				states = myManager.IoCGI.GetInputActiveState(owner.Device);
			}
			else
			{
				states = myManager.IoCGI.GetOutputActiveState(owner.Device);
			}

			owner.Callback(states);
		}

		private void WorkerPtzMove(object theState)
		{
			PTZMoveState owner = (PTZMoveState)theState;

			// The address is resolved through the adapter on every call instead of being stored.
			// The two PTZ workers differ only in which PtzCGI method they call.
			string address = myManager.Adapter.GetCommunicationAddress(owner.Device);
	
			DeviceStatus result = myManager.PtzCGI.Move(address, owner.Device.Port, 
				owner.Device.SerialNumber, owner.Direction);
			owner.Callback(result == DeviceStatus.OK);
		}

		private void WorkerPtzMoveToEdge(object theState)
		{
			PTZMoveState owner = (PTZMoveState)theState;

			string address = myManager.Adapter.GetCommunicationAddress(owner.Device);
	
			DeviceStatus result = myManager.PtzCGI.MoveToEdge(address, owner.Device.Port, 
				owner.Device.SerialNumber, owner.Direction);
			owner.Callback(result == DeviceStatus.OK);
		}


        /// <summary>
        /// Holds the arguments of one auto-iris job, and each instance is read by a single queued
        /// worker.
        /// </summary>
        private class SetAutoIrisState
        {
            public bool Enabled;
            public AsyncJobBoolResult Callback;
            public Device Device;

            public SetAutoIrisState(Device theDevice, bool theEnabled, AsyncJobBoolResult theCallback)
            {
                Device = theDevice;
                Enabled = theEnabled;
                Callback = theCallback;
            }
        }

        private void WorkerSetAutoIris(object theState)
        {
            SetAutoIrisState owner = (SetAutoIrisState)theState;

            bool valueUpdated;
            // The Enabled flag is sent as the string yes or no in a param.cgi update request.
            // valueUpdated comes back true only when the device's value actually changed.
            DeviceStatus result = myManager.ParamCGI.SetParameter(
                myManager.Adapter.GetCommunicationAddress(owner.Device),
                owner.Device.Port,
                owner.Device.SerialNumber, 
                "http://{0}:{1}/axis-cgi/admin/param.cgi?action=update&ImageSource.I0.DCIris.Enabled={2}", 
                owner.Enabled ? "yes" : "no", out valueUpdated);

            if (result == DeviceStatus.OK)
            {
                if (valueUpdated)
                {
                    // value in device actually changed, so update database
                    owner.Device.DCIrisEnabled = owner.Enabled;
                    myManager.DeviceDB.UpdateDevice(owner.Device);
                }
            }

            // The callback reports true only when the request returned OK and the value changed.
            // Asking for the state the device already has therefore yields false, and MonitorForm
            // then shows its failure message.
            owner.Callback(result == DeviceStatus.OK ? valueUpdated : false);
        }
		#endregion

        #region Inner Class

        /// <summary>
        /// These delegates are nested here, so callers name them as JobStarter.AsyncJobBoolResult
        /// and so on. Their callbacks are invoked on pool threads.
        /// </summary>
        public delegate void AsyncJobDeviceStatusResult(Device theDevice);
        public delegate void AsyncJobBoolArrayResult(bool[] theResult);
        public delegate void AsyncJobBoolResult(bool theSuccess);

        /// <summary>
        /// Like the other state classes, this is a plain holder of public fields, filled by a
        /// public method and read by one worker.
        /// </summary>
        private class UpdateDeviceState
        {
            public Device Device;
            public NetworkCredential Credentials;
            public AsyncJobDeviceStatusResult Callback;

            public UpdateDeviceState(Device theDevice, NetworkCredential theCredentials,
                AsyncJobDeviceStatusResult theCallback)
            {
                Device = theDevice;
                Credentials = theCredentials;
                Callback = theCallback;
            }
        }

        private class PTZMoveState
        {
            public Device Device;
            public PtzMoveDirection Direction;
            public AsyncJobBoolResult Callback;

            public PTZMoveState(Device theDevice, PtzMoveDirection theDirection, AsyncJobBoolResult theCallback)
            {
                Device = theDevice;
                Direction = theDirection;
                Callback = theCallback;
            }
        }

        private class ActiveIOState
        {
            public Device Device;
            public AsyncJobBoolArrayResult Callback;
            /// <summary>
            /// True selects the input ports and false the output ports.
            /// </summary>
            public bool IsInput;

            public ActiveIOState(Device theDevice, AsyncJobBoolArrayResult theCallback, bool theInput)
            {
                Device = theDevice;
                Callback = theCallback;
                IsInput = theInput;
            }
        }

        private class SetActiveOutputState
        {
            public Device Device;
            public AsyncJobBoolResult Callback;
            public bool Active;
            /// <summary>
            /// Passed unchanged to IoCGI.SetOutputActive, with no range check here.
            /// </summary>
            public int OutputPort;

            public SetActiveOutputState(Device theDevice, int theOutputPort, 
                bool theActive, AsyncJobBoolResult theCallback)
            {
                Device = theDevice;
                Callback = theCallback;
                Active = theActive;
                OutputPort = theOutputPort;
            }
        }
		#endregion
    }
}
