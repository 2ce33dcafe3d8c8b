using System;
using System.IO;
using Lornelio.Launcher;
using Xunit;

namespace Lornelio.Launcher.Tests
{
    public class BrandMigrationTests
    {
        const string GameName = "Domínios de Velravia";

        [Fact]
        public void RunInFolder_RemovesOldShortcutAndKeepsExistingNewOne()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string oldLnk = Path.Combine(dir, "Lornelio.lnk");
                string newLnk = Path.Combine(dir, GameName + ".lnk");
                File.WriteAllText(oldLnk, "old");
                File.WriteAllText(newLnk, "new");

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
    }
}
