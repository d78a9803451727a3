/*
 * Writes and removes a per-user registry entry, named after the given assembly, under the
 * Applications subkey of AcadApp.AcadKey; both methods build the same key path.
 */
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

            // If the assembly has no AssemblyDescriptionAttribute, the cast yields null and
            // reading Description throws before any registry key is touched.
            string strDescription = ((AssemblyDescriptionAttribute)descriptionAttribute).Description;

            Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
            // Opened writable so a repeat registration overwrites the existing values; a missing
            // key is created instead.
            Microsoft.Win32.RegistryKey hkApp = hkcu.OpenSubKey(strKeyName, true);

            if (hkApp == null)
                hkApp = hkcu.CreateSubKey(strKeyName);
            hkApp.SetValue("Description", strDescription, Microsoft.Win32.RegistryValueKind.String);
            hkApp.SetValue("LOADER", oAssembly.Location);
            hkApp.SetValue("LOADCTRLS", 2, Microsoft.Win32.RegistryValueKind.DWord);
            hkApp.SetValue("MANAGED", 1, Microsoft.Win32.RegistryValueKind.DWord);
            hkApp.Close();
        }

        public static void DllUnRegister(Assembly oAssembly)
        {
            Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser;
            string strAcadRegKey = AcadApp.AcadKey;
            string strApp = oAssembly.GetName().Name;
            Microsoft.Win32.RegistryKey acadKey = hkcu.OpenSubKey(strAcadRegKey + "\\Applications\\" + strApp);
            if (acadKey != null)
            {
                // The first open is read-only and only tests existence; the parent is reopened
                // writable because DeleteSubKey needs write access on it.
                acadKey.Close();
                acadKey = hkcu.OpenSubKey(strAcadRegKey + "\\Applications", true);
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
