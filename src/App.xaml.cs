using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Lornelio.Launcher
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // Gere as peças do patch — chamado pelo publish.sh, mesma regra do
            // scanner do launcher.
            if (e.Args.Length == 3 && e.Args[0] == "--chunks")
            {
                var lines = new List<string>();
                foreach (var p in Chunker.Split(e.Args[1]))
                    lines.Add(p.offset + " " + p.size + " " + p.hash);
                File.WriteAllLines(e.Args[2], lines);
                Shutdown();
                // Returning here skips the crash handler, the real migration and base.OnStartup.
                return;
            }
            // Roda a migração do atalho na pasta indicada — p/ testar sem mexer
            // no jogo instalado de verdade.
            if (e.Args.Length == 2 && e.Args[0] == "--brandtest")
            {
                BrandMigration.RunInFolder("Domínios de Velravia", e.Args[1]);
                Shutdown();
                return;
            }
            DispatcherUnhandledException += (s, a) =>
            {
                try
                {
                    File.AppendAllText(
                        Path.Combine(Path.GetTempPath(), "dalmevik.log"),
                        DateTime.Now.ToString("o") + " " + a.Exception + "\n");
                }
                catch { }
                MessageBox.Show("Algo deu errado no launcher:\n\n" + a.Exception.Message,
                    "Domínios de Velravia", MessageBoxButton.OK, MessageBoxImage.Error);
                // Marking it handled keeps the launcher running after the error.
                a.Handled = true;
            };
            BrandMigration.Run("Domínios de Velravia");
            base.OnStartup(e);
        }
    }
}
