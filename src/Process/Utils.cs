/*
 * Maps status enums to resource text and checks whether a device can meet the monitor settings in
 * a Configuration.
 */
using InstallationMonitor.Network;
using InstallationMonitor.Settings;
using InstallationMonitor.Data;
using Resources = InstallationMonitor.Properties.Resources;

namespace InstallationMonitor.Process {
  class Utils {
    public static string StatusToString(DeviceStatus theStatus) {
      switch (theStatus) {
        case DeviceStatus.OK: return Resources.DeviceList_Status_OK;
        case DeviceStatus.CredentialsMissmatch: return Resources.DeviceList_Status_InvalidCredentials;
      }
      // Any status besides these two shows as not available.
      return Resources.DeviceList_Status_NA;
    }

    public static string NetworkStateToString(NetworkState theState) {
      switch (theState) {
        case NetworkState.Normal: return Resources.Adapter_Status_Normal;
        case NetworkState.AutoIP: return Resources.Adapter_Status_AutoIP;
      }
      // Any other state reads as no network.
      return Resources.Adapter_Status_NoNetwork;
    }

    /// <summary>
    /// "Default" means no requirement. Channel is a number of sources the device must reach, so "2"
    /// fails on a device with 1 source; a non-numeric value makes int.Parse throw. Resolution and
    /// rotation must equal one of the device's options exactly, case included.
    /// </summary>
    public static bool MonitorMatchesDevice(Configuration theConfig, Device theDevice) {
      int nbrSources = 0;
      if (theConfig.Channel != "Default") {
        nbrSources = int.Parse(theConfig.Channel);
      }
      if (nbrSources > theDevice.NbrOfSources) {
        return false;
      }

      if (theConfig.Resolution != "Default") {
        bool found = false;
        foreach (string resolution in theDevice.ResolutionOptions) {
          if (theConfig.Resolution == resolution) {
            found = true;
            break;
          }
        }
        if (!found) {
          return false;
        }
      }

      if (theConfig.Rotation != "Default") {
        bool found = false;
        foreach (string rotation in theDevice.RotationOptions) {
          if (theConfig.Rotation == rotation) {
            found = true;
            break;
          }
        }
        if (!found) {
          return false;
        }
      }

      return true;
    }
  }
}
