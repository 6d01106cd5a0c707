/*
 * Reads descriptive data out of a Windows Installer patch package on disk into properties, all
 * inside the constructor while the package is open. Standard patch tables supply the target
 * product, patch code, display name, removal flag, sequence and info link. Two optional custom
 * tables, when present, add a version string, build number, deployment date and a list of
 * versions. The package is disposed before the constructor returns, so later reads of the
 * properties do not touch the file.
 */
using System;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Deployment.WindowsInstaller.Package;
using System.Collections.Generic;

namespace QuadaRo.Patching.Package
{
    public class Info
    {
        public Info(string packagePath)
        {
            using (PatchPackage package = new PatchPackage(packagePath))
            {
                this.Path = packagePath;

                // Only the first target product code is kept; an empty list or a missing metadata
                // row makes the indexing below throw out of the constructor, since nothing here
                // catches it.
                this.TargetProductCode = new Guid(package.GetTargetProductCodes()[0]);
                this.PatchCode = new Guid(package.PatchCode);
                IList<string> stringList = package.ExecuteStringQuery("SELECT Value FROM MsiPatchMetadata WHERE Property='DisplayName'");
                this.DisplayName = stringList[0];
                IList<int> intList = package.ExecuteIntegerQuery("SELECT Value FROM MsiPatchMetadata WHERE Property='AllowRemoval'");
                // Any nonzero value counts as removable, so 1 gives true and 0 gives false.
                this.Removable = (intList[0] != 0);
                IList<string> seqList = package.ExecuteStringQuery("SELECT Sequence FROM MsiPatchSequence");
                // Only the first sequence row is read, parsed as a dotted version, so "1.2.3"
                // becomes Version 1.2.3.
                this.Sequence = new System.Version(seqList[0]);
                IList<string> urlList = package.ExecuteStringQuery("SELECT Value FROM MsiPatchMetadata WHERE Property='MoreInfoURL'");
                // A missing or malformed link leaves DescriptionURL null instead of failing the
                // whole read.
                try
                {
                    this.DescriptionURL = new Uri(urlList[0]);
                }
                catch
                {
                }

                if (package.Tables.Contains("_QuadaRo"))
                {
                    // Values are read by row position: version string, then build number, then
                    // date. A failure partway keeps the fields already set; for example, a bad
                    // date still leaves Version and RTMBuild filled.
                    try
                    {
                        IList<string> retVal = package.ExecuteStringQuery("SELECT Value FROM _QuadaRo");
                        this.Version = retVal[0];
                        this.RTMBuild = int.Parse(retVal[1]);
                        this.Deployed = DateTime.Parse(retVal[2]);
                    }
                    catch (Exception)
                    {
                        // Return empty info.
                    }
                }

                if (package.Tables.Contains("_QuadaRoCOMReg"))
                {
                    try
                    {
                        // Each row is parsed as a Version. If one fails, the list keeps the
                        // entries added before it. When the table is absent, RegisterVersions
                        // stays null.
                        IList<string> versions = package.ExecuteStringQuery("SELECT * FROM _QuadaRoCOMReg");
                        this.RegisterVersions = new List<System.Version>();
                        foreach (string versionString in versions)
                        {
                            RegisterVersions.Add(new System.Version(versionString));
                        }
                    }
                    catch (Exception)
                    {
                        // Return empty info.
                    }
                }

            }

        }

        public DateTime Deployed { get; private set; }
        public Guid TargetProductCode { get; private set; }
        public Guid PatchCode { get; private set; }
        public string DisplayName { get; private set; }
        public bool Removable { get; private set; }
        public System.Version Sequence { get; private set; }
        public Uri DescriptionURL { get; set; }
        public string Path { get; private set; }
        public int RTMBuild { get; private set; }
        public string Version { get; private set; }
        public List<System.Version> RegisterVersions { get; private set; }

        public override string ToString()
        {
            // Deployed and RegisterVersions are not part of this text, and a null DescriptionURL
            // prints as empty.
            return string.Format("Name: {0},\nPatch Code: {1},\nTarget Code: {2},\nRemovable: {3},\nSequence: {4},\nDescription URL: {5},\nPath: {6},\nRTMBuild: {7},\nVersion: {8}",
                                        this.DisplayName, this.PatchCode, this.TargetProductCode, this.Removable, this.Sequence, this.DescriptionURL, this.Path, this.RTMBuild, this.Version);
        }
    }
}
