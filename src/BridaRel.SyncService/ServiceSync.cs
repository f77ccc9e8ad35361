/*
 * Runs as a Windows service that uses WMI to watch for USB serial ports whose ID starts with a
 * fixed vendor prefix and whose product ID falls in a fixed range, and keeps one SyncDevice for
 * each such port. The constructor builds a creation watcher and a deletion watcher. OnStart starts
 * both watchers and then lists the ports already present, so a plug event and the startup scan
 * both reach AddDevice. An unplug event reaches RemoveDevice. Devices are matched by port Name,
 * and a removed device stays in the list in a stopped state, so a replug restarts the same object.
 * Device events are forwarded to TraceManager.
 */
using System;
using System.ComponentModel;
using System.ServiceProcess;
using System.Timers;
using BridaRel.Remote.Sync;
using System.Management;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;
using System.Linq;
using System.Globalization;
using BridaRel.SyncService.Properties;

namespace BridaRel.SyncService
{
    public class ServiceSync : ServiceBase
    {
		/// <summary>
		/// Used as the LIKE prefix in both watcher queries and in FindConnectedDevices, and by
		/// IsRS02CompatibleDevice to find where the four hex digits of the product ID begin.
		/// </summary>
		const string USBDeviceIDPrefix = @"USB\\VID_23FA&PID_";
		/// <summary>
		/// Inclusive bounds on the product ID; 0x1000 to 0x103F admits 64 IDs.
		/// </summary>
		const int USBPIDMin = 0x1000; // 4096
		const int USBPIDMax = 0x103F; // 4159

		private System.ComponentModel.IContainer components;

		private ManagementEventWatcher _mewPlug;
		private ManagementEventWatcher _mewUnPlug;

		/// <summary>
		/// Guarded by lock(this) in AddDevice and RemoveDevice; entries are never taken out, only
		/// stopped.
		/// </summary>
		private List<SyncDevice> _syncDevices;

        public ServiceSync()
        {
            InitializeComponent();

			// WITHIN makes WMI poll at the configured interval in seconds, so an event can arrive
			// up to that long after the hardware change.
			_mewPlug = new ManagementEventWatcher(new EventQuery(
				String.Format("SELECT * FROM __InstanceCreationEvent WITHIN {0:G} WHERE TargetInstance ISA 'Win32_SerialPort' AND TargetInstance.PNPDeviceID LIKE '{1}%'", BridaRel.SyncService.Properties.Settings.Default.USBEventPollingInterval, USBDeviceIDPrefix)));
			_mewPlug.EventArrived += new EventArrivedEventHandler(mewPlug_EventArrived);

			_mewUnPlug = new ManagementEventWatcher(new EventQuery(
				String.Format("SELECT * FROM __InstanceDeletionEvent WITHIN {0:G} WHERE TargetInstance ISA 'Win32_SerialPort' AND TargetInstance.PNPDeviceID LIKE '{1}%'", BridaRel.SyncService.Properties.Settings.Default.USBEventPollingInterval, USBDeviceIDPrefix)));
			_mewUnPlug.EventArrived += new EventArrivedEventHandler(mewUnPlug_EventArrived);

			_syncDevices = new List<SyncDevice>();
        }

        static ServiceSync()
        {
            // Registered in the static constructor, so once per process; a server certificate is
            // accepted only when SslPolicyErrors is None.
            ServicePointManager.ServerCertificateValidationCallback +=
                (sender, certificate, chain, sslPolicyErrors) =>
                    {
                        return sslPolicyErrors == SslPolicyErrors.None;
                    };
        }

		protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.ServiceName = "DradaRo";
        }

        #endregion

        protected override void OnStart(string[] args)
        {
			// The watchers start before the scan so that a port plugged in during the scan is
			// still seen; if both report the same port, AddDevice finds the existing entry by name
			// and calls Start on it again.
			_mewPlug.Start();
			_mewUnPlug.Start();

			FindConnectedDevices();
        }

        protected override void OnStop()
        {
			_mewPlug.Stop();
			_mewUnPlug.Stop();
        }

		/// <summary>
		/// Any failure while reading properties or parsing the product ID is caught here and traced
		/// as a connection error.
		/// </summary>
		private void mewPlug_EventArrived(object sender, System.Management.EventArrivedEventArgs e)
		{
			try
			{
				ManagementBaseObject mboTargetInstance = e.NewEvent.GetPropertyValue("TargetInstance") as ManagementBaseObject;
				if (mboTargetInstance != null)
				{
					string deviceID = mboTargetInstance.GetPropertyValue("PNPDeviceID") as string;
					if (IsRS02CompatibleDevice(deviceID))
					{
						string name = mboTargetInstance.GetPropertyValue("Name") as string;
						// DeviceID of Win32_SerialPort is the port name, such as COM3, and is
						// passed to SyncDevice along with Name.
						string portName = mboTargetInstance.GetPropertyValue("DeviceID") as string;

						AddDevice(name, portName);

						TraceManager.TraceInformation(Resources.DeviceConnectionLog, name);
					}
				}
			}
			catch (Exception ex)
			{
				TraceManager.TraceError(Resources.DeviceConnectionError, ex);
			}
		}

