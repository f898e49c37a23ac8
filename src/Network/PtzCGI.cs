/*
 * Sends pan and tilt moves to a camera through ParamCGI. Move turns a direction into a named step,
 * while MoveToEdge first reads the head's limits with GetParameters and then builds an absolute
 * pan or tilt from them. Both send through SendCommand, which fills PtzURL's third slot with the
 * command and turns the reply into a DeviceStatus. Credentials are looked up by serial number only
 * for the limits read; the set call is given the serial number itself.
 */
using System;
using System.Collections.Generic;
using InstallationMonitor.Data;

namespace InstallationMonitor.Network
{
    internal enum PtzMoveDirection { Up, Down, Left, Right, Center };

    /// <summary>
    /// Moves a camera's PTZ head through ParamCGI.
    /// </summary>
    class PtzCGI
    {
        private const string PtzURL = "http://{0}:{1}/axis-cgi/com/ptz.cgi?{2}";
        private const string LimitsURL = "http://{0}:{1}/axis-cgi/com/ptz.cgi?query=limits";

        private ServiceMgr myManager;

        public PtzCGI(ServiceMgr theManager)
        {
            myManager = theManager;
        }

        /// <summary>
        /// One step in the direction; Center moves the head home.
        /// </summary>
        public DeviceStatus Move(String theAddress, Int32 thePort, String theSerialNumber, PtzMoveDirection theDirection)
        {
            string aMove;
            switch (theDirection)
            {
                case PtzMoveDirection.Up: aMove = "up"; break;
                case PtzMoveDirection.Down: aMove = "down"; break;
                case PtzMoveDirection.Left: aMove = "left"; break;
                case PtzMoveDirection.Right: aMove = "right"; break;
                // Center and any other value fall here, so an unknown direction sends the head
                // home instead of failing.
                default: aMove = "home"; break;
            }
            return SendCommand(theAddress, thePort, theSerialNumber, "move=" + aMove);
        }

        /// <summary>
        /// Reads the head's limits, then moves it to that edge, or for Center to the middle of both
        /// ranges.
        /// </summary>
        public DeviceStatus MoveToEdge(String theAddress, Int32 thePort, String theSerialNumber, PtzMoveDirection theDirection)
        {
            Dictionary<String, String> aLimits;
            DeviceStatus aStatus = myManager.ParamCGI.GetParameters(theAddress, thePort,
                myManager.CredentialsDB.GetAnyCredentials(theSerialNumber), LimitsURL, out aLimits);
            if (aStatus != DeviceStatus.OK)
            {
                return aStatus;
            }

            string aCommand;
            try
            {
                // A missing key or a value that is not an integer throws, which the catch below
                // turns into NotAccessible before any command is sent.
                int aMinPan = Int32.Parse(aLimits["MinPan"]);
                int aMaxPan = Int32.Parse(aLimits["MaxPan"]);
                int aMinTilt = Int32.Parse(aLimits["MinTilt"]);
                int aMaxTilt = Int32.Parse(aLimits["MaxTilt"]);
                switch (theDirection)
                {
                    case PtzMoveDirection.Up: aCommand = "tilt=" + aMaxTilt; break;
                    case PtzMoveDirection.Down: aCommand = "tilt=" + aMinTilt; break;
                    case PtzMoveDirection.Left: aCommand = "pan=" + aMinPan; break;
                    case PtzMoveDirection.Right: aCommand = "pan=" + aMaxPan; break;
                    // Integer division gives the middle of each range, rounded toward zero: MinPan
                    // -170 and MaxPan 170 give pan=0, and MinTilt -90 and MaxTilt 0 give tilt=-45.
                    default: aCommand = "pan=" + (aMinPan + aMaxPan) / 2 + "&tilt=" + (aMinTilt + aMaxTilt) / 2; break;
                }
            }
            catch (Exception)
            {
                // Missing or unreadable limits.
                return DeviceStatus.NotAccessible;
            }
            return SendCommand(theAddress, thePort, theSerialNumber, aCommand);
        }

        private DeviceStatus SendCommand(String theAddress, Int32 thePort, String theSerialNumber, String theCommand)
        {
            bool aResult;
            DeviceStatus aStatus = myManager.ParamCGI.SetParameter(theAddress, thePort, theSerialNumber,
                PtzURL, theCommand, out aResult);
            // The request got through but the camera refused the command, so it is reported as
            // NotAccessible, as IoCGI does for outputs.
            if (aStatus == DeviceStatus.OK && !aResult)
            {
                return DeviceStatus.NotAccessible;
            }
            return aStatus;
        }
    }
}
