/*
 * Builds patch and product databases with the msibuild command, then checks that Info reads a
 * patch's summary fields, metadata and custom tables, that Utility resolves the versioned-patches
 * and logs folders, and that help windows are closed by class and title. The folder tests point
 * the code at fixtures through environment variables and AppContext data.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using QuadaRo.Patching;
using QuadaRo.Patching.Package;
using Xunit;

namespace QuadaRo.Patching.Tests
{
    // One class, so that the tests that change process-wide settings run one after another.
    public class PatchingTests
    {
        /// <summary>
        /// The first test expects this code, without braces, as the target code even though a
        /// second product follows it.
        /// </summary>
        private const string Target = "{11111111-1111-1111-1111-111111111111}";
        private const string Patch = "{33333333-3333-3333-3333-333333333333}";

        private static void Msibuild(params string[] arguments)
        {
            Process.Start("msibuild", arguments).WaitForExit();
        }

        /// <summary>
        /// Every column is CHAR(255) and part of the primary key, and each row is a literal SQL
        /// value list; "Property, Value" gives CREATE TABLE t (Property CHAR(255), Value CHAR(255)
        /// PRIMARY KEY Property, Value).
        /// </summary>
        private static void Table(string path, string table, string columns, params string[] rows)
        {
            Msibuild(path, "-q", "CREATE TABLE " + table + " (" + columns.Replace(",", " CHAR(255),") + " CHAR(255) PRIMARY KEY " + columns + ")");
            foreach (string row in rows)
            {
                Msibuild(path, "-q", "INSERT INTO " + table + " (" + columns + ") VALUES (" + row + ")");
            }
        }

        private static string MakePatch(string targets, string revision, params string[] metadata)
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "patch.msp");
            // The targets string fills the template summary field and the revision string, patch
            // code first, fills the revision-number field.
            Msibuild(path, "-s", "Patch", "QuadaRo", targets, revision);
            Table(path, "MsiPatchMetadata", "Company, Property, Value", metadata);
            Table(path, "MsiPatchSequence", "PatchFamily, ProductCode, Sequence, Attributes", "'QuadaRo', '', '9.5.1.7', '1'");
            return path;
        }

        [Fact]
        public void InfoReadsEveryPropertyOfAPatchPackage()
        {
            // Two targets and an extra GUID after the patch code check that only the first of each
            // is reported.
            string path = MakePatch(Target + ";{22222222-2222-2222-2222-222222222222}", Patch + "{44444444-4444-4444-4444-444444444444}",
                "'', 'DisplayName', 'Hotfix 7'", "'', 'AllowRemoval', '1'", "'', 'MoreInfoURL', 'http://localhost/hotfix7'");
            Table(path, "_QuadaRo", "Property, Value", "'Version', '9.5'", "'RTMBuild', '1234'", "'Deployed', '2026-05-04'");
            Table(path, "_QuadaRoCOMReg", "Version", "'9.5.0.0'", "'9.1.2.3'");

            Info info = new Info(path);

            Assert.Equal("Name: Hotfix 7,\nPatch Code: 33333333-3333-3333-3333-333333333333,\nTarget Code: 11111111-1111-1111-1111-111111111111,\nRemovable: True,\nSequence: 9.5.1.7,\n"
                + "Description URL: http://localhost/hotfix7,\nPath: " + path + ",\nRTMBuild: 1234,\nVersion: 9.5", info.ToString());
            Assert.Equal(new DateTime(2026, 5, 4), info.Deployed);
            Assert.Equal("9.5.0.0, 9.1.2.3", string.Join(", ", info.RegisterVersions));
        }

        [Fact]
        public void InfoLeavesMissingURLAndCustomTablesEmpty()
        {
            // AllowRemoval of 0, no MoreInfoURL row and no custom tables must yield false, null
            // and zero defaults.
            Info info = new Info(MakePatch(Target, Patch, "'', 'DisplayName', 'Hotfix 7'", "'', 'AllowRemoval', '0'"));

            Assert.False(info.Removable);
            Assert.Null(info.DescriptionURL);
            Assert.Null(info.Version);
            Assert.Equal(0, info.RTMBuild);
            Assert.Null(info.RegisterVersions);
        }

        [Fact]
        public void GetPatchInstallFolderCreatesTheProductsVersionedPatchesFolder()
        {
            string productCode = Guid.NewGuid().ToString("B").ToUpperInvariant();
            // The product database is named by its product code inside the MSI_PRODUCTS folder,
            // where the lookup should find it.
            string product = Path.Combine(Environment.GetEnvironmentVariable("MSI_PRODUCTS"), productCode + ".msi");
            Table(product, "Property", "Property, Value", "'ProductCode', '" + productCode + "'");
            // DefaultDir uses the short|long and target:source forms, so the expected path takes
            // the long name QuadaRo and the target name Patches.
            Table(product, "Directory", "Directory, Directory_Parent, DefaultDir", "'TARGETDIR', '', 'SourceDir'",
                "'QUADARO', 'TARGETDIR', 'QUADARO|QuadaRo'", "'TS_DATA_VERSIONED_PATCHES', 'QUADARO', 'Patches:PatchSource'");
            string applicationData = Directory.CreateTempSubdirectory().FullName;
            // .NET takes the application-data folder from XDG_CONFIG_HOME on Unix, so this roots
            // the result in a fresh temporary directory.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", applicationData);

            string folder = Utility.GetPatchInstallFolder(productCode);

            Assert.Equal(Path.Combine(applicationData, "QuadaRo", "Patches"), folder);
            Assert.True(Directory.Exists(folder));
            Assert.Null(Utility.GetPatchInstallFolder(Guid.NewGuid().ToString("B").ToUpperInvariant()));
        }

        [Fact]
        public void GetLogsFolderFindsLogsBesideTheProgramFolder()
        {
            string install = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(install, "program"));
            Directory.CreateDirectory(Path.Combine(install, "Logs"));
            // Overrides AppContext.BaseDirectory, keeping the trailing separator it normally has,
            // so Logs is found as a sibling of the program folder.
            AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", Path.Combine(install, "program") + Path.DirectorySeparatorChar);

            Assert.Equal(Path.Combine(install, "Logs"), Utility.GetLogsFolder());
        }

        private static Process Xterm(string windowClass, string title)
        {
            // Each window gets a chosen class and title and stays open for sixty seconds unless
            // closed.
            return Process.Start("xterm", new[] { "-class", windowClass, "-T", title, "-e", "sleep", "60" });
        }

        [Fact]
        public void CloseTSHelpWindowsClosesOnlyPlatformHelpWindows()
        {
            // Two windows match on both class and title, one shares only the class and one shares
            // only a title word; only the first two should close.
            Process[] windows = { Xterm("HH Parent", "QuadaRo Help"), Xterm("HH Parent", "EasyLanguage Reference"), Xterm("HH Parent", "Other Help"), Xterm("XTerm", "QuadaRo Shell") };
            try
            {
                Thread.Sleep(3000);

                PlatformInterop.CloseTSHelpWindows();

                Assert.True(windows[0].WaitForExit(10000) && windows[1].WaitForExit(10000));
                Assert.False(windows[2].HasExited || windows[3].HasExited);
            }
            finally
            {
                // Kills every window, whether or not the test closed it, so none outlives the
                // test.
                foreach (Process window in windows)
                {
                    window.Kill();
                }
            }
        }
    }
}
