/*
 * Wraps the Windows shell32 SHGetKnownFolderPath call to turn a known-folder GUID into a path
 * string. getKnownFolder passes the GUID and flag bits straight through, with a zero token for the
 * current user. It converts the returned UTF-16 string and frees the shell-allocated buffer with
 * CoTaskMem.
 */
using System;
using System.Runtime.InteropServices;

public static class KnownFolderUtility
{
  [DllImport("shell32.dll")]
  static extern int SHGetKnownFolderPath(
        [MarshalAs(UnmanagedType.LPStruct)] 
        Guid rfid, 
        uint dwFlags,
        IntPtr hToken,
        out IntPtr pszPath );

  /// <summary>
  /// A Flags enum, so values can be OR-ed together before being cast to uint for the call.
  /// </summary>
  [Flags]
  public enum KnownFolderFlag : uint
  {
    None = 0x00000000,
    CREATE = 0x00008000,
    DONT_VERFIY = 0x00004000,
    DONT_UNEXPAND = 0x00002000,
    NO_ALIAS = 0x00001000,
    INIT = 0x00000800,
    DEFAULT_PATH = 0x00000400,
    NOT_PARENT_RELATIVE = 0x00000200,
    SIMPLE_IDLIST = 0x00000100,
    ALIAS_ONLY = 0x80000000
  }

  public static readonly Guid SavedGamesGuid = new Guid("4C5C32FF-BB9D-43b0-B5B4-2D72E54EAAA4");

  public static string getKnownFolder(Guid _folderGuid, KnownFolderFlag _flags = KnownFolderFlag.None)
  {
    IntPtr ptr = new IntPtr();
    SHGetKnownFolderPath(_folderGuid, (uint)_flags, new IntPtr(0), out ptr);
    string path = Marshal.PtrToStringUni(ptr);
    // The string is copied out first, so freeing the buffer afterwards is required and leaves the
    // returned path intact.
    Marshal.FreeCoTaskMem(ptr);
    return path;
  }
}
