using System;

namespace PrivaVia.Windows.ProcessUtility
{
    /// <summary>
    /// Access rights of a Windows desktop object.
    /// </summary>
    [Flags]
    public enum DesktopRights
    {
        ReadObjects = 0x1,
        CreateWindow = 0x2,
        CreateMeny = 0x4,
        HookControl = 0x8,
        JournalRecord = 0x10,
        JournalPlayback = 0x20,
        Enumerate = 0x40,
        WriteObjects = 0x80,
        SwitchDesktop = 0x100,
        Delete = 0x10000,
        ReadControl = 0x20000,
        WriteDac = 0x40000,
        WriteOwner = 0x80000,
        AllAccess = 0xF01FF
    }
}
