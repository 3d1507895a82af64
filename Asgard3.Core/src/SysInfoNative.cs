using System;
using System.Runtime.InteropServices;

namespace Asgard3.Core
{
    /// <summary>
    /// Win32 MEMORYSTATUS, filled by GlobalMemoryStatus; MemoryLoad is the percentage in use.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MemoryStatus
    {
        public uint Length;
        public uint MemoryLoad;
        public UIntPtr TotalPhys;
        public UIntPtr AvailPhys;
        public UIntPtr TotalPageFile;
        public UIntPtr AvailPageFile;
        public UIntPtr TotalVirtual;
        public UIntPtr AvailVirtual;
    }

    /// <summary>
    /// Win32 DISPLAY_DEVICE (ANSI) for EnumDisplayDevices; cb must be set to its size first.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DISPLAY_DEVICE
    {
        public int cb;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceString;
        public int StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceKey;
    }
}
