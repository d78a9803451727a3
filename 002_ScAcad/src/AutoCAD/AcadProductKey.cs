/*
 * Supplies two fixed module file names and reads the host's registry product root key anew on each
 * access.
 */
using System;

namespace braraVia.AutoCAD
{
  using Autodesk.AutoCAD.DatabaseServices;

  internal static class AcadProductKey
  {
    public const string Core = "acad.exe";
    public const string AcDb = "AcDb18.dll";
    public static String Get => HostApplicationServices.Current.RegistryProductRootKey;
  }
}
