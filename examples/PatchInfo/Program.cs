/*
 * Treats each argument in turn as a command: --folder prints the versioned-patches folder for the
 * product code that follows it, --logs prints the logs folder, --close-help closes help windows,
 * and any other argument is read as a patch package path whose details are printed.
 */
using System;
using QuadaRo.Patching;
using QuadaRo.Patching.Package;

namespace PatchInfo
{
    // PatchInfo [PATCH.msp] [--folder PRODUCTCODE] [--logs] [--close-help], each in turn.
    public static class Program
    {
        public static void Main(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--folder")
                {
                    // The pre-increment consumes the product code, so the loop's own increment
                    // then moves past it.
                    Console.WriteLine(Utility.GetPatchInstallFolder(args[++i]) ?? "No versioned-patches folder for " + args[i]);
                }
                else if (args[i] == "--logs")
                {
                    Console.WriteLine(Utility.GetLogsFolder());
                }
                else if (args[i] == "--close-help")
                {
                    PlatformInterop.CloseTSHelpWindows();
                }
                else
                {
                    Info info = new Info(args[i]);
                    Console.WriteLine(info);
                    if (info.RegisterVersions != null)
                    {
                        Console.WriteLine("Register Versions: " + string.Join(", ", info.RegisterVersions));
                    }
                }
            }
        }
    }
}
