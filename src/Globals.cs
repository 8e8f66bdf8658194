/*
 * Wraps clipboard writes and reads in retry loops, so that an exception from the clipboard is
 * swallowed and the call is tried again after a growing pause. Shorter overloads pass default
 * arguments: bCopy false and five attempts. A write that keeps failing gives up silently, and a
 * read that keeps failing returns null.
 */
using System.Threading;
using System.Windows.Forms;


namespace ExpBuilder
{
  public class Globals
  {

    public static void SafeSetClipboardObject(object xobj)
    {
      SafeSetClipboardObject(xobj, false);
    }

    public static void SafeSetClipboardObject(object xobj, bool bCopy)
    {
      SafeSetClipboardObject(xobj, bCopy, 5);
    }


    public static void SafeSetClipboardObject(object xobj, bool bCopy, int nRetries)
    {
      // Each failed attempt sleeps 100 × nIndex ms, so the first retry comes at once; with five
      // attempts the pauses are 0, 100, 200, 300 and 400 ms. A value of zero or less for nRetries
      // skips the call entirely.
      for (int nIndex = 0; nIndex < nRetries; nIndex++)
      {
        try
        {
          Clipboard.SetDataObject(xobj, bCopy);
        }
        catch
        {
          // Error
          System.Threading.Thread.Sleep(100 * nIndex);
          continue;
        }
        break;
      }
    }

    public static IDataObject SafeGetClipboardObject()
    {
      return SafeGetClipboardObject(5);
    }

    public static IDataObject SafeGetClipboardObject(int nRetries)
    {
      IDataObject xobj = null;
      for (int nIndex = 0; nIndex < nRetries; nIndex++)
      {
        try
        {
          xobj = Clipboard.GetDataObject();
          return xobj;
        }
        catch
        {
          // Error
        }
        System.Threading.Thread.Sleep(100 * nIndex);
      }
      return null;
    }

  }
}
