/*
 * Resolves two folders and caches them in static fields. The first is the versioned patch folder
 * for each product, taken from the installed product's directory table and placed under roaming
 * application data. The second is a Logs folder beside the program folder. Each lookup fills its
 * cache on success and returns the cached value afterwards. Failures are swallowed, giving null
 * for patches and the current directory for logs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Package;

namespace QuadaRo.Patching.Package
{
    public static class Utility
    {
        private static Dictionary<string, string> pathsforPatches = null;
        private static string pathforLogs = null;

        public static string GetPatchInstallFolder(string productCode)
        {
            if (Utility.pathsforPatches == null || !Utility.pathsforPatches.ContainsKey(productCode))
            {
                try
                {
                    Utility.pathsforPatches = new Dictionary<string, string>();

                    // Silences installer UI so opening the product shows no dialogs.
                    Installer.SetInternalUI(InstallUIOptions.Silent);
                    using (Session session = Installer.OpenProduct(productCode))
                    {
                        //Getting Path for versioned patches.
                        InstallPathMap paths = InstallPathMap.BuildDirectoryPathMap(session.Database, false);
                        // The directory entry's target path is combined with roaming AppData; if
                        // that target path is absolute, Path.Combine returns it unchanged.
                        InstallPath dir = paths["TS_DATA_VERSIONED_PATCHES"];
                        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), dir.TargetPath);
                        // The folder is created on demand so callers can write into it directly.
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                        Utility.pathsforPatches.Add(productCode, path);
                    }
                }
                catch{
                }
            }
            // Reached with no entry when the lookup above failed, for example because the product
            // is not installed; callers get null.
            if (Utility.pathsforPatches == null || !Utility.pathsforPatches.ContainsKey(productCode))
            {
                return null;
            }
            return Utility.pathsforPatches[productCode];
        }

        public static string GetLogsFolder()
        {
            if (Utility.pathforLogs == null)
            {
                // Check for pathforLogs
                string appPath = AppDomain.CurrentDomain.BaseDirectory;
                // Trimming the trailing separator makes the last element the folder name:
                // "C:\App\Program\" splits into "C:", "App", "Program" and becomes "C:\App\Logs".
                string[] splitPath = (appPath.TrimEnd(Path.DirectorySeparatorChar)).Split(Path.DirectorySeparatorChar);
                if (splitPath[splitPath.Length - 1].Equals("program", StringComparison.InvariantCultureIgnoreCase))
                {
                    splitPath[splitPath.Length - 1] = "Logs";
                    Utility.pathforLogs = string.Join(new string(Path.DirectorySeparatorChar, 1), splitPath);
                    // Check if path is valid or not
                    if (!Directory.Exists(Utility.pathforLogs))
                    {
                        // Falls back to the relative current directory; because this is cached, a
                        // Logs folder created later is not picked up.
                        pathforLogs = @".\";
                    }
                }
                else
                {
                    Utility.pathforLogs = @".\";
                }
            }
            return Utility.pathforLogs;
        }

    }

}
