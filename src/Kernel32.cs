/*
 * Wraps Win32 calls that report total physical memory and whether the process runs natively or
 * under x64 emulation on an Arm64 host.
 */
using System;
using System.Runtime.InteropServices;
using Types = WindowsLegacyApi.Internal.Types;    
using static WindowsLegacyApi.Internal.Kernel32;

namespace WindowsLegacyApi;

public static class Kernel32
{
    public static long GetDevicePhysicalMemoryMb()
    {
        // GlobalMemoryStatusEx requires dwLength to hold the structure size before the call.
        var memStatus = new Types.MemStatusEx
        {
            dwLength = (uint)Marshal.SizeOf(typeof(Types.MemStatusEx))
        };

        GlobalMemoryStatusEx(ref memStatus);
        // Bytes to megabytes, rounded: 17179869184 bytes gives 16384.
        return (long)Math.Round(memStatus.ullTotalPhys/(1024.0 * 1024.0));
    }

    public static string GetWaRunningArchitecture()
    {
        switch (RuntimeInformation.ProcessArchitecture)
        {
            case Architecture.X64:
            // An x64 process on an Arm64 OS is running under emulation.
            if (Kernel32.IsArm64OS())
            {
                return "EmulatedX64";
            }
            else
            {
                return "NativeX64";
            }
            case Architecture.Arm64:
                return "NativeArm64";
            default:
                try
                {
                    return $"Unknown ({RuntimeInformation.OSArchitecture}, {RuntimeInformation.ProcessArchitecture})";
                }
                catch
                {
                    return "Unknown";
                }
        }
    }

    public static bool IsArm64OS()
    {
        // IsWow64Process2 reports the host machine type in nativeMachine whatever the process
        // architecture; a failed call is reported as Arm64.
        if (!IsWow64Process2(GetCurrentProcess(), out ushort _, out ushort nativeMachine))
        {
            return true;
        }
        const int IMAGE_FILE_MACHINE_ARM64 = 0xAA64;
        return nativeMachine == IMAGE_FILE_MACHINE_ARM64;
    }
}
