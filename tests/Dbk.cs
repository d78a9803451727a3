/*
 * Gives each instance a private copy of the DBK folder shipped beside the test assembly, in a temp
 * folder with a random eight-character name. It then points the product's registry DBK value there
 * after deleting the whole key, so no earlier setting carries over. The assembly attribute runs
 * tests one at a time because they all share that key.
 */
using System;
using System.IO;
using braraVia.Common;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A fresh copy of the shipped product database folder, made the product's DBK by its registry setting.
    /// </summary>
    public class Dbk : IDisposable
    {
        public readonly string Folder;

        public Dbk()
        {
            Folder = Path.Combine(Path.GetTempPath(), "sc" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(Folder);
            string strShipped = Path.Combine(Path.GetDirectoryName(typeof(Dbk).Assembly.Location), "DBK");
            foreach (string strFile in Directory.GetFiles(strShipped))
                File.Copy(strFile, Path.Combine(Folder, Path.GetFileName(strFile)));
            // Passing false keeps the delete quiet when the key does not exist yet.
            Registry.CurrentUser.DeleteSubKeyTree(ScProduct.ScRegistryKey, false);
            Registry.CurrentUser.CreateSubKey(ScProduct.ScRegistryKey).SetValue("DBK", Folder);
        }

        public string Dir(params string[] arrNames)
        {
            string strPath = Path.Combine(Folder, Path.Combine(arrNames));
            Directory.CreateDirectory(strPath);
            return strPath;
        }

        public void Append(string strTable, DataRecord oRecord)
        {
            // Each call opens and closes its own server instance and table, so nothing stays open
            // between appends. A failed instance fails the test.
            Assert.True(DBServer.CreateInstance());
            object db = DBServer.OpenDb(ScProduct.ScProductDb + strTable);
            DBServer.Append(db, oRecord);
            DBServer.Close(db);
            DBServer.DestroyInstance();
        }

        public static string Unix(string strPath)
        {
            return strPath?.Replace('\\', '/');
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(ScProduct.ScRegistryKey, false);
            Directory.Delete(Folder, true);
        }
    }
}
