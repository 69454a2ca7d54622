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
	/// <summary>
	/// Serial port that keeps its base stream out of finalization while open and hands it back on
	/// dispose, so a late finalizer does not run against a port that was already released.
	/// </summary>
	internal sealed class SemSerialPort : SerialPort
	{
		private Stream streamContainer;

		public SemSerialPort(string portName)
			: base(portName)
		{
		}

		public static bool WMISupported
		{
			get
			{
				try
				{
					List<string> list;
					list = new List<string>();
					// Only the query matters here: if WMI cannot run it, a ManagementException is
					// raised and the property reports false. The collected names are not used.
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
			// When exactly these three flags are set, every port the system knows is returned
			// without any filtering.
			if (serialConnectionType == (SerialConnectionType.Wired | SerialConnectionType.Bluetooth | SerialConnectionType.IWrapDongle))
			{
				return SerialPort.GetPortNames();
			}
			try
			{
				List<string> list;
				list = new List<string>();
				List<string> list2;
				list2 = new List<string>();
				using ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("root\\CIMV2", "Select * From Win32_SerialPort Where PNPDeviceID Like '%&0&'");
				using ManagementObjectCollection managementObjects = managementObjectSearcher.Get();
				foreach (ManagementObject managementObject in managementObjects)
				{
					// Ports whose device id holds this vendor and product pair are kept apart in
					// the second list; all other matching ports go into the first.
					if (managementObject["PNPDeviceID"].ToString().ToUpper().Contains("VID_BC8&PID_3731"))
					{
						list2.Add(managementObject["DeviceID"].ToString());
					}
					else
					{
						list.Add(managementObject["DeviceID"].ToString());
					}
				}
				if ((serialConnectionType & SerialConnectionType.Bluetooth) == SerialConnectionType.Bluetooth)
				{
					List<string> list3;
					// Bluetooth starts from the full system list and removes the groups that were
					// not asked for, so ports that WMI did not report stay in.
					list3 = new List<string>(SerialPort.GetPortNames());
					if ((serialConnectionType & SerialConnectionType.IWrapDongle) == 0)
					{
						foreach (string item2 in list2)
						{
							list3.Remove(item2);
						}
					}
					if ((serialConnectionType & SerialConnectionType.Wired) == 0)
					{
						foreach (string item3 in list)
						{
							list3.Remove(item3);
						}
					}
					// The Blueone ports come from the registry and are added on top, so a name can
					// appear twice if another branch already listed it.
					if ((serialConnectionType & SerialConnectionType.BlueoneBT) > SerialConnectionType.None)
					{
						list3.AddRange(FindBlueoneDevice());
					}
					return list3;
				}
				if ((serialConnectionType & SerialConnectionType.Wired) == SerialConnectionType.Wired)
				{
					if ((serialConnectionType & SerialConnectionType.IWrapDongle) == SerialConnectionType.IWrapDongle)
					{
						list.AddRange(list2);
					}
					if ((serialConnectionType & SerialConnectionType.BlueoneBT) > SerialConnectionType.None)
					{
						list.AddRange(FindBlueoneDevice());
					}
					return list;
				}
				if ((serialConnectionType & SerialConnectionType.BlueoneBT) > SerialConnectionType.None)
				{
					list2.AddRange(FindBlueoneDevice());
				}
				return list2;
			}
			catch (ManagementException)
			{
				// When WMI fails, the device list is used instead, with the same connection flags.
				return GetPortNamesFromDeviceManager(serialConnectionType);
			}
		}

		/// <summary>
		/// Reads the serial port names written under each FTDIBUS device's first instance. Registry
		/// errors give back whatever was found so far, and a missing key gives an empty list.
		/// </summary>
		private static List<string> FindBlueoneDevice()
		{
			List<string> list;
			list = new List<string>();
			using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("System\\CurrentControlSet\\Enum\\FTDIBUS"))
			{
				if (registryKey != null)
				{
					try
					{
						string[] array;
						array = registryKey.GetSubKeyNames();
						int num;
						num = 0;
						while (true)
						{
							if (num >= array.Length)
							{
								return list;
							}
							string text;
							text = array[num];
							using RegistryKey registryKey2 = registryKey.OpenSubKey(text + "\\0000\\Device Parameters");
							if (registryKey2 != null)
							{
								string[] valueNames;
								valueNames = registryKey2.GetValueNames();
								foreach (string text2 in valueNames)
								{
									// Only values named like "Port...Name" whose data starts with
									// "COM" count, for example "COM7".
									if (text2.StartsWith("Port") && text2.EndsWith("Name"))
									{
										string text3;
										text3 = (registryKey2.GetValue(text2) as string);
										if (text3 != null && text3.StartsWith("COM"))
										{
											list.Add(text3);
										}
									}
								}
							}
							num++;
						}
					}
					catch
					{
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
			List<DeviceManagerSerialPortInfo> list;
			list = new List<DeviceManagerSerialPortInfo>();
			bool flag = (serialConnectionType & SerialConnectionType.Wired) == SerialConnectionType.Wired;
			bool flag2 = (serialConnectionType & SerialConnectionType.Bluetooth) == SerialConnectionType.Bluetooth;
			bool flag3 = (serialConnectionType & SerialConnectionType.IWrapDongle) == SerialConnectionType.IWrapDongle;
			bool flag4 = (serialConnectionType & SerialConnectionType.BlueoneBT) == SerialConnectionType.BlueoneBT;
			try
			{
				IList<string> list2;
				list2 = DeviceManager.Instance.GetAll();
				if (list2 != null)
				{
					foreach (string item in list2)
					{
						if (item.ToUpper().Contains("(COM"))
						{
							int num;
							num = item.IndexOf('(');
							int num2;
							num2 = item.IndexOf(')');
							// For "USB Serial Port (COM12)" the id becomes "COM12" and the name
							// "USB Serial Port ". Entries whose text after "COM" is not a number
							// are skipped.
							if (num2 > num)
							{
								string text;
								text = item.Substring(num + 1, num2 - num - 1).ToUpper();
								string name;
								name = item.Substring(0, num);
								int result;
								result = 0;
								if (int.TryParse(text.Replace("COM", string.Empty), out result))
								{
									DeviceManagerSerialPortInfo deviceManagerSerialPortInfo;
									deviceManagerSerialPortInfo = new DeviceManagerSerialPortInfo();
									deviceManagerSerialPortInfo.Id = text;
									deviceManagerSerialPortInfo.Name = name;
									DeviceManagerSerialPortInfo deviceManagerSerialPortInfo2;
									deviceManagerSerialPortInfo2 = deviceManagerSerialPortInfo;
									string text2;
									text2 = item.ToUpper();
									// Note that this pair maps to Bluetooth here and to the second
									// WMI list there, while the 0403/6001 pair maps to the dongle
									// flag.
									if (text2.Contains("VID_BC8&PID_3731"))
									{
										if (flag2)
										{
											list.Add(deviceManagerSerialPortInfo2);
										}
									}
									else if (text2.Contains("VID_0403&PID_6001"))
									{
										if (flag3)
										{
											list.Add(deviceManagerSerialPortInfo2);
										}
									}
									else if (flag)
									{
										list.Add(deviceManagerSerialPortInfo2);
									}
								}
							}
						}
					}
				}
				if (flag4)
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
				// Any failure gives an empty result, never a partial list.
				list.Clear();
			}
			return list;
		}

		public static bool IsWiredConnection(string port)
		{
			return GetPortNames(SerialConnectionType.Wired).Contains(port);
		}

		/// <summary>
		/// Hides the base Open and swallows every error, so a caller must check IsOpen to know
		/// whether the port opened.
		/// </summary>
		public new void Open()
		{
			try
			{
				base.Open();
				// Keeps the stream's finalizer from running while this object owns the port;
				// Dispose re-registers it.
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
				if (disposing && base.Container != null)
				{
					base.Container.Remove(this);
				}
				try
				{
					Stream stream;
					stream = streamContainer;
					if (stream != null)
					{
						// The field is cleared before re-registering so a second Dispose does not
						// register the stream again.
						streamContainer = null;
						GC.ReRegisterForFinalize(stream);
					}
				}
				catch (Exception ex)
				{
					Exception ex2;
					ex2 = ex;
					Trace.Write(ex2.Message);
				}
				// The base is disposed last, after the stream has been handed back for
				// finalization.
				base.Dispose(disposing);
			}
			catch
			{
			}
		}
	}
}
