/*
 * Drives each job of the package the way the IDE does, through TestIde: opening projects, sending
 * commands by id, saving, reacting to outside file changes, backups, themes, code generation, and
 * switching or closing documents. Each test builds its own TestIde with the designer installed as
 * 5.7 unless it gives other installs, and disposing it closes the documents with "No" to any
 * prompt. Results are read from the designer's controls, the IDE's tool window tabs, files on disk
 * and the document pane's interop flags. Where the IDE reacts through the message loop,
 * TestIde.PumpUntil pumps messages until the expected prompt or state turns up.
 */
using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using BRINENOR.LLBLGen.Pro.VSNet.LLBLGenProVSIXPackage;
using BRINENOR.LLBLGen.Pro.VSNetIntegrationSupport;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using VisualStudioStandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One test for each job of the package, driven as the IDE drives it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Command ids in TestIde.CommandSet, sent through TestIde.Query and TestIde.Exec.
        /// </summary>
        private const uint NewEntity = 0x5, GeneralEntityEditor = 0x26, Validate = 0x14, GenerateCode = 0x17, ViewProjectExplorer = 0x101;
        /// <summary>
        /// The five tool windows that a designer document fills, in the order used to compare their
        /// captions.
        /// </summary>
        private static readonly string[] ToolCaptions = { "Project Explorer", "Catalog Explorer", "Application Output", "Errors and Warnings", "Feature Hints" };

        [Fact]
        public void PackageLoadTakesNewestDesignerAndGatesVersionedCommands()
        {
            // Version 6 points at an empty folder and version 7 at the designer, so a successful
            // open shows that the newest install is taken over the older one.
            using(var test = new TestIde(installs: new[] { (6, Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "empty-designer")).FullName), (7, TestIde.DesignerFolder) }))
            {
                Assert.NotNull(test.Open("Newest"));
                // With 5.7 and an open document, both versioned commands answer 3: supported and
                // enabled.
                Assert.Equal(new uint[] { 3, 3 }, new[] { test.Query(0x19), test.Query(0x20) });
            }
            // With only 5.5 installed, neither command is supported (0). With 5.6 the first is
            // supported but disabled (1) and the second is unsupported. No document is opened in
            // these runs.
            foreach(var (minor, expected) in new[] { (5, new uint[] { 0, 0 }), (6, new uint[] { 1, 0 }) })
            {
                using(var test = new TestIde(installs: (minor, TestIde.DesignerFolder)))
                {
                    Assert.Equal(expected, new[] { test.Query(0x19), test.Query(0x20) });
                }
            }
        }

        [Fact]
        public void OpeningAProjectHostsTheDesignerAndFillsTheToolWindows()
        {
            using(var test = new TestIde())
            {
                var document = test.Open("Shop", "Customer", "Order");

                Assert.IsAssignableFrom<IDesignerMainWindow>(TestIde.Designer(document));
                // Elements are listed as "name (kind)" in the order the file gives them.
                Assert.Equal(new[] { "Customer (Entity)", "Order (Entity)" }, TestIde.Elements(document));
                // The captions are sorted by their place in ToolCaptions, so the order in which
                // the IDE adds the tabs doesn't matter.
                Assert.Equal(ToolCaptions, test.Ide.ToolWindows.Cast<TabPage>().Select(p => p.Text).OrderBy(c => Array.IndexOf(ToolCaptions, c)));
                // Each tool window's panel holds a control named after its caption with the spaces
                // removed.
                Assert.Equal(new[] { "ProjectExplorer", "CatalogExplorer", "ApplicationOutput", "ErrorsAndWarnings", "FeatureHints" }, ToolCaptions.Select(c => test.ToolContent(c).Name));
                // The document is registered in the running document table under the cookie the
                // IDE gave it.
                Assert.Equal(VSConstants.S_OK, test.Ide.FindAndLockDocument(0, document.FileName, out _, out _, out IntPtr data, out uint cookie));
                Assert.Equal(document.Cookie, cookie);
            }
        }

        [Fact]
        public void DesignerCommandsReachOnlyTheActiveDesigner()
        {
            using(var test = new TestIde())
            {
                var document = test.Open("Shop");
                // While a designer document is active, the command answers 3: supported and
                // enabled.
                Assert.Equal(3u, test.Query(NewEntity));
                test.Exec(NewEntity);
                // The entity editor opens on the entity just made, as its new tab shows.
                test.Exec(GeneralEntityEditor);
                Assert.Equal(new[] { "Entity1 (Entity)" }, TestIde.Elements(document));
                Assert.NotNull(((TabControl)TestIde.Designer(document).Controls["Tabs"]).TabPages["General Entity Editor"]);

                // Another document's window is shown: no designer document is active any more.
                ((IVsRunningDocTableEvents)test.Ide.Package).OnBeforeDocumentWindowShow(document.Cookie + 100, 1, null);
                // A cookie 100 past the document's belongs to no open document, so once that
                // window shows, the command is supported but disabled (1), and running it adds
                // nothing.
                Assert.Equal(1u, test.Query(NewEntity));
                test.Exec(NewEntity);
                Assert.Single(TestIde.Elements(document));
            }
        }

        [Fact]
        public void ToolWindowsMenuShowsAWindowAgain()
        {
            using(var test = new TestIde())
            {
                test.Open("Shop");
                ((IVsWindowFrame)test.Ide.Package.FindToolWindow(typeof(ProjectExplorerWindow), 0, false).Frame).Hide();
                Assert.DoesNotContain("Project Explorer", test.Ide.ToolWindows.Cast<TabPage>().Select(p => p.Text));

                // The view command adds the page back through the frame.
                test.Exec(ViewProjectExplorer);
                Assert.Contains("Project Explorer", test.Ide.ToolWindows.Cast<TabPage>().Select(p => p.Text));
            }
        }

        [Fact]
        public void UndoAndRedoFollowTheDesigner()
        {
            using(var test = new TestIde())
            {
                var document = test.Open("Shop");
                var editor = (IOleCommandTarget)document.Pane;
                // Undo and redo are asked of the editor pane itself, in the standard 97 command
                // set, and only the enabled bit is tested.
                Func<VSConstants.VSStd97CmdID, bool> enabled = id => (IdeWindow.QueryCommand(editor, VSConstants.GUID_VSStandardCommandSet97, (uint)id) & (uint)OLECMDF.OLECMDF_ENABLED) != 0;
                Assert.False(enabled(VSConstants.VSStd97CmdID.Undo));
                test.Exec(NewEntity);
                Assert.True(enabled(VSConstants.VSStd97CmdID.Undo));
                Assert.False(enabled(VSConstants.VSStd97CmdID.Redo));

                // Undo removes the entity and enables Redo; the MultiLevelRedo command then
                // restores the entity.
                IdeWindow.ExecCommand(editor, VSConstants.GUID_VSStandardCommandSet97, (uint)VSConstants.VSStd97CmdID.Undo);
                Assert.Empty(TestIde.Elements(document));
                Assert.True(enabled(VSConstants.VSStd97CmdID.Redo));
                IdeWindow.ExecCommand(editor, VSConstants.GUID_VSStandardCommandSet97, (uint)VSConstants.VSStd97CmdID.MultiLevelRedo);
                Assert.Single(TestIde.Elements(document));
            }
        }

        [Fact]
        public void SaveSaveAsAndSaveCopyAs()
        {
            using(var test = new TestIde())
            {
                var document = test.Open("Shop");
                var data = (IVsPersistDocData)document.Pane;
                test.Exec(NewEntity);
                // The dirty flag is 1 after an edit and 0 after a save.
                Assert.Equal(1, Dirty(data));
                Assert.Equal(VSConstants.S_OK, test.Ide.SaveDocument(document, VSSAVEFLAGS.VSSAVE_Save));
                Assert.Contains("Entity1", File.ReadAllText(document.FileName));
                Assert.Equal(0, Dirty(data));

                test.Exec(NewEntity);
                string copy = test.Answer = Path.Combine(test.Folder, "Copy.llblgenproj");
                // Save Copy As writes the second entity to the copy but keeps the document's name
                // and its dirty flag.
                Assert.Equal(VSConstants.S_OK, test.Ide.SaveDocument(document, VSSAVEFLAGS.VSSAVE_SaveCopyAs));
                Assert.Contains("Entity2", File.ReadAllText(copy));
                Assert.EndsWith("Shop.llblgenproj", document.FileName);
                Assert.Equal(1, Dirty(data));

                // The answered path has no extension, so the save is expected to add
                // ".llblgenproj".
                test.Answer = Path.Combine(test.Folder, "Renamed");
                Assert.Equal(VSConstants.S_OK, test.Ide.SaveDocument(document, VSSAVEFLAGS.VSSAVE_SaveAs));
                string renamed = test.Answer + ".llblgenproj";
                Assert.Equal(renamed, document.FileName);
                // After Save As, only the new name is watched, so outside changes to
                // Shop.llblgenproj no longer reach the document.
                Assert.Equal(new[] { renamed }, test.Ide.FileChanges.WatchedFiles);
                test.Exec(NewEntity);
                // Later plain saves go to the new name, and the copy stays as it was.
                test.Ide.SaveDocument(document, VSSAVEFLAGS.VSSAVE_Save);
                Assert.Contains("Entity3", File.ReadAllText(renamed));
                Assert.DoesNotContain("Entity3", File.ReadAllText(copy));
            }
        }

        [Fact]
        public void OutsideChangeAsksToReload()
        {
            using(var test = new TestIde())
            {
                var document = test.Open("Shop", "Customer");
                var control = (IVsDocDataFileChangeControl)document.Pane;
                // Rewrites Shop.llblgenproj from outside with Customer plus one more entity, then
                // pumps messages until a prompt arrives, and returns whether one did. It waits 3 s
                // when no prompt is expected and up to 6 s otherwise.
                Func<string, string, bool> change = (entity, answer) =>
                {
                    test.Asked = null;
                    test.Answer = answer;
                    test.NewProject("Shop", "Customer", entity);
                    return TestIde.PumpUntil(() => test.Asked != null, answer == null ? 3000 : 6000);
                };

                Assert.True(change("Yes1", "Yes"));
                // The prompt's text is string 101 of the package's VSPackage resources, the name
                // PackageResources uses after trimming the "@".
                Assert.Equal(new ResourceManager("VSPackage", typeof(LLBLGenProVSIXPackage).Assembly).GetString("101"), test.Asked);
                // Answering Yes reloads the file, so the designer lists Customer and Yes1.
                Assert.True(TestIde.PumpUntil(() => TestIde.Elements(document).Length == 2));
                Assert.True(change("No", "No"));
                Assert.Equal(2, TestIde.Elements(document).Length);

                // Suspend, resume, resume again, then suspend: the extra resume is expected not to
                // cancel the last suspend, so the next change goes unreported.
                control.IgnoreFileChanges(1);
                control.IgnoreFileChanges(0);
                control.IgnoreFileChanges(0);
                control.IgnoreFileChanges(1);
                Assert.False(change("Ignored", null));
                control.IgnoreFileChanges(0);
                // Once reports are resumed, the next change prompts again, and Yes reloads the new
                // entity.
                Assert.True(change("Yes2", "Yes"));
                Assert.True(TestIde.PumpUntil(() => TestIde.Elements(document).Contains("Yes2 (Entity)")));
            }
        }

        [Fact]
        public void BackupFollowsEdits()
        {
            using(var test = new TestIde())
            {
                var document = test.Open("Shop");
                var backup = (IVsFileBackup)document.Pane;
                // Auto-recover on an unchanged document leaves the backup current (0); an edit
                // then makes it obsolete (1).
                test.Ide.RunAutoRecover();
                Assert.Equal(0, Obsolete(backup));
                test.Exec(NewEntity);
                Assert.Equal(1, Obsolete(backup));

                test.Ide.RunAutoRecover();
                // The backup is written to the IDE's backup folder as "~AutoRecover." plus the
                // file name and holds the unsaved entity. Writing it makes the backup current
                // again.
                Assert.Contains("Entity1", File.ReadAllText(Path.Combine(test.Ide.BackupFolder, "~AutoRecover.Shop.llblgenproj")));
                Assert.Equal(0, Obsolete(backup));
            }
        }

        /// <summary>
        /// The first two ids are the ones Program.ThemeId gives for Blue and Dark. The third is
        /// none of its three, yet the designer is still expected to report the Light theme for it.
        /// </summary>
        [Theory]
        [InlineData("a4d6a176-b948-4b29-8c66-53c97a1ed7d0", "Visual Studio 2013 Blue")]
        [InlineData(TestIde.Dark, "Visual Studio 2013 Dark")]
        [InlineData("6f1ac03e-7b51-4f6a-a9d4-0c6a3b1b1d11", "Visual Studio 2013 Light")]
        public void ThemeReachesTheDesigner(string themeId, string themeName)
        {
            using(var test = new TestIde(themeId))
            {
                var document = test.Open("Shop");
                Assert.EndsWith("theme: " + themeName, TestIde.Designer(document).Controls["Status"].Text);
            }
        }

        [Fact]
        public void GeneratedProjectsJoinTheSolutionOnce()
        {
            using(var test = new TestIde())
            {
                test.Open("Shop");
                // Two runs of code generation are expected to leave a single project,
                // Shop.Model.csproj beside the project file, although Solution.AddFromFile appends
                // on every non-exclusive call.
                test.Exec(GenerateCode);
                test.Exec(GenerateCode);
                Assert.Equal(new[] { Path.Combine(test.Folder, "Shop.Model.csproj") }, test.Ide.SolutionProjects);
            }
        }

        [Fact]
        public void SwitchingDocumentsSwitchesContextToolWindowsAndCommands()
        {
            using(var test = new TestIde())
            {
                var first = test.Open("First");
                var firstOutput = (ListBox)test.ToolContent("Application Output");
                var second = test.Open("Second");
                var secondExplorer = test.ToolContent("Project Explorer");
                // Output lines written so far are skipped below, so only lines from the switch
                // count.
                int switches = firstOutput.Items.Count;

                // Activating First is expected to bring back a Project Explorer content other than
                // Second's, the same output list and a line naming First's file; commands then
                // reach First only.
                test.Ide.ActivateDocument(first);
                Assert.NotSame(secondExplorer, test.ToolContent("Project Explorer"));
                Assert.Same(firstOutput, test.ToolContent("Application Output"));
                Assert.Contains("The designer now works on First.llblgenproj", firstOutput.Items.Cast<string>().Skip(switches));
                test.Exec(NewEntity);
                Assert.Single(TestIde.Elements(first));
                Assert.Empty(TestIde.Elements(second));
            }
        }

        [Fact]
        public void ClosingEmptiesToolWindowsAndHidesThemAfterTheLastDocument()
        {
            using(var test = new TestIde())
            {
                var first = test.Open("First");
                var second = test.Open("Second");
                var firstDesigner = TestIde.Designer(first);
                var secondDesigner = TestIde.Designer(second);
                test.Ide.ActivateDocument(first);
                var firstContent = test.ToolContent("Project Explorer");
                test.Ide.ActivateDocument(second);

                // Closing the second document disposes its designer but keeps all five tool
                // windows, which now show First's content.
                test.Ide.CloseDocument(second);
                Assert.True(secondDesigner.IsDisposed);
                Assert.Equal(5, test.Ide.ToolWindows.Count);
                Assert.Same(firstContent, test.ToolContent("Project Explorer"));

                // The panels are kept so that, after the last close, each can be checked as
                // emptied and not only taken off the IDE.
                var panels = test.Ide.ToolWindows.Cast<TabPage>().Select(p => p.Controls[0]).ToList();
                test.Ide.CloseDocument(first);
                Assert.True(firstDesigner.IsDisposed);
                Assert.Empty(test.Ide.ToolWindows);
                Assert.All(panels, p => Assert.Empty(p.Controls));
                // With no designer document left, the command is supported but disabled.
                Assert.Equal(1u, test.Query(NewEntity));
            }
        }

        /// <summary>
        /// Non-zero means the doc data has unsaved changes.
        /// </summary>
        private static int Dirty(IVsPersistDocData data)
        {
            data.IsDocDataDirty(out int dirty);
            return dirty;
        }

        /// <summary>
        /// Gives 1 when an edit came after the last auto-recover and 0 once a backup has been
        /// written.
        /// </summary>
        private static int Obsolete(IVsFileBackup backup)
        {
            backup.IsBackupFileObsolete(out int obsolete);
            return obsolete;
        }
    }
}
