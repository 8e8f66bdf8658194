/*
 * Looks up label strings through one static ResourceManager for the "ExpBuilder.StringTable"
 * resources of the executing assembly, shared by every caller.
 */
using System.Reflection;
using System.Resources;

namespace ExpBuilder
{
  public class StringTable
  {

    public static string Get(string strLabel)
    {
      return _xrm.GetString(strLabel);
    }
    // Empty constructor
    public StringTable()
    {
    }


    private static ResourceManager _xrm = new ResourceManager ("ExpBuilder.StringTable", Assembly.GetExecutingAssembly ());

  }
}
