/*
 * Checks that BrandMigration moves the old brand to the game's name, both in a temporary shortcut
 * folder and in the current user's uninstall registry key. Each test creates its inputs and runs
 * the migration twice, checking that the second run changes nothing. Cleanup sits in finally
 * blocks, so a failed assertion still removes the folder or key.
 */
using System;
using System.IO;
using Lornelio.Launcher;
using Microsoft.Win32;
using Xunit;

namespace Lornelio.Launcher.Tests
{
    public class BrandMigrationTests
    {
        const string GameName = "Domínios de Velravia";

        [Fact]
        public void RunInFolder_RemovesOldShortcutAndKeepsExistingNewOne()
        {
            // A new GUID-named folder keeps each run away from existing files.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string oldLnk = Path.Combine(dir, "Lornelio.lnk");
                string newLnk = Path.Combine(dir, GameName + ".lnk");
                File.WriteAllText(oldLnk, "old");
                File.WriteAllText(newLnk, "new");

                // The existing new shortcut must survive with its own content rather than be
                // replaced by the old one.
                BrandMigration.RunInFolder(GameName, dir);

                Assert.False(File.Exists(oldLnk));
                Assert.Equal("new", File.ReadAllText(newLnk));

                // Sem Lornelio.lnk nada muda.
                BrandMigration.RunInFolder(GameName, dir);
                Assert.Equal(new[] { newLnk }, Directory.GetFiles(dir));
                Assert.Equal("new", File.ReadAllText(newLnk));
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void Run_RenamesUninstallEntryOnce()
        {
            const string key = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Lornelio";
            try
            {
                using (var k = Registry.CurrentUser.CreateSubKey(key))
                    k.SetValue("DisplayName", "Lornelio");

                // The first run must set DisplayName to the game name and Publisher to "Velravia".
                BrandMigration.Run(GameName);

                using (var k = Registry.CurrentUser.OpenSubKey(key, true))
                {
                    Assert.Equal(GameName, k.GetValue("DisplayName"));
                    Assert.Equal("Velravia", k.GetValue("Publisher"));
                    // Putting the old Publisher back lets the second run show a rewrite: if it
                    // touched the key again, Publisher would read "Velravia".
                    k.SetValue("Publisher", "Lornelio");
                }

                // Já aplicada: nada é reescrito.
                BrandMigration.Run(GameName);

                using (var k = Registry.CurrentUser.OpenSubKey(key))
                    Assert.Equal("Lornelio", k.GetValue("Publisher"));
            }
            finally { Registry.CurrentUser.DeleteSubKeyTree(key, false); }
        }
    }
}
