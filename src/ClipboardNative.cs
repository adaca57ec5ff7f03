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
    /// Returns false when the clipboard cannot be opened or does not take the text; the text's
    /// memory is then freed.
    /// </summary>
    public static bool CopyTextToClipboard(string text)
    {
      if (!OpenClipboard(IntPtr.Zero))
      {
        return false;
      }

      // Copies the string into global memory as UTF-16, which the CF_UNICODETEXT format expects.
      IntPtr hGlobal = Marshal.StringToHGlobalUni(text);
      bool copied = SetClipboardData(CF_UNICODETEXT, hGlobal);
      if (!copied)
      {
        Marshal.FreeHGlobal(hGlobal);
      }
      CloseClipboard();
      return copied;
    }
  }
}
