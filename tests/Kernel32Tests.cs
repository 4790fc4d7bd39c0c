/*
 * Checks the library's memory and architecture readings against what /proc/meminfo and the runtime
 * report for the same machine.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace WindowsLegacyApi.Tests;

public class Kernel32Tests
{
    [Fact]
    public void PhysicalMemoryIsMemTotalInMb()
    {
        var memTotal = File.ReadLines("/proc/meminfo").First(line => line.StartsWith("MemTotal:"));
        // A line such as "MemTotal: 16384000 kB" splits into tokens whose second is the size in
        // kB, and 16384000 / 1024 rounds to 16000 MB.
        var kb = long.Parse(memTotal.Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]);

        Assert.Equal((long)Math.Round(kb / 1024.0), Kernel32.GetDevicePhysicalMemoryMb());
    }

    [Fact]
    public void ArchitectureIsTheMachinesOwn()
    {
        var arm64 = RuntimeInformation.OSArchitecture == Architecture.Arm64;

        Assert.Equal(arm64, Kernel32.IsArm64OS());
        Assert.Equal(arm64 ? "NativeArm64" : "NativeX64", Kernel32.GetWaRunningArchitecture());
    }
}
