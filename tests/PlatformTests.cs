using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using GalraRix;
using Xunit;

namespace Tests
{
    public class PlatformTests
    {
        static readonly bool OnWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        [Fact]
        public void G9_RegistryHelperSettingsRoundTrip()
        {
            // Mono keeps HKCU under ~/.mono/registry (its home is fixed at start-up): a key of its own,
            // deleted at the end, leaves no key behind.
            var reg = new RegistryHelper("Tests" + Guid.NewGuid().ToString("N"));
            reg["count"] = 5;
            reg[@"sub\name"] = "text";
            reg["flag"] = "True";
            Assert.Equal(5, reg.GetInt("count", -1));
            Assert.Equal("text", reg.GetString(@"sub\name", null));
            Assert.True(reg.GetBoolean("flag", false));
            Assert.Equal(7, reg.GetInt("missing", 7));
            Assert.True(reg.DeleteValue("count"));
            Assert.Equal(-1, reg.GetInt("count", -1));
            Assert.True(reg.Delete());
            Assert.Null(reg[@"sub\name"]);
        }

        [Fact]
        public void G10_DeviceManagerListsOrReportsItsFallback()
        {
            // SetupAPI checks cbSize against the native sizes, so the declarations must match them.
            Type native = typeof(DeviceManager).Assembly.GetType("GalraRix.Native");
            Assert.Equal(IntPtr.Size == 8 ? 32 : 28, Marshal.SizeOf(native.GetNestedType("SP_DEVINFO_DATA")));
            Assert.Equal(32, Marshal.SizeOf(native.GetNestedType("DEV_BROADCAST_DEVICEINTERFACE")));
            Assert.Equal(20, Marshal.SizeOf(native.GetNestedType("SP_PROPCHANGE_PARAMS")));

            // Without SetupAPI (not Windows) every call ends in the code's own failure answer.
            if (OnWindows)
            {
                Assert.NotNull(DeviceManager.Instance.GetAll());
                return;
            }
            Assert.Null(DeviceManager.Instance.GetAll());
            Assert.False(DeviceManager.Instance.RegisterDeviceNotification(IntPtr.Zero, true));
            Assert.False(DeviceManager.Instance.SetDeviceState(new string[0], true));
            DeviceManager.Instance.UnregisterDeviceNotification(IntPtr.Zero);
        }

        [Fact]
        public void G5_SerialPortNamesAnswerWithoutThrowing()
        {
            Type port = typeof(DeviceManager).Assembly.GetType("GalraRix.SemSerialPort");
            Func<string, SerialConnectionType, object> call = (name, type) =>
                port.GetMethod(name, BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { type });

            Assert.Empty((IList<string>)call("GetPortNames", SerialConnectionType.None));
            Assert.Equal(System.IO.Ports.SerialPort.GetPortNames(),
                (IList<string>)call("GetPortNames", SerialConnectionType.Wired | SerialConnectionType.Bluetooth | SerialConnectionType.IWrapDongle));
            // The device-manager fallback: no SetupAPI here, so no device and no error. (The WMI
            // query of the filtered listing is not implemented by Mono and throws there.)
            if (!OnWindows)
                Assert.Empty((IList<string>)call("GetPortNamesFromDeviceManager", SerialConnectionType.Wired | SerialConnectionType.IWrapDongle));
        }
    }
}
