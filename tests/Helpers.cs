using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.Win32;
using VisualStudioStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the package in the stand-in IDE with the stand-in designer, in a registry and folder of the test's own.
    /// </summary>
    public sealed class TestIde : IDisposable
    {
        public static readonly Guid CommandSet = new Guid("5b7a4a64-2f6c-4d37-9a0e-8d1f3c6e2b91");
        public static readonly string DesignerFolder = AppDomain.CurrentDomain.BaseDirectory;
        public const string Dark = "1ded0138-47ce-435e-84ef-9ec1f439b749";

        static TestIde()
        {
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ide-tests-" + Guid.NewGuid())).FullName;
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Environment.CurrentDirectory, "registry"));
        }

        /// <summary>
        /// Creates an IDE with the designer installed as version 5.7, unless other installs are given; an install
        /// with no folder leaves the designer uninstalled.
        /// </summary>
        public TestIde(string themeId = "de3dbbcd-f642-433c-8353-8f1df4370aba", params (int Minor, string Folder)[] installs)
        {
            for(int minor = 0; minor <= 20; minor++)
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Solutions Design\LLBLGen Pro v5." + minor, false);
            }
            foreach(var install in installs.Length == 0 ? new[] { (7, DesignerFolder) } : installs)
            {
                if(install.Item2 != null)
                {
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Solutions Design\LLBLGen Pro v5." + install.Item1, string.Empty, install.Item2);
                }
            }
            Ide = new IdeWindow(new Guid(themeId)) { Ask = (kind, title, text) => { Asked = text; return Answer; } };
            Ide.BackupFolder = Path.Combine(Folder, "backups");
            Ide.Show();
        }

        public IdeWindow Ide { get; }
        public string Folder { get; } = Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, Guid.NewGuid().ToString())).FullName;
        public string Asked { get; set; }
        public string Answer { get; set; } = "OK";

        /// <summary>Writes a project file of the designer with the given entities.</summary>
        public string NewProject(string name, params string[] entities)
        {
            string fileName = Path.Combine(Folder, name + ".llblgenproj");
            File.WriteAllText(fileName, "<project>" + string.Concat(entities.Select(e => "<element kind=\"Entity\" name=\"" + e + "\" />")) + "</project>");
            return fileName;
        }

        public Document Open(string name, params string[] entities)
        {
            return Ide.OpenDocument(NewProject(name, entities));
        }

        public uint Query(uint id)
        {
            return IdeWindow.QueryCommand((IOleCommandTarget)Ide.Package, CommandSet, id);
        }

        public int Exec(uint id)
        {
            return IdeWindow.ExecCommand((IOleCommandTarget)Ide.Package, CommandSet, id);
        }

        /// <summary>The designer's window that the document shows.</summary>
        public static Control Designer(Document document)
        {
            return document.Page.Controls[0];
        }

        /// <summary>The elements that the document's designer shows on its home tab.</summary>
        public static string[] Elements(Document document)
        {
            var tabs = (TabControl)Designer(document).Controls["Tabs"];
            return ((ListBox)tabs.TabPages["Home"].Controls[0]).Items.Cast<object>().Select(i => i.ToString()).ToArray();
        }

        /// <summary>The control that the tool window with the given caption shows, or null.</summary>
        public Control ToolContent(string caption)
        {
            var panel = Ide.ToolWindows.Cast<TabPage>().Single(p => p.Text == caption).Controls[0];
            return panel.Controls.Count == 0 ? null : panel.Controls[0];
        }

        /// <summary>Pumps messages until the condition holds or the bound runs out; gives the condition's last value.</summary>
        public static bool PumpUntil(Func<bool> condition, int milliseconds = 6000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while(!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return condition();
        }

        public void Dispose()
        {
            Answer = "No";
            foreach(var document in Ide.Documents.ToList())
            {
                Ide.CloseDocument(document);
            }
            Ide.Dispose();
        }
    }
}
