using System;
using System.Diagnostics;
using System.Security.AccessControl;
using Avalonia;
using Avalonia.Platform;
using Microsoft.Win32;
namespace RFCoordinator.Utilities
{
    /// <summary>
    /// Finds the USB-to-serial driver and port for the analyzer by reading the Windows registry or
    /// by running ls and ioreg on macOS. Any other operating system always yields false.
    /// </summary>
    public class USBSerialDriver
    {
        /// <summary>
        /// Determines the current operating system.
        /// </summary>
        /// <returns>The operating system type, Unknown where none of the checks match.</returns>
        internal static OperatingSystemType? GetOperatingSystemType()
        {
            // Every caller treats any system other than Windows and macOS alike.
            return OperatingSystem.IsWindows() ? OperatingSystemType.WinNT : OperatingSystem.IsMacOS() ? OperatingSystemType.OSX
                : OperatingSystem.IsLinux() ? OperatingSystemType.Linux : OperatingSystem.IsAndroid() ? OperatingSystemType.Android
                : OperatingSystem.IsIOS() ? OperatingSystemType.iOS : OperatingSystem.IsBrowser() ? OperatingSystemType.Browser : OperatingSystemType.Unknown;
        }

        /// <summary>
        /// Checks if Silicon Labs serial drivers are loaded for Windows (7 to 11) or MAC OSX.
        /// </summary>
        /// <param name="strPortName">Output parameter for the port name.</param>
        /// <returns>True if drivers are loaded, otherwise false.</returns>
        public static bool CheckLoadedSerialDrivers(ref string strPortName)
        {
            try
            {
                var osType = GetOperatingSystemType();

                // The constant comes first so a null osType compares as false instead of matching
                // either platform.
                if (OperatingSystemType.WinNT == osType)
                {
                    // Windows Current Control Set
                    string strKeyPair = "SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_10C4&PID_EA60";

                    // Open Silicon Labs registry entry
                    // The Silicon Labs key opened here is never read in this method, so a missing
                    // VID/PID entry does not stop the DEVICEMAP lookup.

                    // Open the subkey for Silicon Labs devices
                    using RegistryKey SiliconLabsSubKey = Registry.LocalMachine.OpenSubKey(
                        strKeyPair,
                        RegistryKeyPermissionCheck.ReadSubTree,
                        RegistryRights.EnumerateSubKeys | RegistryRights.QueryValues);

                    //HARDWARE\DEVICEMAP - Contains information about device-to-driver mappings.
                    using RegistryKey DeviceMapSubKey = Registry.LocalMachine.OpenSubKey(
                    "HARDWARE\\DEVICEMAP",
                    RegistryKeyPermissionCheck.ReadSubTree,
                    RegistryRights.EnumerateSubKeys | RegistryRights.QueryValues);

                    // OpenSubKey returns null instead of throwing when the key is absent, so each
                    // level needs its own null check.
                    if (null == DeviceMapSubKey)
                    {
                        //Serial driver is currently missing, just return false;
                        return false;
                    }

                    // Open the subkey SERIALCOMM
                    using RegistryKey SerialCommSubKey = DeviceMapSubKey.OpenSubKey(
                    "SERIALCOMM",
                    RegistryKeyPermissionCheck.ReadSubTree,
                    RegistryRights.EnumerateSubKeys | RegistryRights.QueryValues);

                    if (null == SerialCommSubKey)
                    {
                        // Serial driver missing, just return false;
                        return false;
                    }

                    // This inner try lets registry read failures be logged and turned into false
                    // here instead of reaching the outer handler.
                    try
                    {
                        // Only the first Silicon Labs serial instance is looked up. A second
                        // adapter registered under another index is never reported.
                        var obj = SerialCommSubKey.GetValue("\\Device\\Silabser0");

                        if (obj != null)
                        {
                            // The value under SERIALCOMM holds the COM port name that the driver
                            // was given.
                            strPortName = obj.ToString();
                            return true;
                        }
                        return false;
                    }
                    catch (System.Security.SecurityException e)
                    {
                        // The user does not have the permissions required to read from the registry key.
                        Support.MyException(Support.__FILE__(), Support.__LINE__(), e.Message);
                        return false;
                    }
                    catch (Exception e)
                    {
                        // SERIALCOMM could not be read so the serial driver is missing, just return false;
                        Support.MyException(Support.__FILE__(), Support.__LINE__(), e.Message);
                        return false;
                    }
                }
                else if (OperatingSystemType.OSX == osType)
                {
                    // These counters start at zero, and only the USB count decides the result.
                    // iOtherSerialPortsFound is counted but never read.
                    int iUSBSerialPortsFound = 0;
                    int iOtherSerialPortsFound = 0;
                    // This default is used only if a cu.usbserial- entry is found at index 0,
                    // which does not happen in ls -al output because of the leading permission
                    // columns.
                    string strLastUSBSerialPort = "0001";

                    //Mac OS
                    //Device Path for RF-Explorer USB: /dev/cu.usbserial-0001 VID:PID=10C4:EA60
                    using var process = Process.Start(new ProcessStartInfo
                    {
                        FileName = "ls",
                        Arguments = "-al /dev",
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                    });

                    // Output is read until EOF before WaitForExit, so a full redirect pipe cannot
                    // block the child while this thread waits on it.
                    while (null != process && !process.StandardOutput.EndOfStream)
                    {
                        string? strData = process.StandardOutput.ReadLine();

                        if (null != strData && strData.Contains("cu.usbserial-"))
                        {
                            iUSBSerialPortsFound++;
                            int iPosPortName = strData.IndexOf("cu.usbserial-");
                            // The first matching device ends the scan, so only one port is
                            // returned when several are present.
                            if (0 < iPosPortName)
                            {
                                // 13 is the length of "cu.usbserial-", so for a line ending in
                                // "cu.usbserial-0001" this takes "0001".
                                strLastUSBSerialPort = strData.Substring(iPosPortName + 13);
                                break;
                            }
                        }
                        else if (null != strData && strData.Contains("cu.SLAB_USBtoUART"))
                        {
                            //Initially we used to have to rename Silicon Lab USB to Serial device named from
                            // cu.SLAB_USBtoUART to cu.usbserial-xxxx. Now with newer versiosn this renaming is not required
                            // but we keep here the detection just in case
                            iOtherSerialPortsFound++;
                        }
                    }

                    // The output left after an early break is drained, so ls can exit.
                    if (null != process)
                    {
                        process.StandardOutput.ReadToEnd();
                        process.WaitForExit();
                    }

                    if (0 < iUSBSerialPortsFound)
                    {
                        strPortName = $"/dev/cu.usbserial-{strLastUSBSerialPort}";
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, such as ls not being startable, is logged and reported as not
                // found.
                Support.MyException(Support.__FILE__(), Support.__LINE__(), e.Message);
                return false;
            }



            //nothing found here
            return false;
        }

        /// <summary>
        /// Checks if Silicon Labs serial drivers are installed for Windows (7 to 11) or MAC OSX.
        /// </summary>
        /// <param name="strDriverName">Output parameter for the driver name.</param>
        /// <returns>True if drivers are installed, otherwise false.</returns>
        public static bool CheckInstalledSerialDrivers(ref string strDriverName)
        {
            // The method returns true on the first device that has both a FriendlyName and a
            // Device Parameters subkey.
            try
            {
                //this varies for Windows and MAC OSX
                int DRIVER_FOUND = 0;
                // Reports whether a driver is installed, which is separate from whether a port is
                // live. It returns true as soon as one device or dext entry is found.
                var osType = GetOperatingSystemType();
                if (OperatingSystemType.WinNT == osType)
                {
                    // Windows Current Control Set
                    string strKeyPair = "SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_10C4&PID_EA60";

                    // Open Silicon Labs registry entry
                    // Open the subkey for Silicon Labs devices
                    using RegistryKey SiliconLabsSubKey = Registry.LocalMachine.OpenSubKey(
                        strKeyPair,
                        RegistryKeyPermissionCheck.ReadSubTree,
                        RegistryRights.EnumerateSubKeys | RegistryRights.QueryValues);

                    // With no enumerated devices under this VID/PID, the method falls through to
                    // return false.
                    if (null != SiliconLabsSubKey)
                    {
                        // For each device key found, look for its friendly name and port name
                        foreach (string DeviceKeyName in SiliconLabsSubKey.GetSubKeyNames())
                        {
                            // A read failure on any one device subkey ends the whole search with
                            // false, instead of skipping that device and trying the next.
                            try
                            {
                                using RegistryKey? SilDeviceKey = SiliconLabsSubKey.OpenSubKey(
                                    DeviceKeyName,
                                    RegistryKeyPermissionCheck.ReadSubTree,
                                    RegistryRights.EnumerateSubKeys | RegistryRights.QueryValues);

                                if (null != SilDeviceKey)
                                {
                                    var obj = SilDeviceKey.GetValue("FriendlyName");

                                    if (obj != null)
                                    {
                                        using RegistryKey? SilDeviceParam = SilDeviceKey.OpenSubKey(
                                            "Device Parameters",
                                            RegistryKeyPermissionCheck.ReadSubTree,
                                            RegistryRights.QueryValues);

                                        if (null != SilDeviceParam)
                                        {
                                            // GetValue returns null when PortName is absent.
                                            string PortName = SilDeviceParam.GetValue("PortName")?.ToString();
                                            strDriverName = obj.ToString();
                                            return true;
                                        }
                                    }
                                }
                            }
                            catch (System.Security.SecurityException e)
                            {
                                // The user does not have the permissions required to read from the registry key.
                                Support.MyException(Support.__FILE__(), Support.__LINE__(), e.Message);
                                return false;
                            }
                            catch (Exception e)
                            {
                                // Could not find device name in registry.
                                Support.MyException(Support.__FILE__(), Support.__LINE__(), e.Message);
                                return false;
                            }
                        } // for each registry subkey
                    }
                } // if good operation system
                else if (OperatingSystemType.OSX == osType)
                {
                    //Mac OS
                    //See if the new DriverKit extension for Mac has been registered
                    using var process = Process.Start(new ProcessStartInfo
                    {
                        FileName = "ls",
                        Arguments = "-l /System/Library/DriverExtensions",
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                    });
                    // The whole listing is drained before WaitForExit so the child cannot stall on
                    // a full pipe.
                    while (null != process && !process.StandardOutput.EndOfStream)
                    {
                        string? strData = process.StandardOutput.ReadLine();

                        if (null != strData && strData.Contains("com.apple.DriverKit-AppleUSBSLCOM.dext"))
                        {
                            DRIVER_FOUND++;
                        }
                    }

                    if (null != process)
                        process.WaitForExit();

                    // The dext name is reported whenever it appears in the listing, whether or not
                    // a device is attached.
                    if (0 < DRIVER_FOUND)
                    {
                        strDriverName = "com.apple.DriverKit-AppleUSBSLCOM.dext";
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), e.Message);
                return false;
            }



            //nothing found here
            return false;
        }

        /// <summary>
        /// Gets the port name for macOS using ioreg command.
        /// </summary>
        /// <param name="strPortName">Output parameter for the port name.</param>
        /// <returns>True if port name is found, otherwise false.</returns>
        public static bool MacOS_GetPortName(ref string strPortName)
        {
            // Builds the device path from the AppleUSBSLCOM ioreg entry. This path is used for the
            // macOS DriverKit driver, which does not use the cu.usbserial name.
            try
            {
                string strIORegBaseName = "";
                string strIORegSuffix = "";
                // For a line like "IOTTYBaseName" = "x", splitting on = and " gives 6 pieces, and
                // index 4 is the value x.
                char[] splitChars = new char[] { '=', '"' };

                //this varies for Windows and MAC OSX
                var osType = GetOperatingSystemType();

                //Mac OS
                if (OperatingSystemType.OSX == osType)
                {

                    // ioreg -r -c prints only the subtrees rooted at objects of class
                    // AppleUSBSLCOM.
                    using var process = Process.Start(new ProcessStartInfo
                    {
                        FileName = "ioreg",
                        Arguments = "-rc AppleUSBSLCOM",
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                    });

                    while (null != process && !process.StandardOutput.EndOfStream)
                    {
                        string? strData = process.StandardOutput.ReadLine();

                        //this line yelds the cu.SLAB_USBtoUART or cu.usbserial
                        if (null != strData && strData.Contains("IOTTYBaseName"))
                        {
                            string[] strArr = strData.Split(splitChars);
                            // Lines that do not split into exactly 6 pieces are ignored, and the
                            // previous value is kept.
                            if (6 == strArr.Length)
                            {
                                strIORegBaseName = strArr[4];
                                // The result of Trim is discarded, so the value keeps any
                                // surrounding spaces.
                                strIORegBaseName.Trim();
                            }
                        }
                        else if (null != strData && strData.Contains("IOTTYSuffix"))
                        {
                            string[] strArr = strData.Split(splitChars);
                            if (6 == strArr.Length)
                            {
                                strIORegSuffix = strArr[4];
                                strIORegSuffix.Trim();
                            }
                        }
                    }

                    // Output is drained before waiting for the process to exit.
                    if (null != process)
                        process.WaitForExit();

                    // Both parts must have at least 2 characters, so an empty or 1-character value
                    // from a missing or odd line gives false.
                    if (strIORegBaseName.Length < 2 || strIORegSuffix.Length < 2)
                        return false;

                    //special handling for RF Explorer that has weird invalid dashes /dev/cu,500-06e-5670
                    //Older verions of SiLabs Driver needed a port rename from cu.SLAB_USBtoUART to cu.usbserial-XXXX
                    //newer versions such as the one we try to support here are software based controlled and does not
                    //use that other name
                    strPortName = $"/dev/cu.{strIORegBaseName}-{strIORegSuffix}";

                    return true;
                }
            }
            catch (Exception e)
            {
                Support.MyException(Support.__FILE__(), Support.__LINE__(), e.Message);
                return false;
            }

            //nothing found here
            return false;
        }

    }
}
