/*
 * Runs the details command against a mod folder, its manifest, a folder that is not a mod, and
 * installed mod UIDs, and checks the printed fields. The constructor resets the shared test area
 * before each test, since xUnit makes a new instance for each test.
 */
using System;
using System.IO;
using Xunit;

namespace DAModder.Tests
{
    public class DetailsTests
    {
        public DetailsTests()
        {
            Start.Reset();
        }

        [Fact]
        public void DetailsOfAModFolderListTheManifestAndContents()
        {
            String mod = Path.Combine(Start.Work, "My Mod");
            Start.Write(Path.Combine(mod, "damodder", "Manifest.xml"), Start.Manifest("my_mod", "My Mod"));
            Start.Write(Path.Combine(mod, "damodder", "Contents", "AddIns", "my_mod", "core", "a.erf"));
            Start.Write(Path.Combine(mod, "damodder", "Contents", "AddIns", "my_mod", "readme.txt"), "Read this first");

            String output = Start.Run("details", mod);

            Assert.Contains("UID: my_mod", output);
            Assert.Contains("Name: My Mod", output);
            Assert.Contains("Type: AddIn", output);
            Assert.Contains("Version: 1.2", output);
            // Folder and file entries are printed relative to the damodder Contents folder, with
            // forward slashes and a leading slash.
            Assert.Contains("Folder: /AddIns/my_mod/core", output);
            Assert.Contains("File: /AddIns/my_mod/core/a.erf", output);
            Assert.Contains("Read this first", output);

            Assert.Contains("UID: my_mod", Start.Run("details", Path.Combine(mod, "damodder", "Manifest.xml")));
            // Start.Work is not a mod folder itself, so the load error is printed as an Error
            // line.
            Assert.Contains("Error: Could not read mod details from", Start.Run("details", Start.Work));
        }

        [Fact]
        public void DetailsOfAnInstalledModComeFromTheGameSettings()
        {
            String settings = Path.Combine(Start.Game, "Settings");
            Start.Write(Path.Combine(settings, "AddIns.xml"), Start.Manifest("listed_mod", "Listed Mod"));
            // A UID listed in AddIns.xml reads as an AddIn, while one in DAModder.xml keeps the
            // CoreOverrideAddIn type given in its manifest.
            Start.Write(Path.Combine(settings, "DAModder.xml"), Start.Manifest("override_mod", "Override Mod", "CoreOverrideAddIn"));
            // The readme is found under AddIns\<uid> despite its upper-case name, and the override
            // mod's changelog is found under packages\core\override\<uid>.
            Start.Write(Path.Combine(Start.Game, "AddIns", "listed_mod", "README.txt"), "Listed readme");
            Start.Write(Path.Combine(Start.Game, "packages", "core", "override", "override_mod", "changelog.txt"), "Override changes");

            String listed = Start.Run("details", "listed_mod");
            String overriding = Start.Run("details", "override_mod");

            Assert.Contains("Name: Listed Mod", listed);
            Assert.Contains("Type: AddIn", listed);
            Assert.Contains("Listed readme", listed);
            Assert.Contains("Name: Override Mod", overriding);
            Assert.Contains("Type: CoreOverrideAddIn", overriding);
            Assert.Contains("Override changes", overriding);
            Assert.DoesNotContain("Error", listed + overriding);
        }
    }
}
