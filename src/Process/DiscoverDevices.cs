/*
 * Queues the devices Bonjour reports, and two background workers turn each into a Device that is
 * written to the device database when the manager's UpdateDevice accepts it. The workers start in
 * the constructor; Start and Stop drive discovery, and Pause holds queued events without losing
 * new ones.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using InstallationMonitor.Data;
using InstallationMonitor.Network;

namespace InstallationMonitor.Process {
  class DiscoverDevices {
    public DiscoverDevices(ServiceMgr theManager) {
      myManager = theManager;

      myWorkQueue = new Queue<BonjourEventArgs>();
      myQueuePulse = new ManualResetEvent(false);
      myShutdown = false;
      myPause = false;

      myWorkerThreads = new Thread[WorkerThreadCount];
      for (int i = 0; i < WorkerThreadCount; ++i) {
        myWorkerThreads[i] = new Thread(QueueWorker);
        myWorkerThreads[i].IsBackground = true;
        myWorkerThreads[i].Name = "DiscoverDevices Worker " + i;
        myWorkerThreads[i].Start();
      }

      myBonjour = new Bonjour();
      myBonjour.DiscoveryUpdate += DiscoveryUpdate;
    }

    public bool Start() {
      return myBonjour.Start();
    }
    public void Stop() {
      myBonjour.Stop();
      myShutdown = true;
      myQueuePulse.Set();
      foreach (Thread thread in myWorkerThreads) {
        // Up to 12 seconds per worker, so Stop can take 24 seconds if both are busy in an update.
        thread.Join(12000);
      }
    }

    public void Pause() {
      lock (myWorkQueue) {
        // Workers finish the event in hand but take no new one; discoveries keep queuing
        // meanwhile.
        myPause = true;
      }
    }
    public void ReJoinMulticastGroup() {
      myBonjour.DropMulticastGroup();
      myBonjour.JoinMulticastGroup();
    }
    public void Resume() {
      lock (myWorkQueue) {
        myPause = false;
        myQueuePulse.Set();
      }
    }

    public void Refresh() {
      myBonjour.Refresh();
    }

    private void DiscoveryUpdate(object sender, BonjourEventArgs e) {
      lock (myWorkQueue) {
        myWorkQueue.Enqueue(e);
        myQueuePulse.Set();
      }
    }

    void QueueWorker() {
      try {
        while (!myShutdown) {
          BonjourEventArgs e = null;
          lock (myWorkQueue) {
            // The monitor is released while waiting so DiscoveryUpdate can enqueue. A
            // ManualResetEvent stays set, so a Set between Exit and WaitOne is not lost, and after
            // another worker's Reset the queue count is still checked before waiting.
            while ((myWorkQueue.Count == 0 || myPause) && !myShutdown) {
              System.Threading.Monitor.Exit(myWorkQueue);
              myQueuePulse.WaitOne();
              System.Threading.Monitor.Enter(myWorkQueue);
            }
            if (!myShutdown) {
              e = myWorkQueue.Dequeue();
              myQueuePulse.Reset();
            }
          }
          if (myShutdown) {
            return;
          }

          // A failure ends this event only, so the worker goes on with the next.
          try {
            Device device = new Device();
            device.IPAddress = e.IPAddress;
            device.AutoIPAddress = e.AutoIPAddress;
            device.SerialNumber = e.SerialNumber;
            // A port of 0, meaning none was found in the packet, falls back to the configured
            // default.
            device.Port = (e.Port != 0) ? e.Port : myManager.Configuration.DefaultPort;

            if (myManager.UpdateDevice.Update(ref device, null)) {
              myManager.DeviceDB.UpdateDevice(device);
            }
          }
          catch (Exception) {
          }
        }
      }
      catch (Exception) {
      }
    }

    private const int WorkerThreadCount = 2;
    readonly Bonjour myBonjour;
    Queue<BonjourEventArgs> myWorkQueue;
    ManualResetEvent myQueuePulse;
    bool myShutdown;
    bool myPause;
    readonly ServiceMgr myManager;
    Thread[] myWorkerThreads;
  }
}
