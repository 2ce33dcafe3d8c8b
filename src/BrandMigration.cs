using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Lornelio.Launcher
{
    public static class BrandMigration
    {
        const string UninstallRoot =
            @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";

        // Roda (puladas se já aplicadas).
        public static void Run(string gameName)
        {
            // The shortcuts are recreated to point at the running executable, wherever it lives.
            string exe = Process.GetCurrentProcess().MainModule.FileName;

            // Each step is isolated: a failing shortcut rename never blocks the uninstall entry
            // update, and neither aborts the caller.
            try
            {
                RenameShortcuts(gameName, exe,
                    Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    Environment.GetFolderPath(Environment.SpecialFolder.Programs));
            }
            catch { }

            try { RenameUninstallEntry(gameName); } catch { }
        }

        /// <summary>
        /// Same shortcut logic on a single folder, without touching the registry and without
        /// catching exceptions.
        /// </summary>
        public static void RunInFolder(string gameName, string folder)
        {
            RenameShortcuts(gameName,
                Process.GetCurrentProcess().MainModule.FileName, folder);
        }

        static void RenameShortcuts(string gameName, string exe, params string[] folders)
        {
            foreach (string dir in folders)
            {
                // Special folders can resolve to an empty string; those are skipped.
                if (string.IsNullOrEmpty(dir)) continue;
                string oldLnk = Path.Combine(dir, "Lornelio.lnk");
                if (!File.Exists(oldLnk)) continue;

                // An existing new shortcut is never overwritten; the old one is still removed
                // below.
                string newLnk = Path.Combine(dir, gameName + ".lnk");
                if (!File.Exists(newLnk))
                {
                    // Recria o atalho (aponta pro novo exe) com o nome novo.
                    Type t = Type.GetTypeFromProgID("WScript.Shell");
                    // Late-bound COM through dynamic, which is why Microsoft.CSharp is referenced.
                    dynamic shell = Activator.CreateInstance(t);
                    dynamic sc = shell.CreateShortcut(newLnk);
                    sc.TargetPath = exe;
                    sc.WorkingDirectory = Path.GetDirectoryName(exe);
                    sc.IconLocation = exe + ",0";
                    sc.Description = gameName;
                    sc.Save();
                }
                // O antigo some só depois do novo existir de fato.
                if (File.Exists(newLnk)) File.Delete(oldLnk);
            }
        }

        // "Aplicativos e recursos" lê o cache do Explorer, que só atualiza com o
        // app em execução — sem isso o nome antigo ficaria ali até reiniciar.
        static void RenameUninstallEntry(string gameName)
        {
            // Only the per-user uninstall key is touched, opened writable; a missing key means
            // nothing to migrate.
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(
                UninstallRoot + "Lornelio", true))
            {
                if (k == null) return;
                // Skips the write when the name already matches, making repeated runs no-ops.
                if ((k.GetValue("DisplayName") as string) == gameName) return;
                k.SetValue("DisplayName", gameName);
                k.SetValue("Publisher", "Velravia");
            }
        }
    }
}
