using System;
using WindowsLegacyApi;

Console.WriteLine($"Physical memory: {Kernel32.GetDevicePhysicalMemoryMb()} MB");
Console.WriteLine($"Architecture: {Kernel32.GetWaRunningArchitecture()}");
