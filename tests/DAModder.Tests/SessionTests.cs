/*
 * Tests backup, restore, delete and pack against a fake game folder, and reads the resulting
 * archives under Start.Backups. Each game file's content is its own backslash relative path, so a
 * restored file can be checked by its text.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace DAModder.Tests
{
    public class SessionTests
    {
        public SessionTests()
        {
            Start.Reset();
            foreach (String file in new[] { @"Settings\AddIns.xml", @"Settings\DragonAge.ini",
                @"Characters\Hero\Profile\Slot_1\save.das", @"Characters\Hero\Profile\Slot_2\save.das",
                @"Characters\Hero\Profile\Slot_10\save.das", @"Characters\Ann\Profile\Slot_4\save.das",
                @"AddIns\my_mod\Manifest.xml", @"AddIns\my_mod\core\a.erf", @"AddIns\my_mod\assets\t.dds",
                @"AddIns\dao_prc_promo_c2\module\m.erf", @"packages\core\override\foo\o.erf" })
                Start.Write(Path.Combine(Start.Game, file.Replace('\\', Path.DirectorySeparatorChar)), file);
        }

        /// <summary>
        /// Returns the entry names of Backup.&lt;name&gt;, sorted with the default string comparer,
        /// which is why core sorts before Manifest and Slot_10 before Slot_2.
        /// </summary>
        static String[] Archived(String name)
        {
            using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(Start.Backups, "Backup." + name)))
                return archive.Entries.Select(entry => entry.FullName).OrderBy(entry => entry).ToArray();
        }

        [Fact]
        public void BackupKeepsTheChosenPartsAndTheNewestSaves()
        {
            // limit=2 keeps Hero's two newest saves, Slot_2 and Slot_10, which were written after
            // Slot_1, and Ann's single save stays. Without bioware and assets, dao_prc_promo_c2
            // and my_mod's assets are left out, while mods also takes packages\core\override.
            Start.Run("backup", "test", "settings", "games", "limit=2", "mods");

            Assert.Equal(new[] { "AddIns/my_mod/core/a.erf", "AddIns/my_mod/Manifest.xml",
                "Characters/Ann/Profile/Slot_4/save.das", "Characters/Hero/Profile/Slot_10/save.das",
                "Characters/Hero/Profile/Slot_2/save.das", "packages/core/override/foo/o.erf",
                "Settings/AddIns.xml", "Settings/DragonAge.ini" }, Archived("test"));

            // Past 100 characters each one keeps its newest save; mods back up without packages.
            for (int i = 0; i < 100; i++)
                foreach (String slot in new[] { "Slot_1", "Slot_2" })
                    Start.Write(Path.Combine(Start.Game, "Characters", "Extra" + i, "Profile", slot, "save.das"));
            Directory.Delete(Path.Combine(Start.Game, "packages"), true);
            Start.Run("backup", "many", "games", "limit=1", "mods");

            String[] many = Archived("many");
            // Hero, Ann and the 100 Extra characters give 102 saves, one each; every Extra
            // character wrote Slot_2 after Slot_1, so no Slot_1 save survives.
            Assert.Equal(102, many.Count(entry => entry.StartsWith("Characters/")));
            Assert.DoesNotContain(many, entry => entry.EndsWith("Slot_1/save.das"));
            Assert.Contains("AddIns/my_mod/core/a.erf", many);
        }

        [Fact]
        public void BackupPrunesBiowareModsAndAssetsUnlessAsked()
        {
            // The first argument after backup is the archive name, so bioware and assets each
            // appear once as a name and once as a part.
            Start.Run("backup", "bioware", "mods", "bioware");
            Start.Run("backup", "assets", "mods", "assets");
            Start.Run("backup", "generated", "assets");

            Assert.Contains("AddIns/dao_prc_promo_c2/module/m.erf", Archived("bioware"));
            Assert.DoesNotContain("AddIns/my_mod/assets/t.dds", Archived("bioware"));
            Assert.Contains("AddIns/my_mod/assets/t.dds", Archived("assets"));
            // assets alone still archives my_mod's manifest beside its assets, but none of its
            // other files.
            Assert.Equal(new[] { "AddIns/my_mod/assets/t.dds", "AddIns/my_mod/Manifest.xml" }, Archived("generated"));
        }

        [Fact]
        public void AutomaticBackupFillsFiveSlotsThenReplacesTheOldest()
        {
            for (int i = 0; i < 5; i++)
                Start.Run("backup", "auto", "settings");
            Assert.Equal(5, Directory.GetFiles(Start.Backups).Length);

            String oldest = Path.Combine(Start.Backups, "Backup.3");
            // After five auto runs, Backup.3 is dated far back so that it becomes the oldest
            // archive.
            File.SetLastWriteTime(oldest, new DateTime(2000, 1, 1));
            File.Delete(Path.Combine(Start.Game, "Settings", "DragonAge.ini"));
            // The sixth run rewrites Backup.3 in place instead of adding a file, and with the ini
            // deleted the new archive holds only AddIns.xml.
            Start.Run("backup", "auto", "settings");

            Assert.Equal(5, Directory.GetFiles(Start.Backups).Length);
            Assert.True(File.GetLastWriteTime(oldest) > DateTime.Now.AddHours(-1));
            Assert.Equal(new[] { "Settings/AddIns.xml" }, Archived("3"));
        }

        [Fact]
        public void RestorePutsBackChangedAndDeletedFiles()
        {
            Start.Run("backup", "before", "settings");
            String ini = Path.Combine(Start.Game, "Settings", "DragonAge.ini");
            File.WriteAllText(ini, "changed");
            File.Delete(Path.Combine(Start.Game, "Settings", "AddIns.xml"));

            // Restore rewrites the changed ini and recreates the deleted AddIns.xml; restoring a
            // name that was never backed up comes afterwards and must leave both intact.
            Start.Run("restore", "before");
            Start.Run("restore", "missing");

            Assert.Equal(@"Settings\DragonAge.ini", File.ReadAllText(ini));
            Assert.Equal(@"Settings\AddIns.xml", File.ReadAllText(Path.Combine(Start.Game, "Settings", "AddIns.xml")));
        }

        [Fact]
        public void DeleteRemovesTheArchiveAndIgnoresAMissingOne()
        {
            Start.Run("backup", "old", "settings");

            Start.Run("delete", "old");
            // The second delete finds no archive; the test only requires that the file is gone
            // afterwards.
            Start.Run("delete", "old");

            Assert.False(File.Exists(Path.Combine(Start.Backups, "Backup.old")));
        }

        [Fact]
        public void PackZipsTheFolder()
        {
            String archive = Path.Combine(Start.Work, "settings.zip");

            Start.Run("pack", Path.Combine(Start.Game, "Settings"), archive);

            // Entries are relative to the packed folder, with no Settings prefix.
            using (ZipArchive zip = ZipFile.OpenRead(archive))
                Assert.Equal(new[] { "AddIns.xml", "DragonAge.ini" }, zip.Entries.Select(entry => entry.FullName).OrderBy(entry => entry));
        }
    }
}
