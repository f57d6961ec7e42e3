/*
 * Stages .dazip packages, zips and folders through the stage command and inspects Start.Staged,
 * the staging folder. Zips with a loose manifest or loose files, and plain folders, become core
 * override packages under Contents\packages\core\override\<uid>. Loose files ask for details
 * through NonCompatibleMod, and a UID with .. segments is refused with the Error dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DAModder.Tests
{
    public class StageTests
    {
        public StageTests()
        {
            Start.Reset();
        }

        static String Dazip(String uid)
        {
            // A new GUID per call keeps the package folders apart, while the archive is always
            // written as MyMod.dazip in Start.Work, so callers move it before building another.
            String package = Path.Combine(Start.Work, "package-" + Guid.NewGuid());
            Start.Write(Path.Combine(package, "Manifest.xml"), Start.Manifest(uid, "My Mod"));
            Start.Write(Path.Combine(package, "Contents", "AddIns", "my_mod", "core", "a.erf"));
            return Start.Zip(package, Path.Combine(Start.Work, "MyMod.dazip"));
        }

        static String Staged(params String[] parts)
        {
            return Path.Combine(Start.Staged, Path.Combine(parts));
        }

        [Fact]
        public void StageDazipExtractsThePackage()
        {
            // A .dazip is extracted as-is, so its Manifest.xml and Contents land at the staging
            // root.
            String output = Start.Run("stage", Dazip("my_mod"));

            Assert.Contains("Staged: my_mod", output);
            Assert.True(File.Exists(Staged("Manifest.xml")));
            Assert.True(File.Exists(Staged("Contents", "AddIns", "my_mod", "core", "a.erf")));
        }

        [Fact]
        public void StageZipHoldingADazipCopiesItsReadmeBesideTheAddIn()
        {
            String zip = Path.Combine(Start.Work, "zip");
            Directory.CreateDirectory(zip);
            // The upper-case DAZIP extension inside the zip is still recognised as a package.
            File.Move(Dazip("my_mod"), Path.Combine(zip, "MyMod.DAZIP"));
            Start.Write(Path.Combine(zip, "ReadMe.txt"), "Read this first");

            String output = Start.Run("stage", Start.Zip(zip, Path.Combine(Start.Work, "MyMod.zip")));

            Assert.Contains("Staged: my_mod", output);
            Assert.True(File.Exists(Staged("Contents", "AddIns", "my_mod", "core", "a.erf")));
            // The zip's readme keeps its name and lands beside the add-in it belongs to.
            Assert.Equal("Read this first", File.ReadAllText(Staged("Contents", "AddIns", "my_mod", "ReadMe.txt")));
        }

        [Fact]
        public void StageZipWithALooseManifestMakesAnOverridePackage()
        {
            String zip = Path.Combine(Start.Work, "zip");
            Start.Write(Path.Combine(zip, "Manifest.xml"), Start.Manifest("my_mod", "My Mod"));
            Start.Write(Path.Combine(zip, "b.erf"));
            Start.Write(Path.Combine(zip, "textures", "c.dds"));

            String output = Start.Run("stage", Start.Zip(zip, Path.Combine(Start.Work, "Loose.zip")));

            Assert.Contains("Staged: my_mod", output);
            // Files in subfolders such as textures are flattened into the one override folder, and
            // the manifest is rewritten as CoreOverrideAddIn with its title kept.
            String[] copied = Directory.GetFiles(Staged("Contents", "packages", "core", "override", "my_mod"));
            Assert.Equal(new[] { "b.erf", "c.dds" }, Array.ConvertAll(copied, Path.GetFileName).OrderBy(name => name));
            String manifest = File.ReadAllText(Staged("Manifest.xml"));
            Assert.Contains("Type=\"CoreOverrideAddIn\"", manifest);
            Assert.Contains("<Title DefaultText=\"My Mod\" />", manifest);
        }

        [Fact]
        public void StageZipOfLooseFilesAsksForTheDetails()
        {
            String zip = Path.Combine(Start.Work, "zip");
            Start.Write(Path.Combine(zip, "b.erf"));
            String archive = Start.Zip(zip, Path.Combine(Start.Work, "My Mod.v2.ZIP"));
            String[] offered = null;

            String output;
            List<String> dialogs;
            int result = Start.Run(out output, out dialogs, form =>
            {
                NonCompatibleMod details = (NonCompatibleMod)form;
                // These are the values the dialog is preset with, read before the edit below.
                offered = new[] { details.UID, details.Name, details.Publisher, details.Version, details.URL };
                details.Publisher = "Ann";
                return DialogResult.OK;
            }, "stage", archive);

            Assert.Equal(0, result);
            // From My Mod.v2.ZIP, the extension is dropped to form the name, and spaces and dots
            // become underscores to form the UID; the other fields start as Unknown.
            Assert.Equal(new[] { "My_Mod_v2", "My Mod.v2", "Unknown", "Unknown", "Unknown" }, offered);
            Assert.Contains("Staged: My_Mod_v2", output);
            Assert.True(File.Exists(Staged("Contents", "packages", "core", "override", "My_Mod_v2", "b.erf")));
            // The publisher typed into the dialog is written to the staged manifest.
            Assert.Contains("<Publisher DefaultText=\"Ann\" />", File.ReadAllText(Staged("Manifest.xml")));
        }

        [Fact]
        public void StageZipStagesNothingWhenCancelledOrWithTwoTopFolders()
        {
            String loose = Path.Combine(Start.Work, "loose");
            Start.Write(Path.Combine(loose, "b.erf"));
            String twoFolders = Path.Combine(Start.Work, "two");
            Start.Write(Path.Combine(twoFolders, "Option A", "b.erf"));
            Start.Write(Path.Combine(twoFolders, "Option B", "b.erf"));

            foreach (String archive in new[] { Start.Zip(loose, Path.Combine(Start.Work, "Loose.zip")),
                Start.Zip(twoFolders, Path.Combine(Start.Work, "Options.zip")) })
            {
                String output;
                List<String> dialogs;
                // Each archive raises exactly one dialog and Cancel answers it; the command still
                // exits 0 and no staging folder is created.
                int result = Start.Run(out output, out dialogs, form => DialogResult.Cancel, "stage", archive);

                Assert.Equal(0, result);
                Assert.Single(dialogs);
                Assert.Contains("Nothing was staged.", output);
                Assert.False(Directory.Exists(Start.Staged));
            }
        }

        [Fact]
        public void StageFolderMakesAnOverridePackageWithReadmeAndChangelog()
        {
            String folder = Path.Combine(Start.Work, "readme and changelog", "Big Mod");
            Start.Write(Path.Combine(folder, "b.erf"));
            Start.Write(Path.Combine(folder, "docs", "ReadMe.md"), "Read this first");
            Start.Write(Path.Combine(folder, "Changelog.md"), "1.1: fixes");

            String output;
            List<String> dialogs;
            int result = Start.Run(out output, out dialogs, form => DialogResult.OK, "stage", folder);

            Assert.Equal(0, result);
            Assert.Contains("Staged: Big_Mod", output);
            String package = Staged("Contents", "packages", "core", "override", "Big_Mod");
            Assert.True(File.Exists(Path.Combine(package, "b.erf")));
            Assert.Equal("Read this first", File.ReadAllText(Path.Combine(package, "readme.txt")));
            Assert.Equal("1.1: fixes", File.ReadAllText(Path.Combine(package, "changelog.txt")));

            Directory.CreateDirectory(Path.Combine(Start.Work, "Staged damodder"));
            // The empty folder adds nothing, and the assertion expects Big_Mod, the UID still in
            // the staging folder from the run above.
            Assert.Contains("Staged: Big_Mod", Start.Run("stage", Path.Combine(Start.Work, "Staged damodder")));
        }

        [Fact]
        public void StageRefusesAUidThatLeavesTheStagingFolder()
        {
            String zip = Path.Combine(Start.Work, "zip");
            // The first archive carries a manifest whose UID climbs six folders; the second holds
            // a dazip with UID ..\evil and a readme that would be copied beside its add-in.
            Start.Write(Path.Combine(zip, "Manifest.xml"), Start.Manifest("..\\..\\..\\..\\..\\..\\evil", "Evil"));
            Start.Write(Path.Combine(zip, "b.erf"));
            String packaged = Path.Combine(Start.Work, "packaged");
            Directory.CreateDirectory(packaged);
            File.Move(Dazip("..\\evil"), Path.Combine(packaged, "Evil.dazip"));
            Start.Write(Path.Combine(packaged, "readme.txt"));

            foreach (String archive in new[] { Start.Zip(zip, Path.Combine(Start.Work, "Evil.zip")),
                Start.Zip(packaged, Path.Combine(Start.Work, "Packaged.zip")) })
            {
                String output;
                List<String> dialogs;
                int result = Start.Run(out output, out dialogs, form => DialogResult.Cancel, "stage", archive);

                // Exit code 1 means the refusal is thrown and goes through the error report;
                // Cancel on the Error dialog keeps the report from being sent.
                Assert.True(result == 1, output);
                Assert.Equal(new[] { "Error" }, dialogs);
                Assert.Contains("is not a valid folder name", output);
            }
            // Neither target of a UID outside the staging folder was created.
            Assert.False(Directory.Exists(Path.Combine(Start.Documents, "DAModder", "evil")));
            Assert.False(Directory.Exists(Path.Combine(Start.Staged, "Contents", "evil")));
        }
    }
}
