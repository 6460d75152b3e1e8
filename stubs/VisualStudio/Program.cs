// Stand-in for the IDE's executable: opens the stand-in IDE with the files and the theme given on the command line.
using System;
using System.Windows.Forms;

namespace VisualStudioStandIn
{
    /// <summary>
    /// The IDE's entry point.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Usage: VisualStudio.exe [--theme Blue|Dark|Light|theme-guid] [--autorecover seconds] [--backups folder] files...
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            string theme = "Light";
            int autoRecover = 0;
            string backups = null;
            var files = new System.Collections.Generic.List<string>();
            for(int i = 0; i < args.Length; i++)
            {
                switch(args[i])
                {
                    case "--theme":
                        theme = args[++i];
                        break;
                    case "--autorecover":
                        autoRecover = int.Parse(args[++i]);
                        break;
                    case "--backups":
                        backups = args[++i];
                        break;
                    default:
                        files.Add(args[i]);
                        break;
                }
            }
            var ide = new IdeWindow(ThemeId(theme)) { AutoRecoverSeconds = autoRecover };
            ide.BackupFolder = backups ?? ide.BackupFolder;
            ide.Shown += (sender, e) => files.ForEach(f => ide.OpenDocument(f));
            Application.Run(ide);
        }

        /// <summary>
        /// Gets the IDE's id of a theme given by name (Blue, Dark, Light) or by id.
        /// </summary>
        public static Guid ThemeId(string theme)
        {
            switch(theme.ToLowerInvariant())
            {
                case "blue":
                    return new Guid("a4d6a176-b948-4b29-8c66-53c97a1ed7d0");
                case "dark":
                    return new Guid("1ded0138-47ce-435e-84ef-9ec1f439b749");
                case "light":
                    return new Guid("de3dbbcd-f642-433c-8353-8f1df4370aba");
                default:
                    return new Guid(theme);
            }
        }
    }
}
