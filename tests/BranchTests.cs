using System;
using System.IO;
using BRINENOR.LLBLGen.Pro.VSNet.LLBLGenProVSIXPackage;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The branches and error paths that the jobs rest on.
    /// </summary>
    public class BranchTests
    {
        [Fact]
        public void EditorFactoryRefusesOtherRequestsAndViews()
        {
            using(var test = new TestIde())
            {
                var factory = new EditorFactory(test.Ide.Package);
                string file = test.NewProject("Shop");
                // Cloning is refused with E_INVALIDARG, and any non-zero existing document data,
                // here the pointer value 1, is refused as incompatible.
                Assert.Equal(VSConstants.E_INVALIDARG, factory.CreateEditorInstance(VSConstants.CEF_CLONEFILE, file, null, null, 0, IntPtr.Zero, out _, out _, out _, out _, out _));
                Assert.Equal(VSConstants.VS_E_INCOMPATIBLEDOCDATA, factory.CreateEditorInstance(VSConstants.CEF_OPENFILE, file, null, null, 0, new IntPtr(1), out _, out _, out _, out _, out _));

                Guid view = VSConstants.LOGVIEWID_Primary;
                // Only the primary logical view is mapped, and it maps to a null physical view;
                // the code view answers E_NOTIMPL.
                Assert.Equal(VSConstants.S_OK, factory.MapLogicalView(ref view, out string physicalView));
                Assert.Null(physicalView);
                view = VSConstants.LOGVIEWID_Code;
                Assert.Equal(VSConstants.E_NOTIMPL, factory.MapLogicalView(ref view, out physicalView));
            }
        }

        [Fact]
        public void LoadRefusesNoNameAndKeepsTheDirtyFlagWhenTheDesignerCannotRead()
        {
            using(var test = new TestIde())
            {
                var document = test.Open("Shop");
                var file = (IPersistFileFormat)document.Pane;
                // The new entity makes the document dirty, so the checks below can show that a
                // failed load leaves both that flag and the file name as they were.
                test.Exec(0x5);
                Assert.Equal(VSConstants.E_INVALIDARG, file.Load(null, 0, 0));

                string broken = Path.Combine(test.Folder, "Broken.llblgenproj");
                // Unlike the elements NewProject writes, this one has no name attribute, and the
                // designer is expected to fail on it.
                File.WriteAllText(broken, "<project><element kind=\"Entity\" /></project>");
                Assert.Equal(VSConstants.E_FAIL, file.Load(broken, 0, 0));
                file.IsDirty(out int dirty);
                file.GetCurFile(out string current, out _);
                Assert.Equal(1, dirty);
                Assert.Equal(document.FileName, current);
            }
        }

        [Fact]
        public void FailingSaveAndReadOnlyFile()
        {
            using(var test = new TestIde())
            {
                var document = test.Open("Shop");
                string original = document.FileName;
                test.Exec(0x5);
                // The folder "missing" is never created, so the Save As target can't be written
                // and the document keeps its old name.
                test.Answer = Path.Combine(test.Folder, "missing", "Other.llblgenproj");
                Assert.Equal(VSConstants.E_FAIL, test.Ide.SaveDocument(document, VSSAVEFLAGS.VSSAVE_SaveAs));
                Assert.Equal(original, document.FileName);

                // With the original read-only, QuerySaveFile answers QSR_ForceSaveAs, so a plain
                // Save is expected to save under the answered path and leave the original's
                // content as it was.
                new FileInfo(original).IsReadOnly = true;
                test.Answer = Path.Combine(test.Folder, "Writable.llblgenproj");
                Assert.Equal(VSConstants.S_OK, test.Ide.SaveDocument(document, VSSAVEFLAGS.VSSAVE_Save));
                Assert.Equal(test.Answer, document.FileName);
                Assert.Contains("Entity1", File.ReadAllText(test.Answer));
                Assert.DoesNotContain("Entity1", File.ReadAllText(original));
            }
        }

        [Fact]
        public void WithoutDesignerTheOpenFailsAndTheIdeStaysUp()
        {
            // A version 7 install with no folder writes no registry value, so no designer is
            // found.
            using(var test = new TestIde(installs: (7, null)))
            {
                Assert.Null(test.Open("Shop"));
                // The open fails with a prompt beginning "Opening", and no document is added; the
                // command is supported (1) but not enabled.
                Assert.StartsWith("Opening", test.Asked);
                Assert.Empty(test.Ide.Documents);
                Assert.Equal(1u, test.Query(0x5));
            }
        }

        [Fact]
        public void FilesChangedChecksItsArguments()
        {
            using(var test = new TestIde())
            {
                var document = test.Open("Shop");
                var events = (IVsFileChangeEvents)document.Pane;
                uint time = (uint)_VSFILECHANGEFLAGS.VSFILECHG_Time;
                // A zero count, null names and null flags are each refused with E_INVALIDARG.
                Assert.Equal(VSConstants.E_INVALIDARG, events.FilesChanged(0, new[] { document.FileName }, new[] { time }));
                Assert.Equal(VSConstants.E_INVALIDARG, events.FilesChanged(1, null, new[] { time }));
                Assert.Equal(VSConstants.E_INVALIDARG, events.FilesChanged(1, new[] { document.FileName }, null));

                test.Answer = "No";
                // A null name, a file that isn't the document's and an attribute-only change are
                // all passed over, so no prompt may appear within 2.5 s.
                Assert.Equal(VSConstants.S_OK, events.FilesChanged(3, new[] { null, test.NewProject("Other"), document.FileName },
                    new[] { time, time, (uint)_VSFILECHANGEFLAGS.VSFILECHG_Attr }));
                Assert.False(TestIde.PumpUntil(() => test.Asked != null, 2500));
                // Names are matched regardless of case, so the upper-cased path with a time change
                // is expected to bring the prompt.
                Assert.Equal(VSConstants.S_OK, events.FilesChanged(1, new[] { document.FileName.ToUpperInvariant() }, new[] { time }));
                Assert.True(TestIde.PumpUntil(() => test.Asked != null));
            }
        }
    }
}
