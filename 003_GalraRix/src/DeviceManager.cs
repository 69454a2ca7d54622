/*
 * Uses Windows SetupAPI calls to list present devices, to enable or disable devices whose
 * description matches a set of substrings, and to register for device-interface notifications.
 * GetAll and SetDeviceState each open a new device information set for all present classes. They
 * walk it by index until enumeration fails, then destroy it. SetDeviceState passes each matching
 * device to SetDevInfo, which copies the change parameters to unmanaged memory for the class
 * installer. The only instance state is the notification handle shared by
 * RegisterDeviceNotification and UnregisterDeviceNotification.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO.Ports;

namespace GalraRix
{
    public class DeviceManager
    {
        static DeviceManager()
        {
        }

        /// <summary>
        /// The instance is created on the first read, and later reads return the same object.
        /// </summary>
        public static DeviceManager Instance
        {
            get
            {
                if (__instance == null)
                {
                    __instance = new DeviceManager();
                }
                return __instance;
            }
        }

        private static DeviceManager __instance;

        /// <summary>
        /// Holds the handle from the latest RegisterDeviceNotification call; it is IntPtr.Zero
        /// before any registration.
        /// </summary>
        private IntPtr notificationHandle;


        /// <summary>
        /// Returns the friendly names of present devices. Null means the device list could not be
        /// opened or a call threw, while an empty list means no device reported a friendly name.
        /// </summary>
        public IList<String> GetAll()
        {
            List<string> all = new List<string>();
            try
            {
                Guid classGuid = Guid.Empty;
                // DIGCF_PRESENT | DIGCF_ALLCLASSES
                IntPtr lpDevInfo = Native.SetupDiGetClassDevs(ref classGuid, 0, IntPtr.Zero, 6);
                // SetupDiGetClassDevs signals failure with INVALID_HANDLE_VALUE, which is -1 as a
                // pointer. ToInt64 lets the same check work in 32-bit and 64-bit processes.
                if (lpDevInfo.ToInt64() == -1)
                {
                    return null;
                }

                Native.SP_DEVINFO_DATA ddata = new Native.SP_DEVINFO_DATA();
                // SetupAPI checks cbSize against the structure size it expects, so cbSize must be
                // set before the first enumeration call.
                ddata.cbSize = Marshal.SizeOf(typeof(Native.SP_DEVINFO_DATA));
                ddata.devInst = 0;
                ddata.classGuid = Guid.Empty;
                ddata.reserved = 0;

                StringBuilder sb = new StringBuilder();
                sb.Capacity = 1000;
                // Indexes start at 0. The loop ends at the first index for which
                // SetupDiEnumDeviceInfo returns false, which happens after the last device.
                for (uint i = 0; Native.SetupDiEnumDeviceInfo(lpDevInfo, i, ddata) == true; i++)
                {
                    // Get a human readable name for this port (SPDRP_FRIENDLYNAME)
                    if (Native.SetupDiGetDeviceRegistryProperty(lpDevInfo, ddata, 12, 0, sb, 1000, IntPtr.Zero) == true)
                    {
                        // Devices without a friendly name fail the property call and are skipped,
                        // so the list can be shorter than the number of devices enumerated.
                        all.Add(sb.ToString());
                    }
                }

                Native.SetupDiDestroyDeviceInfoList(lpDevInfo);
            }
            catch
            {
                return null;
            }

            return all;
        }

        /// <summary>
        /// Enables or disables every present device whose description contains all strings in
        /// match, ignoring case. The return value reports whether the list was opened and walked
        /// without an exception, not whether any device changed state.
        /// </summary>
        public bool SetDeviceState(String[] match, bool bEnable)
        {
            try
            {
                Guid guidClass = Guid.Empty;
                // DIGCF_PRESENT | DIGCF_ALLCLASSES
                IntPtr hDevInfo = Native.SetupDiGetClassDevs(ref guidClass, 0, IntPtr.Zero, 6);
                if (hDevInfo.ToInt64() == -1)
                {
                    return false;
                }

                Native.SP_DEVINFO_DATA deviceInfoData = new Native.SP_DEVINFO_DATA();

                deviceInfoData.cbSize = Marshal.SizeOf(typeof(Native.SP_DEVINFO_DATA));
                deviceInfoData.devInst = 0;
                deviceInfoData.classGuid = Guid.Empty;
                deviceInfoData.reserved = 0;

                StringBuilder sbDescription = new StringBuilder();
                sbDescription.Capacity = 1000;
                for (uint u = 0; Native.SetupDiEnumDeviceInfo(hDevInfo, u, deviceInfoData) == true; u++)
                {
                    // SPDRP_DEVICEDESC
                    if (Native.SetupDiGetDeviceRegistryProperty(hDevInfo, deviceInfoData, 0, 0, sbDescription, 1000, IntPtr.Zero) == true)
                    {
                        // Example: match {"usb", "serial"} selects a device described as "USB
                        // Serial Device", because both strings appear after lowercasing. An empty
                        // match array leaves full_match true, so every device with a description
                        // is selected.
                        bool full_match = true;
                        foreach (string m in match)
                        {
                            if (!sbDescription.ToString().ToLower().Contains(m.ToLower()))
                            {
                                full_match = false;
                                break;
                            }
                        }

                        if (full_match)
                        {
                            SetDevInfo(hDevInfo, deviceInfoData, bEnable);
                        }
                    }
                }

                Native.SetupDiDestroyDeviceInfoList(hDevInfo);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Registers callback, a window or a service handle depending on UseWindowHandle, for
        /// notifications from all device interface classes. Because of the all-classes flag, the
        /// filter's class GUID is not filled in.
        /// </summary>
        public Boolean RegisterDeviceNotification(IntPtr callback, Boolean UseWindowHandle)
        {
            try
            {
                Native.DEV_BROADCAST_DEVICEINTERFACE DevBroadcastDeviceInterface_Managed = new Native.DEV_BROADCAST_DEVICEINTERFACE();
                DevBroadcastDeviceInterface_Managed.dbcc_size = Marshal.SizeOf(DevBroadcastDeviceInterface_Managed);
                // DBT_DEVTYP_DEVICEINTERFACE
                DevBroadcastDeviceInterface_Managed.dbcc_devicetype = 5;
                DevBroadcastDeviceInterface_Managed.dbcc_reserved = 0;

                if (UseWindowHandle)
                {
                    // DEVICE_NOTIFY_WINDOW_HANDLE | DEVICE_NOTIFY_ALL_INTERFACE_CLASSES
                    notificationHandle = Native.RegisterDeviceNotification(callback, DevBroadcastDeviceInterface_Managed, 4);
                }
                else
                {
                    // DEVICE_NOTIFY_SERVICE_HANDLE | DEVICE_NOTIFY_ALL_INTERFACE_CLASSES
                    notificationHandle = Native.RegisterDeviceNotification(callback, DevBroadcastDeviceInterface_Managed, 5);
                }
                // A zero handle means registration failed. The handle is stored either way, so a
                // second call replaces the earlier one.
                return notificationHandle != IntPtr.Zero;
            }
            catch
            {
                return false;
            }
        }


        public void UnregisterDeviceNotification(IntPtr callback)
        {
            try
            {
                // Releases the stored notificationHandle. Any exception is swallowed, and the
                // caller gets no result.
                Native.UnregisterDeviceNotification(notificationHandle);
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Applies a DIF_PROPERTYCHANGE request to one device. It returns true only if setting the
        /// parameters and calling the class installer both succeed for the final,
        /// configuration-specific change.
        /// </summary>
        private bool SetDevInfo(IntPtr hDevInfo, Native.SP_DEVINFO_DATA DeviceInfoData, bool enable)
        {
            try
            {
                Native.SP_PROPCHANGE_PARAMS structPropertyChangeParameters = new Native.SP_PROPCHANGE_PARAMS();
                // Enabling takes two passes. A global enable is sent and run inside this branch;
                // then a configuration-specific enable is built here and sent by the shared code
                // below. Only the second pass decides the return value.
                if (enable)
                {
                    // Enable globally (DIF_PROPERTYCHANGE, DICS_ENABLE, DICS_FLAG_GLOBAL)
                    structPropertyChangeParameters.ClassInstallHeader.cbSize = Marshal.SizeOf(typeof(Native.SP_CLASSINSTALL_HEADER));
                    structPropertyChangeParameters.ClassInstallHeader.InstallFunction = 18;
                    structPropertyChangeParameters.StateChange = 1;
                    structPropertyChangeParameters.Scope = 1;
                    structPropertyChangeParameters.HwProfile = 0;

                    // The class installer calls take raw pointers, so both structures are copied
                    // into unmanaged memory and freed right after the calls.
                    IntPtr ptrGlobalParameters = Marshal.AllocHGlobal(Marshal.SizeOf(structPropertyChangeParameters));
                    Marshal.StructureToPtr(structPropertyChangeParameters, ptrGlobalParameters, true);

                    IntPtr ptrGlobalDeviceInfoData = Marshal.AllocHGlobal(Marshal.SizeOf(DeviceInfoData));
                    Marshal.StructureToPtr(DeviceInfoData, ptrGlobalDeviceInfoData, true);
                    if (Native.SetupDiSetClassInstallParams(hDevInfo, ptrGlobalDeviceInfoData, ptrGlobalParameters, Marshal.SizeOf(typeof(Native.SP_PROPCHANGE_PARAMS))))
                    {
                        Native.SetupDiCallClassInstaller(18, hDevInfo, ptrGlobalDeviceInfoData);
                    }
                    Marshal.FreeHGlobal(ptrGlobalParameters);
                    Marshal.FreeHGlobal(ptrGlobalDeviceInfoData);

                    // Enable for the current configuration (DICS_ENABLE, DICS_FLAG_CONFIGSPECIFIC)
                    structPropertyChangeParameters.ClassInstallHeader.cbSize = Marshal.SizeOf(typeof(Native.SP_CLASSINSTALL_HEADER));
                    structPropertyChangeParameters.ClassInstallHeader.InstallFunction = 18;
                    structPropertyChangeParameters.StateChange = 1;
                    structPropertyChangeParameters.Scope = 2;
                    structPropertyChangeParameters.HwProfile = 0;
                }
                else
                {
                    // Disable for the current configuration (DICS_DISABLE, DICS_FLAG_CONFIGSPECIFIC)
                    structPropertyChangeParameters.ClassInstallHeader.cbSize = Marshal.SizeOf(typeof(Native.SP_CLASSINSTALL_HEADER));
                    structPropertyChangeParameters.ClassInstallHeader.InstallFunction = 18;
                    structPropertyChangeParameters.StateChange = 2;
                    structPropertyChangeParameters.Scope = 2;
                    structPropertyChangeParameters.HwProfile = 0;
                }

                // Set the change
                IntPtr ptrPropertyChangeParameters = Marshal.AllocHGlobal(Marshal.SizeOf(structPropertyChangeParameters));
                Marshal.StructureToPtr(structPropertyChangeParameters, ptrPropertyChangeParameters, true);

                IntPtr ptrDeviceInfoData = Marshal.AllocHGlobal(Marshal.SizeOf(DeviceInfoData));
                Marshal.StructureToPtr(DeviceInfoData, ptrDeviceInfoData, true);

                // The parameters must be attached to the device before SetupDiCallClassInstaller
                // runs DIF_PROPERTYCHANGE, because the installer reads them to know which state
                // change to apply.
                bool worked = Native.SetupDiSetClassInstallParams(hDevInfo, ptrDeviceInfoData, ptrPropertyChangeParameters, Marshal.SizeOf(typeof(Native.SP_PROPCHANGE_PARAMS)));
                bool worked2 = Native.SetupDiCallClassInstaller(18, hDevInfo, ptrDeviceInfoData);
                Marshal.FreeHGlobal(ptrPropertyChangeParameters);
                Marshal.FreeHGlobal(ptrDeviceInfoData);

                if (worked && worked2)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// A plain mutable holder that pairs a Name with an Id; both start null.
    /// </summary>
    internal sealed class DeviceManagerSerialPortInfo
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string id;
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
    }
}
