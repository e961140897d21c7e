// Stand-in for the Windows Script Host interop assembly: only the shortcut members valrarex
// calls, declared so that the cast of the shell's own COM shortcut object succeeds on Windows and
// each call reaches it through IDispatch.
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    [ComImport]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshShortcut
    {
        [DispId(0x3ed)]
        string TargetPath { get; set; }

        [DispId(0x3ee)]
        int WindowStyle { get; set; }

        [DispId(0x3ef)]
        string WorkingDirectory { get; set; }

        [DispId(0x7d1)]
        void Save();
    }
}
