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
            Assert.Contains("Folder: /AddIns/my_mod/core", output);
            Assert.Contains("File: /AddIns/my_mod/core/a.erf", output);
            Assert.Contains("Read this first", output);
        }
    }
}