		/// <summary>
		/// Only Name is read, because RemoveDevice looks the device up by the name it was added
		/// under.
		/// </summary>
		private void mewUnPlug_EventArrived(object sender, System.Management.EventArrivedEventArgs e)
		{
			try
			{
				ManagementBaseObject mboTargetInstance = e.NewEvent.GetPropertyValue("TargetInstance") as ManagementBaseObject;
				if (mboTargetInstance != null)
				{
					string deviceID = mboTargetInstance.GetPropertyValue("PNPDeviceID") as string;
					if (IsRS02CompatibleDevice(deviceID))
					{
						string name = mboTargetInstance.GetPropertyValue("Name") as string;

						RemoveDevice(name);

						TraceManager.TraceInformation(Resources.DeviceDisconnectionLog, name);
					}
				}
			}
			catch (Exception ex)
			{
				TraceManager.TraceError(Resources.DeviceDisconnectionError, ex);
			}
		}

		private void FindConnectedDevices()
		{
			// Selects only the three properties the loop reads; the inner using disposes each
			// ManagementObject after it is handled.
			using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(string.Format("SELECT PNPDeviceID, Name, DeviceID FROM Win32_SerialPort WHERE PNPDeviceID LIKE '{0}%'", USBDeviceIDPrefix)))
			using (ManagementObjectCollection searchResult = managementObjectSearcher.Get())
			foreach (ManagementObject managementObject in searchResult)
			using (managementObject)
			{
				string deviceID = managementObject.GetPropertyValue("PNPDeviceID") as string;
				if (IsRS02CompatibleDevice(deviceID))
				{
					string name = managementObject.GetPropertyValue("Name") as string;
					string portName = managementObject.GetPropertyValue("DeviceID") as string;

					AddDevice(name, portName);

					TraceManager.TraceInformation(Resources.DeviceConnectionLog, name);
				}
			}
		}

		private bool IsRS02CompatibleDevice(string deviceID)
		{
			// Takes the four characters after the prefix as a hex product ID. For example,
			// PID_1020 gives 0x1020 = 4128, which is inside 4096..4159, so the result is true;
			// PID_1040 gives 4160 and is rejected.
			string productID = deviceID.Substring(deviceID.IndexOf(USBDeviceIDPrefix) + USBDeviceIDPrefix.Length, 4);
			int intProductID = Int32.Parse(productID, NumberStyles.HexNumber);
			if (USBPIDMin <= intProductID && intProductID <= USBPIDMax)
			{
				return true;
			}
			return false;
		}

		#region Manage device(s)

		private void AddDevice(string deviceName, string portName)
		{
			lock (this)
			{
				// The lookup is by DeviceName, so a port that reconnects reuses its earlier
				// SyncDevice instead of adding a second entry.
				SyncDevice syncDevice =
					(from d in _syncDevices where d.DeviceName == deviceName select d)
					.FirstOrDefault();

				if (syncDevice == null)
				{
					syncDevice = new SyncDevice(deviceName, portName);
					// Handlers are attached only when the object is created, so a reused device is
					// not subscribed twice.
					syncDevice.OnProcessing +=
						new ProcessingEventHandler(syncDevice_OnProcessing);
					syncDevice.OnError +=
						new ErrorEventHandler(syncDevice_OnError);
					syncDevice.OnWarning +=
						new ErrorEventHandler(syncDevice_OnWarning);

					_syncDevices.Add(syncDevice);
				}

				// Runs for both new and reused devices.
				syncDevice.Start();
			}
		}

		private void RemoveDevice(string deviceName)
		{
			lock (this)
			{
				SyncDevice syncDevice =
					 (from d in _syncDevices where d.DeviceName == deviceName select d)
					 .FirstOrDefault();

				// A name that was never added is ignored; a stopped device stays in _syncDevices
				// so that a later AddDevice can restart it.
				if (syncDevice != null)
				{
					syncDevice.Stop();
				}
			}
		}

		#endregion

		void syncDevice_OnError(object sender, ErrorEventArgs e)
		{
			TraceManager.TraceError(e.Context, e.Ex);
		}

		void syncDevice_OnWarning(object sender, ErrorEventArgs e)
		{
			TraceManager.TraceWarning(e.Context, e.Ex);
		}

		void syncDevice_OnProcessing(object sender, ProcessingEventArgs e)
		{
			// Writes a verbose trace for each processing step a device reports.
			TraceManager.TraceVerbose(Resources.ProcessingLog, e.CurrentProcessing.ToString(), e.Step.ToString());
		}
    }
}
