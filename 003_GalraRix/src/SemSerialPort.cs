/*
 * Lists serial port names filtered by connection kind, and opens ports so that their stream
 * escapes finalization until this port is disposed. GetPortNames queries WMI for serial devices
 * whose PNP id matches a pattern and splits them by a vendor/product string into two lists. It
 * then combines those lists with system port names and FTDI registry ports according to the flag
 * bits. If WMI throws, it falls back to parsing device manager names. Open and Dispose pair up
 * through streamContainer: Open suppresses the base stream's finalizer and Dispose re-registers
 * it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Management;
using Microsoft.Win32;
using System.Linq;

namespace GalraRix
{
	internal sealed class SemSerialPort : SerialPort
	{
		/// <summary>
		/// Holds the stream whose finalizer Open suppressed, so Dispose re-registers exactly that
		/// stream once; it is null before a successful Open and after Dispose.
		/// </summary>
		private Stream streamContainer;

		public SemSerialPort(string portName)
			: base(portName)
		{
		}

		/// <summary>
		/// Reports whether the WMI query can run: true if it completes, false on
		/// ManagementException.
		/// </summary>
		public static bool WMISupported
		{
			get
			{
				try
				{
					List<string> list = new List<string>();
					using ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("root\\CIMV2", "Select * From Win32_SerialPort Where PNPDeviceID Like '%&0&'");
					using ManagementObjectCollection managementObjects = managementObjectSearcher.Get();
					foreach (ManagementObject item in managementObjects)
					{
						list.Add(item["DeviceID"].ToString());
					}
					return true;
				}
				catch (ManagementException)
				{
					return false;
				}
			}
		}

		public static IList<string> GetPortNames(SerialConnectionType serialConnectionType)
		{
			if (serialConnectionType == SerialConnectionType.None)
			{
				return new List<string>();
			}
			// Only the exact three-flag value takes this shortcut; adding BlueoneBT makes the
			// value differ, so that case goes through WMI below.
			if (serialConnectionType == (SerialConnectionType.Wired | SerialConnectionType.Bluetooth | SerialConnectionType.IWrapDongle))
			{
				return SerialPort.GetPortNames();
			}
			try
			{
				List<string> wiredPorts = new List<string>();
				List<string> donglePorts = new List<string>();
				using ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("root\\CIMV2", "Select * From Win32_SerialPort Where PNPDeviceID Like '%&0&'");
				using ManagementObjectCollection managementObjects = managementObjectSearcher.Get();
				foreach (ManagementObject managementObject in managementObjects)
				{
					// Ports whose PNP id contains this vendor/product string go to donglePorts,
					// and every other port matched by the query goes to wiredPorts.
					if (managementObject["PNPDeviceID"].ToString().ToUpper().Contains("VID_BC8&PID_3731"))
					{
						donglePorts.Add(managementObject["DeviceID"].ToString());
					}
					else
					{
						wiredPorts.Add(managementObject["DeviceID"].ToString());
					}
				}
				if ((serialConnectionType & SerialConnectionType.Bluetooth) == SerialConnectionType.Bluetooth)
				{
					// With Bluetooth set, the result starts from every system port and subtracts
					// the unrequested WMI groups. Bluetooth alone keeps only ports the WMI query
					// did not report: system COM1, COM3, COM7 with wired COM1 and dongle COM3
					// yields COM7.
					List<string> ports = new List<string>(SerialPort.GetPortNames());
					if ((serialConnectionType & SerialConnectionType.IWrapDongle) == 0)
					{
						foreach (string port in donglePorts)
						{
							ports.Remove(port);
						}
					}
					if ((serialConnectionType & SerialConnectionType.Wired) == 0)
					{
						foreach (string port in wiredPorts)
						{
							ports.Remove(port);
						}
					}
					if ((serialConnectionType & SerialConnectionType.BlueoneBT) > SerialConnectionType.None)
					{
						ports.AddRange(FindBlueoneDevice());
					}
					return ports;
				}
				// Without Bluetooth, the result is built up from the WMI lists instead of filtered
				// down from the system list.
				if ((serialConnectionType & SerialConnectionType.Wired) == SerialConnectionType.Wired)
				{
					if ((serialConnectionType & SerialConnectionType.IWrapDongle) == SerialConnectionType.IWrapDongle)
					{
						wiredPorts.AddRange(donglePorts);
					}
					if ((serialConnectionType & SerialConnectionType.BlueoneBT) > SerialConnectionType.None)
					{
						wiredPorts.AddRange(FindBlueoneDevice());
					}
					return wiredPorts;
				}
				if ((serialConnectionType & SerialConnectionType.BlueoneBT) > SerialConnectionType.None)
				{
					donglePorts.AddRange(FindBlueoneDevice());
				}
				return donglePorts;
			}
			catch (ManagementException)
			{
				// A failed WMI query falls back to device manager names, with the same flags.
				return GetPortNamesFromDeviceManager(serialConnectionType);
			}
		}

		private static List<string> FindBlueoneDevice()
		{
			List<string> list = new List<string>();
			// A missing key leaves the list empty; otherwise each subkey's first instance
			// parameters are scanned.
			using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("System\\CurrentControlSet\\Enum\\FTDIBUS"))
			{
				if (registryKey != null)
				{
					try
					{
						string[] subKeyNames = registryKey.GetSubKeyNames();
						int index = 0;
						while (true)
						{
							if (index >= subKeyNames.Length)
							{
								return list;
							}
							string subKeyName = subKeyNames[index];
							using RegistryKey parametersKey = registryKey.OpenSubKey(subKeyName + "\\0000\\Device Parameters");
							if (parametersKey != null)
							{
								string[] valueNames = parametersKey.GetValueNames();
								foreach (string valueName in valueNames)
								{
									// A value such as PortName holding COM5 adds COM5; values
									// whose text does not start with COM are skipped.
									if (valueName.StartsWith("Port") && valueName.EndsWith("Name"))
									{
										string portName = (parametersKey.GetValue(valueName) as string);
										if (portName != null && portName.StartsWith("COM"))
										{
											list.Add(portName);
										}
									}
								}
							}
							index++;
						}
					}
					catch
					{
						// Any registry error returns the ports gathered before it.
						return list;
					}
				}
			}
			return list;
		}

		public static IList<string> GetPortNamesFromDeviceManager(SerialConnectionType serialConnectionType)
		{
			return (from deviceinfo in GetPortInfoFromDeviceManager(serialConnectionType)
				select deviceinfo.Id).ToList();
		}

		public static List<DeviceManagerSerialPortInfo> GetPortInfoFromDeviceManager(SerialConnectionType serialConnectionType)
		{
			List<DeviceManagerSerialPortInfo> list = new List<DeviceManagerSerialPortInfo>();
			// Each flag is tested on its own, and there is no shortcut for the combined value as
			// in GetPortNames.
			bool wired = (serialConnectionType & SerialConnectionType.Wired) == SerialConnectionType.Wired;
			bool bluetooth = (serialConnectionType & SerialConnectionType.Bluetooth) == SerialConnectionType.Bluetooth;
			bool iWrapDongle = (serialConnectionType & SerialConnectionType.IWrapDongle) == SerialConnectionType.IWrapDongle;
			bool blueoneBT = (serialConnectionType & SerialConnectionType.BlueoneBT) == SerialConnectionType.BlueoneBT;
			try
			{
				IList<string> deviceNames = DeviceManager.Instance.GetAll();
				if (deviceNames != null)
				{
					foreach (string item in deviceNames)
					{
						if (item.ToUpper().Contains("(COM"))
						{
							// For "USB Serial Port (COM3)" this gives Id COM3 and Name "USB Serial
							// Port " with its trailing space. The first parenthesis pair is used,
							// so a name with an earlier pair gives a non-numeric id that TryParse
							// rejects.
							int openParen = item.IndexOf('(');
							int closeParen = item.IndexOf(')');
							if (closeParen > openParen)
							{
								string portId = item.Substring(openParen + 1, closeParen - openParen - 1).ToUpper();
								string name = item.Substring(0, openParen);
								int result = 0;
								if (int.TryParse(portId.Replace("COM", string.Empty), out result))
								{
									DeviceManagerSerialPortInfo deviceManagerSerialPortInfo = new DeviceManagerSerialPortInfo();
									deviceManagerSerialPortInfo.Id = portId;
									deviceManagerSerialPortInfo.Name = name;
									string upperItem = item.ToUpper();
									// The vendor/product strings are searched in the whole entry
									// text, so an entry matches only if its listed name contains
									// them.
									if (upperItem.Contains("VID_BC8&PID_3731"))
									{
										if (bluetooth)
										{
											list.Add(deviceManagerSerialPortInfo);
										}
									}
									else if (upperItem.Contains("VID_0403&PID_6001"))
									{
										if (iWrapDongle)
										{
											list.Add(deviceManagerSerialPortInfo);
										}
									}
									else if (wired)
									{
										list.Add(deviceManagerSerialPortInfo);
									}
								}
							}
						}
					}
				}
				if (blueoneBT)
				{
					list.AddRange(FindBlueoneDevice().ConvertAll((string deviceId) => new DeviceManagerSerialPortInfo
					{
						Id = deviceId,
						Name = "Blueone Bluetooth Dongle"
					}));
				}
			}
			catch (Exception)
			{
				// Any failure discards the partial results, so callers get an empty list instead.
				list.Clear();
			}
			return list;
		}

		public static bool IsWiredConnection(string port)
		{
			// Runs the full WMI query, or its fallback, on every call.
			return GetPortNames(SerialConnectionType.Wired).Contains(port);
		}

		public new void Open()
		{
			try
			{
				base.Open();
				// Stops the stream's finalizer from running while this port owns it; Dispose
				// re-registers it.
				GC.SuppressFinalize(BaseStream);
				streamContainer = BaseStream;
			}
			catch
			{
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// Removal from the container happens only on explicit disposal, not from a
				// finalizer.
				if (disposing && base.Container != null)
				{
					base.Container.Remove(this);
				}
				try
				{
					Stream stream = streamContainer;
					if (stream != null)
					{
						streamContainer = null;
						GC.ReRegisterForFinalize(stream);
					}
				}
				catch (Exception ex)
				{
					Trace.Write(ex.Message);
				}
				// Runs after the stream is re-registered, so the base class disposes a stream that
				// can again be finalized.
				base.Dispose(disposing);
			}
			catch
			{
			}
		}
	}
}
