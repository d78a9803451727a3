using System;
using System.Reflection;
using braraVia.AutoCAD;

namespace braraVia
{
    internal class ScAssembly
    {
        public static void DllRegister(Assembly oAssembly)
        {
            Attribute descriptionAttribute =
                Attribute.GetCustomAttribute(oAssembly, typeof(System.Reflection.AssemblyDescriptionAttribute));
            string strKeyName = AcadApp.AcadKey + "\\Applications\\" + oAssembly.GetName().Name;

            string strDescription = ((AssemblyDescriptionAttribute)descriptionAttribute).Description;

            Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.CurrentUser;
            Microsoft.Win32.RegistryKey hkXXX = hklm.OpenSubKey(strKeyName, true);

            if (hkXXX == null)
                hkXXX = hklm.CreateSubKey(strKeyName);
            hkXXX.SetValue("Description", strDescription, Microsoft.Win32.RegistryValueKind.String);
            hkXXX.SetValue("LOADER", oAssembly.Location);
            hkXXX.SetValue("LOADCTRLS", 2, Microsoft.Win32.RegistryValueKind.DWord);
            hkXXX.SetValue("MANAGED", 1, Microsoft.Win32.RegistryValueKind.DWord);
            hkXXX.Close();
        }

        public static void DllUnRegister(Assembly oAssembly)
        {
            Microsoft.Win32.RegistryKey hklm = Microsoft.Win32.Registry.CurrentUser;
            string strAcadRegKey = AcadApp.AcadKey;
            string strApp = oAssembly.GetName().Name;
            Microsoft.Win32.RegistryKey acadKey = hklm.OpenSubKey(strAcadRegKey + "\\Applications\\" + strApp);
            if (acadKey != null)
            {
                acadKey.Close();
                acadKey = hklm.OpenSubKey(strAcadRegKey + "\\Applications", true);
                try
                {
                    acadKey.DeleteSubKey(strApp);
                }
                catch { }
                acadKey.Close();
            }
        }
    }
}
