// Part of the StreamAudioPlayer stand-in: on Linux, a DllImport of "Sound\StreamAudioPlayer.dll"
// (the maker's Windows folder) loads the one libStreamAudioPlayer.dll.so beside the assembly, the
// library that "StreamAudioPlayer.dll" also resolves to.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal static class SoundFolderResolver
{
    [ModuleInitializer]
    internal static void Register()
    {
        if (!OperatingSystem.IsWindows())
            NativeLibrary.SetDllImportResolver(typeof(SoundFolderResolver).Assembly, (name, assembly, path) =>
                name.Contains('\\') ? NativeLibrary.Load(name.Substring(name.LastIndexOf('\\') + 1), assembly, path) : IntPtr.Zero);
    }
}
