using System;
using System.Runtime.InteropServices;

namespace ObbeNor
{
  public static class ClipboardNative
  {
    private const uint CF_UNICODETEXT = 13;

    [DllImport("user32.dll")]
    static extern bool OpenClipboard(IntPtr hWndNewOwner);

    [DllImport("user32.dll")]
    static extern bool CloseClipboard();

    [DllImport("user32.dll")]
    static extern bool SetClipboardData(uint uFormat, IntPtr data);

    /// <summary>
    /// Returns false only when the clipboard cannot be opened; the result of SetClipboardData is
    /// not checked.
    /// </summary>
    public static bool CopyTextToClipboard(string text)
    {
      if (!OpenClipboard(IntPtr.Zero))
      {
        return false;
      }

      // Copies the string into global memory as UTF-16, which the CF_UNICODETEXT format expects.
      IntPtr hGlobal = Marshal.StringToHGlobalUni(text);
      SetClipboardData(CF_UNICODETEXT, hGlobal);
      CloseClipboard();
      return true;
    }
  }
}
