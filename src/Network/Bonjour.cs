/*
 * Listens for multicast DNS answers and turns each usable one into a BonjourEventArgs with a
 * device's serial number, addresses and port. Start opens the socket and launches two background
 * threads. The receive thread parses packets and raises DiscoveryUpdate. The pulse thread
 * multicasts bursts of queries each time myRequestAnnouncePulse is set. The receive thread
 * remembers the last event per serial number, so a device is reported again only when it changes
 * or after Refresh forgets it; Stop clears the running flag both threads poll and closes the
 * socket.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace InstallationMonitor.Network {
  public class BonjourEventArgs : EventArgs {
    public string SerialNumber { get { return mySerialNumber; } }
    public string IPAddress { get { return myIPAddress; } }
    public string AutoIPAddress { get { return myAutoIPAddress; } }
    public int Port { get { return myPort; } }

    public BonjourEventArgs(string theSerialNumber, string theIPAddress, string theAutoIPAddress, int thePort) {
      mySerialNumber = theSerialNumber;
      myIPAddress = theIPAddress;
      myAutoIPAddress = theAutoIPAddress;
      myPort = thePort;
    }

    /// <summary>
    /// True only when all four values are equal; strings compare by value, so two separately parsed
    /// events for an unchanged device match.
    /// </summary>
    public bool Compare(BonjourEventArgs theArgs) {
      if (theArgs.SerialNumber == SerialNumber &&
          theArgs.IPAddress == IPAddress &&
          theArgs.AutoIPAddress == AutoIPAddress &&
          theArgs.Port == Port) {
        return true;
      }
      return false;
    }

    string mySerialNumber;
    string myIPAddress;
    string myAutoIPAddress;
    int myPort;
  }

  class Bonjour {
    public delegate void DiscoveryUpdateHandler(object sender, BonjourEventArgs e);
    public event DiscoveryUpdateHandler DiscoveryUpdate;

    public Bonjour() {
      myOldEvents = new Dictionary<string, BonjourEventArgs>();
      myRequestAnnouncePulse = new AutoResetEvent(false);
    }

    public bool IsRunning { get { return myIsRunning; } }

    public bool Start() {
      if (!myIsRunning) {
        // The worker started below copies this client as its own, so it must be assigned before
        // that thread starts.
        myUdpClient = new UdpClient(BonjourPort, AddressFamily.InterNetwork);
        JoinMulticastGroup();
        // Emptied so that, after a restart, every device already seen is reported again.
        myOldEvents.Clear();
        myIsRunning = true;

        Thread thread = new Thread(WorkerThread);
        thread.IsBackground = true;
        thread.Start();

        Thread pulseThread = new Thread(PulseThread);
        pulseThread.IsBackground = true;
        pulseThread.Start();
        // Asks for the first burst of queries at once, without waiting for a Refresh.
        myRequestAnnouncePulse.Set();
      }
      return true;
    }

    public void Stop() {
      myIsRunning = false;
      // Wakes the pulse thread, so that it sees the flag and ends.
      myRequestAnnouncePulse.Set();
      try {
        DropMulticastGroup();
        myUdpClient.Close();
      }
      catch (Exception) {
      }
    }

    public void Refresh() {
      // The receive thread reads and fills the same dictionary.
      lock (myOldEvents) {
        myOldEvents.Clear();
      }
      // After the clear, the next answer from each device counts as new, so the queries sent now
      // bring those devices back through DiscoveryUpdate.
      myRequestAnnouncePulse.Set();
    }

    public void JoinMulticastGroup() {
      try {
        myUdpClient.JoinMulticastGroup(BonjourMulticastAddress);
      }
      catch (Exception) {
      }
    }

    public void DropMulticastGroup() {
      try {
        myUdpClient.DropMulticastGroup(BonjourMulticastAddress);
      }
      catch (Exception) {
      }
    }

    void PulseThread() {
      while (myIsRunning) {
        // An AutoResetEvent releases one wait per signal, so Sets arriving during a burst collapse
        // into at most one more burst.
        myRequestAnnouncePulse.WaitOne();
        if (myIsRunning) {
          SendAnnouncementRequest(BonjourAnnouncementPackets);
        }
      }
    }

    void WorkerThread() {
      // This worker's own client: after a Stop and a new Start, myUdpClient is another worker's.
      UdpClient client = myUdpClient;
      // Closing the client in Stop makes Receive throw, and the loop then ends on the flag. Any
      // other failure drops only the packet at hand.
      IPEndPoint recvEP = new IPEndPoint(IPAddress.Any, 0);
      while (myIsRunning && client == myUdpClient) {
        try {
          byte[] packet = client.Receive(ref recvEP);
          BonjourEventArgs e = ParseBonjourPacket(packet);
          if (e != null) {
            lock (myOldEvents) {
              BonjourEventArgs oldEvent = null;
              // A known serial number whose addresses or port differ is removed and re-added, so
              // the change is raised; an identical repeat is swallowed.
              if (myOldEvents.TryGetValue(e.SerialNumber, out oldEvent)) {
                if (oldEvent.Compare(e) == false) {
                  myOldEvents.Remove(e.SerialNumber);
                  oldEvent = null;
                }
              }
              if (oldEvent == null) {
                myOldEvents.Add(e.SerialNumber, e);
                // Handlers run on this thread while the dictionary lock is held, so Refresh waits
                // until they return.
                if (DiscoveryUpdate != null) {
                  DiscoveryUpdate(this, e);
                }
              }
            }
          }
        }
        catch (Exception) {
        }
      }
      // Usually Stop has already closed this client, so these calls throw and are ignored.
      try {
        client.DropMulticastGroup(BonjourMulticastAddress);
        client.Close();
      }
      catch (Exception) {
        // Don't log errors gotten while shutting down.
      }
    }

    /// <summary>
    /// Sends the query theCount times through the current myUdpClient, sleeping one second after
    /// each; false if a send throws, as after Stop closes the client.
    /// </summary>
    private bool SendAnnouncementRequest(int theCount) {
      try {
        IPEndPoint endPoint = new IPEndPoint(BonjourMulticastAddress, BonjourPort);
        for (int count = 0; count < theCount; ++count) {
          myUdpClient.Send(AnnounceRequestPacket, AnnounceRequestPacket.Length, endPoint);
          Thread.Sleep(1000);
        }
        return true;
      }
      catch (Exception) {
      }

      return false;
    }

    /// <summary>
    /// Yields an event only for a packet that passes the header checks, names a serial number and
    /// has at least one IPv4 address; anything else, including reads past the end, gives null
    /// through the catch.
    /// </summary>
    BonjourEventArgs ParseBonjourPacket(byte[] aPacket) {
      try {
        // Is it a response ?
        if (aPacket[2] != 0x84 || aPacket[3] != 0x00) {
          return null;
        }
        // Have 0 queries and 1 answer ?
        if (aPacket[4] != 0 || aPacket[5] != 0) {
          return null; 
        }
        if (aPacket[6] != 0 || aPacket[7] != 1) {
          return null;
        }
        // What is the offset of the start of the query part ?
        int offset = 11;
        while (aPacket[offset] != 0) {
          offset += 1;
        }
        // Is it a query response
        offset += 1;
        if (aPacket[offset] != 0 || aPacket[offset+1] != 12) {
          return null;
        }

        string ipAddress, autoIPAddress;
        ParseAddressesInPacket(out ipAddress, out autoIPAddress, aPacket, offset);

        int port = ParsePortInPacket(aPacket, offset);

        string serialNumber = ParseSerialNumberInPacket(aPacket, offset);
        if (serialNumber == null) {
          return null;
        }

        if (ipAddress == null && autoIPAddress == null) {
          return null;
        }

        return new BonjourEventArgs(serialNumber, ipAddress, autoIPAddress, port);
        
      }
      catch (Exception) {
      }
      return null;
    }

    void ParseAddressesInPacket(out string theIPAddress, out string theAutoIPAddress, byte[] thePacket, int theOffset) {
      theIPAddress = null;
      theAutoIPAddress = null;

      for (int index = Math.Max(theOffset, 10); index < (thePacket.Length-2); ++index) {
        if (thePacket[index-2] == 0 && thePacket[index-1] == 4) {
          if (thePacket[index-8] == 0x00 || thePacket[index-8] == 0x80) {
            if (thePacket[index- 7] == 1) { // Internet
              if (thePacket[index-10] == 0 && thePacket[index-9] == 1) {
                // ToString on the first byte makes each + append text rather than add numbers.
                string ipAddress = thePacket[index].ToString() + "." + thePacket[index+1] + "." + thePacket[index+2] + "." + thePacket[index+3];
                if (ipAddress.StartsWith("169.254")) {
                  theAutoIPAddress = ipAddress;
                }
                else {
                  theIPAddress = ipAddress;
                }
                index += 3;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Same kind of scan as for addresses, but the first match wins and its two bytes are read high
    /// byte first: 0x1F, 0x90 gives 31 × 256 + 144 = 8080. Starting at 14 keeps index-14 in range;
    /// 0 means no match.
    /// </summary>
    int ParsePortInPacket(byte[] thePacket, int theOffset) {
      try {
        for (int index = Math.Max(theOffset, 14); index < (thePacket.Length-1); ++index) {
          if (thePacket[index-2] == 0 && thePacket[index-1] == 0 && thePacket[index-4] == 0 && thePacket[index-3] == 0) {
            if (thePacket[index-12] == 0x00 || thePacket[index-12] == 0x80) {
              if (thePacket[index-11] == 1) {
                if (thePacket[index-14] == 0x00 && thePacket[index-13] == 0x21) {
                  int port = thePacket[index] << 8;
                  port += thePacket[index+1];
                  return port;
                }
              }
            }
          }
        }
      }
      catch (Exception) {
      }
      return 0;
    }

    /// <summary>
    /// Decodes the rest of the packet as ASCII and returns the 12 characters after the first
    /// "macaddress=" in upper case, e.g. "macaddress=aabbcc001122" gives "AABBCC001122"; fewer than
    /// 12 left makes Substring throw, which the caller turns into null.
    /// </summary>
    string ParseSerialNumberInPacket(byte[] aPacket, int anOffset) {
      string packetStr = Encoding.ASCII.GetString(aPacket, anOffset, aPacket.Length - anOffset);
      int macOffset = packetStr.IndexOf(MACAddress);
      if (macOffset != -1) {
        return packetStr.Substring(macOffset+MACAddress.Length, 12).ToUpper();
      }
      return null;
    }

    private static byte[] AnnounceRequestPacket =
     {0x00, 0x00, // Transaction ID
      0x00, 0x00, // Flags
      0x00, 0x01, // Questions
      0x00, 0x00, // Answer RRs
      0x00, 0x00, // Authority RRs
      0x00, 0x00, // Additional RRs
      0x0b, // _axis-video
      0x5f, 0x61, 0x78, 0x69, 0x73, 0x2d, 0x76, 0x69, 0x64, 0x65, 0x6f,
      0x04, // _tcp
      0x5f, 0x74, 0x63, 0x70, 
      0x05, // local
      0x6c, 0x6f, 0x63, 0x61, 0x6c,
      0x00, // none
      0x00, 0x0c, // PTR record
      0x80, 0x01}; // Class IN

    private static int BonjourPort = 5353;
    private static IPAddress BonjourMulticastAddress = IPAddress.Parse("224.0.0.251");
    private const int BonjourAnnouncementPackets = 3;
    private const string MACAddress = "macaddress=";

    /// <summary>
    /// Volatile because Stop writes it while the receive and pulse threads poll it.
    /// </summary>
    volatile bool myIsRunning;

    UdpClient myUdpClient;

    /// <summary>
    /// Last reported event per serial number; also the lock shared by the receive thread and
    /// Refresh.
    /// </summary>
    Dictionary<string, BonjourEventArgs> myOldEvents;
    AutoResetEvent myRequestAnnouncePulse;
  }
}
