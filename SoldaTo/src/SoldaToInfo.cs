using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace SoldaTo
{
  /// <summary>
  /// Grasshopper loads this as the assembly description; Name, Icon, Description, author fields and
  /// Id are what the host reads for the plug-in.
  /// </summary>
  public class SoldaToInfo : GH_AssemblyInfo
  {
    public override string Name
    {
      get
      {
        return "SoldaTo";
      }
    }
    public override Bitmap Icon
    {
      get
      {
        //Return a 24x24 pixel bitmap to represent this GHA library.
        return null;
      }
    }
    public override string Description
    {
      get
      {
        //Return a short string describing the purpose of this GHA library.
        return "";
      }
    }
    public override Guid Id
    {
      get
      {
        // Id identifies this assembly to Grasshopper, so it must stay the same across builds.
        return new Guid("8FBD70E6-B468-44B8-9D19-708BBD566CCA");
      }
    }

    public override string AuthorName
    {
      get
      {
        //Return a string identifying you or your company.
        return "";
      }
    }
    public override string AuthorContact
    {
      get
      {
        //Return a string representing your preferred contact details.
        return "";
      }
    }
  }
}
