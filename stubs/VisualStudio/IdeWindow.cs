// Stand-in for the IDE: a WinForms window that creates and sites the package, opens documents through its editor,
// shows its menus and tool windows, routes commands to it and keeps the running document table, the solution, file
// watching and backups. It also serves as the IDE's shell (SVsUIShell), running document table and editor registry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml.Linq;
using BRINENOR.LLBLGen.Pro.VSNet.LLBLGenProVSIXPackage;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace VisualStudioStandIn
{
    /// <summary>
    /// The stand-in IDE's main window.
    /// </summary>
    public sealed class IdeWindow : Form, IOleServiceProvider, System.Windows.Forms.IMessageFilter
    {
        #region Class Member Declarations
        private readonly Dictionary<Guid, object> _services = new Dictionary<Guid, object>();
        private readonly Dictionary<uint, IVsRunningDocTableEvents> _tableSinks = new Dictionary<uint, IVsRunningDocTableEvents>();
        private readonly Dictionary<Guid, IVsEditorFactory> _editorFactories = new Dictionary<Guid, IVsEditorFactory>();
        private readonly List<Document> _documents = new List<Document>();
        private readonly TabControl _documentTabs = new TabControl { Dock = DockStyle.Fill, Name = "Documents" };
        private readonly TabControl _toolTabs = new TabControl { Dock = DockStyle.Right, Width = 480, Multiline = true, Name = "ToolWindows" };
        private readonly ListBox _solutionList = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, Name = "Solution" };
        private readonly MenuStrip _menu = new MenuStrip();
        private readonly ContextMenuStrip _contextMenu = new ContextMenuStrip();
        private readonly Timer _autoRecover = new Timer();
        private readonly Dte _dte = new Dte();
        private uint _lastCookie;
        private bool _factoriesSited;
        private bool _opening;
        #endregion

        /// <summary>
        /// Creates the IDE with the given theme, then creates and sites the package.
        /// </summary>
        public IdeWindow(Guid themeId)
        {
            this.Text = "IDE (stand-in)";
            this.Size = new System.Drawing.Size(1280, 800);
            var solution = new GroupBox { Text = "Solution", Dock = DockStyle.Left, Width = 240 };
            solution.Controls.Add(_solutionList);
            this.Controls.AddRange(new Control[] { _documentTabs, new Splitter { Dock = DockStyle.Right }, _toolTabs, solution, _menu });
            this.MainMenuStrip = _menu;
            _documentTabs.SelectedIndexChanged += (sender, e) => RaiseDocumentWindowShow(this.ActiveDocument, 0);
            Application.AddMessageFilter(this);
            this.Disposed += (sender, e) => Application.RemoveMessageFilter(this);
            _dte.Solution.Changed += (sender, e) => _solutionList.DataSource = _dte.Solution.Projects.Items.Select(p => p.FullName).ToList();
            _autoRecover.Tick += (sender, e) => RunAutoRecover();
            this.BackupFolder = Path.Combine(Path.GetTempPath(), "Backup Files");
            this.Ask = AskUser;
            this.CreateHandle();

            // The IDE framework's static state is set for this UI thread, as the IDE's own start does.
            typeof(ThreadHelper).GetField("uiThreadDispatcher", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Dispatcher.CurrentDispatcher);
            typeof(ThreadHelper).GetField("_joinableTaskContextCache", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(ServiceProvider).GetField("globalProvider", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            object shell = ServiceProxy.Wrap(new Shell());
            object self = ServiceProxy.Wrap(this);
            _services[typeof(SVsActivityLog).GUID] = ServiceProxy.Wrap(new ActivityLog());
            _services[typeof(SVsShell).GUID] = shell;
            _services[typeof(SVsTaskSchedulerService).GUID] = shell;
            _services[typeof(SVsUIShell).GUID] = self;
            _services[typeof(SVsRunningDocumentTable).GUID] = self;
            _services[typeof(SVsRegisterEditors).GUID] = self;
            _services[typeof(SVsFileChangeEx).GUID] = ServiceProxy.Wrap(this.FileChanges = new FileChangeService(this));
            _services[typeof(SVsQueryEditQuerySave).GUID] = ServiceProxy.Wrap(new QueryEditQuerySave());
            _services[typeof(EnvDTE.DTE).GUID] = ServiceProxy.Wrap(_dte);
            _services[new Guid("0D915B59-2ED7-472A-9DE8-9161737EA1C5")] = new ShellProperties { CurrentTheme = new Theme { ThemeId = themeId } };
            ServiceProvider.CreateFromSetSite(this);
            this.Package = new LLBLGenProVSIXPackage();
            _services[typeof(SVsResourceManager).GUID] = ServiceProxy.Wrap(new PackageResources(this.Package));
            ErrorHandler.ThrowOnFailure(((IVsPackage)this.Package).SetSite(this));
            BuildMenus();
        }

        #region Properties
        /// <summary>
        /// Gets the package the IDE loaded.
        /// </summary>
        public LLBLGenProVSIXPackage Package { get; }

        /// <summary>
        /// Gets the file change service.
        /// </summary>
        public FileChangeService FileChanges { get; }

        /// <summary>
        /// Gets the open documents, in the order they were opened.
        /// </summary>
        public IReadOnlyList<Document> Documents
        {
            get { return _documents; }
        }

        /// <summary>
        /// Gets the document whose tab is selected, or null.
        /// </summary>
        public Document ActiveDocument
        {
            get { return _documents.FirstOrDefault(d => d.Page == _documentTabs.SelectedTab); }
        }

        /// <summary>
        /// Gets the tool windows that are shown.
        /// </summary>
        public TabControl.TabPageCollection ToolWindows
        {
            get { return _toolTabs.TabPages; }
        }

        /// <summary>
        /// Gets the full paths of the solution's projects.
        /// </summary>
        public IEnumerable<string> SolutionProjects
        {
            get { return _dte.Solution.Projects.Items.Select(p => p.FullName); }
        }

        /// <summary>
        /// Gets or sets the folder that auto-recover writes backups into.
        /// </summary>
        public string BackupFolder { get; set; }

        /// <summary>
        /// Gets or sets the auto-recover interval in seconds; 0 turns it off.
        /// </summary>
        public int AutoRecoverSeconds
        {
            get { return _autoRecover.Enabled ? _autoRecover.Interval / 1000 : 0; }
            set
            {
                _autoRecover.Enabled = value > 0;
                _autoRecover.Interval = Math.Max(1, value) * 1000;
            }
        }

        /// <summary>
        /// Asks the user every question of the IDE: (kind, title, text) gives the answer. For a message box the kind
        /// is a MessageBoxButtons name and the answer a DialogResult name; for a file dialog the kind is "Open" or
        /// "Save", the text the proposed file, and the answer the file chosen or null. Tests replace it.
        /// </summary>
        public Func<string, string, string, string> Ask { get; set; }
        #endregion

        #region Documents
        /// <summary>
        /// Opens a file in the editor registered for its extension, as the IDE does; null if that fails.
        /// </summary>
        public Document OpenDocument(string fileName)
        {
            fileName = Path.GetFullPath(fileName);
            Document document = _documents.FirstOrDefault(d => string.Equals(d.FileName, fileName, StringComparison.OrdinalIgnoreCase));
            if(document != null)
            {
                ActivateDocument(document);
                return document;
            }
            var extension = this.Package.GetType().GetCustomAttributes<ProvideEditorExtensionAttribute>()
                .FirstOrDefault(a => string.Equals(a.Extension, Path.GetExtension(fileName), StringComparison.OrdinalIgnoreCase));
            if(extension == null || !_editorFactories.TryGetValue(extension.Factory, out IVsEditorFactory factory))
            {
                Ask("OK", "Open", "There is no editor for " + fileName);
                return null;
            }
            if(!_factoriesSited)
            {
                factory.SetSite(this);
                _factoriesSited = true;
            }
            document = new Document { FileName = fileName, Cookie = ++_lastCookie, Page = new TabPage(Path.GetFileName(fileName)) };
            try
            {
                ErrorHandler.ThrowOnFailure(factory.CreateEditorInstance(VSConstants.CEF_OPENFILE, fileName, null, null, 0, IntPtr.Zero,
                    out IntPtr view, out IntPtr data, out string caption, out Guid commandUI, out int flags));
                document.Pane = Marshal.GetObjectForIUnknown(view);
                Marshal.Release(view);
                Marshal.Release(data);
                document.Frame = new WindowFrame(_documentTabs, document.Page);
                _documents.Add(document);
                ErrorHandler.ThrowOnFailure(((IVsWindowPane)document.Pane).SetSite(new DocumentSite(this, ServiceProxy.Wrap(document.Frame))));
                ErrorHandler.ThrowOnFailure(((IVsPersistDocData)document.Pane).LoadDocData(fileName));
            }
            catch(Exception ex)
            {
                Ask("OK", "Open", "Opening " + fileName + " failed: " + (ex.InnerException ?? ex).Message);
                if(document.Pane != null)
                {
                    ((IVsWindowPane)document.Pane).ClosePane();
                }
                _documents.Remove(document);
                return null;
            }
            var surface = (Control)((WindowPane)document.Pane).Window;
            surface.Dock = DockStyle.Fill;
            document.Page.Controls.Add(surface);
            _opening = true;
            document.Frame.Show();
            _opening = false;
            RaiseDocumentWindowShow(document, 1);
            return document;
        }

        /// <summary>
        /// Makes the document the active one, as choosing its tab does.
        /// </summary>
        public void ActivateDocument(Document document)
        {
            _documentTabs.SelectedTab = document.Page;
        }

        /// <summary>
        /// Closes the document, asking first whether to save its changes; false if the user cancelled.
        /// </summary>
        public bool CloseDocument(Document document)
        {
            ErrorHandler.ThrowOnFailure(((IVsPersistDocData)document.Pane).IsDocDataDirty(out int dirty));
            string answer = dirty == 0 ? "No" : Ask("YesNoCancel", "Close", "Save the changes to " + document.FileName + "?");
            if(answer == "Cancel" || (answer == "Yes" && ErrorHandler.Failed(SaveDocument(document, VSSAVEFLAGS.VSSAVE_Save))))
            {
                return false;
            }
            ((IVsWindowPane)document.Pane).ClosePane();
            _documents.Remove(document);
            _opening = true;
            _documentTabs.TabPages.Remove(document.Page);
            WindowFrame.Reselect(_documentTabs);
            _opening = false;
            RaiseDocumentWindowShow(this.ActiveDocument, 0);
            return true;
        }

        /// <summary>
        /// Saves the document as File > Save (VSSAVE_Save), Save As or Save Copy As do.
        /// </summary>
        public int SaveDocument(Document document, VSSAVEFLAGS how)
        {
            int hr = ((IVsPersistDocData)document.Pane).SaveDocData(how, out string newName, out int cancelled);
            if(ErrorHandler.Failed(hr))
            {
                Ask("OK", "Save", "Saving " + document.FileName + " failed (0x" + hr.ToString("X8") + ").");
            }
            return hr;
        }

        /// <summary>
        /// Runs auto-recover once: every document whose backup is obsolete is backed up into the backup folder.
        /// </summary>
        public void RunAutoRecover()
        {
            Directory.CreateDirectory(this.BackupFolder);
            foreach(var backup in _documents.Select(d => d.Pane).OfType<IVsFileBackup>())
            {
                if(backup.IsBackupFileObsolete(out int obsolete) == VSConstants.S_OK && obsolete != 0)
                {
                    ((IPersistFileFormat)backup).GetCurFile(out string fileName, out uint format);
                    backup.BackupFile(Path.Combine(this.BackupFolder, "~AutoRecover." + Path.GetFileName(fileName)));
                }
            }
        }

        private void RaiseDocumentWindowShow(Document document, int firstShow)
        {
            if(document == null || _opening)
            {
                return;
            }
            object frame = ServiceProxy.Wrap(document.Frame);
            foreach(var sink in _tableSinks.Values.ToList())
            {
                sink.OnBeforeDocumentWindowShow(document.Cookie, firstShow, (IVsWindowFrame)frame);
            }
        }
        #endregion

        #region Commands and menus
        /// <summary>
        /// Asks the target for a command's state: its OLECMDF flags, 0 if the command isn't supported.
        /// </summary>
        public static uint QueryCommand(IOleCommandTarget target, Guid group, uint id)
        {
            var commands = new[] { new OLECMD { cmdID = id } };
            return target.QueryStatus(ref group, 1, commands, IntPtr.Zero) == VSConstants.S_OK ? commands[0].cmdf : 0;
        }

        /// <summary>
        /// Executes a command on the target.
        /// </summary>
        public static int ExecCommand(IOleCommandTarget target, Guid group, uint id)
        {
            return target.Exec(ref group, id, 0, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Gets the command target of the active document's editor, or null.
        /// </summary>
        public IOleCommandTarget ActiveEditor
        {
            get { return this.ActiveDocument?.Pane as IOleCommandTarget; }
        }

        private void BuildMenus()
        {
            var file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&Open...", null, (sender, e) => OpenDocumentAsked());
            file.DropDownItems.Add("&Save", null, (sender, e) => OnActiveDocument(d => SaveDocument(d, VSSAVEFLAGS.VSSAVE_Save)));
            file.DropDownItems.Add("Save &As...", null, (sender, e) => OnActiveDocument(d => SaveDocument(d, VSSAVEFLAGS.VSSAVE_SaveAs)));
            file.DropDownItems.Add("Save Cop&y As...", null, (sender, e) => OnActiveDocument(d => SaveDocument(d, VSSAVEFLAGS.VSSAVE_SaveCopyAs)));
            file.DropDownItems.Add("&Close", null, (sender, e) => OnActiveDocument(d => CloseDocument(d)));
            var edit = new ToolStripMenuItem("&Edit");
            edit.DropDownItems.Add(NewCommandItem("&Undo", () => this.ActiveEditor, VSConstants.GUID_VSStandardCommandSet97, (uint)VSConstants.VSStd97CmdID.Undo));
            edit.DropDownItems.Add(NewCommandItem("&Redo", () => this.ActiveEditor, VSConstants.GUID_VSStandardCommandSet97, (uint)VSConstants.VSStd97CmdID.Redo));
            edit.DropDownOpening += (sender, e) => UpdateStates(edit.DropDownItems);
            _menu.Items.AddRange(new ToolStripItem[] { file, edit });

            // The package's own menus, from its menu definition (.vsct) embedded as Menus.ctmenu.
            XNamespace ns = "http://schemas.microsoft.com/VisualStudio/2005-10-18/CommandTable";
            XElement table;
            using(Stream stream = this.Package.GetType().Assembly.GetManifestResourceStream("Menus.ctmenu"))
            {
                table = XElement.Load(stream);
            }
            var guids = table.Descendants(ns + "GuidSymbol").ToDictionary(g => (string)g.Attribute("name"), g => new Guid((string)g.Attribute("value")));
            var ids = table.Descendants(ns + "IDSymbol").ToDictionary(s => (string)s.Attribute("name"), s => Convert.ToUInt32((string)s.Attribute("value"), 16));
            var parented = table.Descendants().Where(e => e.Element(ns + "Parent") != null).ToList();
            Func<XElement, int> priority = e => Convert.ToInt32((string)e.Attribute("priority") ?? "0", 16);
            Func<XElement, string> text = e => (string)e.Descendants(ns + "ButtonText").FirstOrDefault();
            Action<ToolStripItemCollection, string> fill = null;
            fill = (items, menu) =>
            {
                foreach(var group in parented.Where(g => g.Name == ns + "Group" && (string)g.Element(ns + "Parent").Attribute("id") == menu).OrderBy(priority))
                {
                    if(items.Count > 0)
                    {
                        items.Add(new ToolStripSeparator());
                    }
                    foreach(var child in parented.Where(c => c.Name != ns + "Group" && (string)c.Element(ns + "Parent").Attribute("id") == (string)group.Attribute("id")).OrderBy(priority))
                    {
                        if(child.Name == ns + "Button")
                        {
                            items.Add(NewCommandItem(text(child), () => (IOleCommandTarget)this.Package, guids[(string)child.Attribute("guid")], ids[(string)child.Attribute("id")]));
                            continue;
                        }
                        var submenu = new ToolStripMenuItem(text(child));
                        fill(submenu.DropDownItems, (string)child.Attribute("id"));
                        submenu.DropDownOpening += (sender, e) => UpdateStates(submenu.DropDownItems);
                        items.Add(submenu);
                    }
                }
            };
            foreach(var menu in table.Descendants(ns + "Menu"))
            {
                if((string)menu.Attribute("type") == "Context")
                {
                    fill(_contextMenu.Items, (string)menu.Attribute("id"));
                }
                else if(!parented.Contains(menu) || !guids.ContainsKey((string)menu.Element(ns + "Parent").Attribute("guid")))
                {
                    var top = new ToolStripMenuItem(text(menu));
                    fill(top.DropDownItems, (string)menu.Attribute("id"));
                    top.DropDownOpening += (sender, e) => UpdateStates(top.DropDownItems);
                    _menu.Items.Add(top);
                }
            }
            _contextMenu.Opening += (sender, e) => UpdateStates(_contextMenu.Items);
        }

        private static ToolStripMenuItem NewCommandItem(string text, Func<IOleCommandTarget> target, Guid group, uint id)
        {
            var item = new ToolStripMenuItem(text) { Tag = (Func<uint>)(() => target() == null ? 0 : QueryCommand(target(), group, id)) };
            item.Click += (sender, e) =>
            {
                if(target() != null)
                {
                    ExecCommand(target(), group, id);
                }
            };
            return item;
        }

        private static void UpdateStates(ToolStripItemCollection items)
        {
            foreach(var item in items.OfType<ToolStripMenuItem>().Where(i => i.Tag is Func<uint>))
            {
                item.Enabled = (((Func<uint>)item.Tag)() & (uint)OLECMDF.OLECMDF_ENABLED) != 0;
            }
        }

        /// <summary>
        /// Opens the context menu on a right click anywhere in the document area, the designer's own controls included.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            const int WM_RBUTTONUP = 0x0205;
            Control target = Control.FromHandle(m.HWnd);
            if(m.Msg == WM_RBUTTONUP && this.ActiveDocument != null && target != null && (target == _documentTabs || _documentTabs.Contains(target)))
            {
                _contextMenu.Show(Cursor.Position);
            }
            return false;
        }

        private void OpenDocumentAsked()
        {
            string fileName = Ask("Open", "Open File", string.Empty);
            if(fileName != null)
            {
                OpenDocument(fileName);
            }
        }

        private void OnActiveDocument(Action<Document> action)
        {
            if(this.ActiveDocument != null)
            {
                action(this.ActiveDocument);
            }
        }

        private string AskUser(string kind, string title, string text)
        {
            if(kind == "Open" || kind == "Save")
            {
                using(FileDialog dialog = kind == "Open" ? new OpenFileDialog() : (FileDialog)new SaveFileDialog())
                {
                    dialog.Title = title;
                    dialog.FileName = text;
                    return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : null;
                }
            }
            return MessageBox.Show(this, text, title, (MessageBoxButtons)Enum.Parse(typeof(MessageBoxButtons), kind)).ToString();
        }
        #endregion

        #region The IDE's services: IServiceProvider, SVsRegisterEditors, SVsUIShell, SVsRunningDocumentTable
        /// <summary>
        /// Answers a service by its GUID; unknown services answer E_NOINTERFACE.
        /// </summary>
        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            ppvObject = IntPtr.Zero;
            if(!_services.TryGetValue(guidService, out object service))
            {
                return VSConstants.E_NOINTERFACE;
            }
            ppvObject = Marshal.GetIUnknownForObject(service);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Registers an editor factory.
        /// </summary>
        public int RegisterEditor(ref Guid rguidEditor, IVsEditorFactory pEF, out uint pdwCookie)
        {
            _editorFactories[rguidEditor] = pEF;
            pdwCookie = (uint)_editorFactories.Count;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Creates a tool window's frame: a tab page holding the pane's window, shown in the tool window area.
        /// </summary>
        public int CreateToolWindow(uint grfCTW, uint dwToolWindowId, object punkTool, ref Guid rclsidTool, ref Guid rguidPersistenceSlot,
            ref Guid rguidAutoActivate, IOleServiceProvider psp, string pszCaption, int[] pfDefPos, out IVsWindowFrame ppWindowFrame)
        {
            var page = new TabPage(pszCaption);
            var window = (Control)((WindowPane)punkTool).Window;
            window.Dock = DockStyle.Fill;
            page.Controls.Add(window);
            ppWindowFrame = (IVsWindowFrame)ServiceProxy.Wrap(new WindowFrame(_toolTabs, page));
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Shows the wait cursor until the current work is done.
        /// </summary>
        public int SetWaitCursor()
        {
            Cursor.Current = Cursors.WaitCursor;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Shows a message box through <see cref="Ask"/>; the result is the button's IDOK, IDYES... value.
        /// </summary>
        public int ShowMessageBox(uint dwCompRole, ref Guid rclsidComp, string pszTitle, string pszText, string pszHelpFile, uint dwHelpContextID,
            OLEMSGBUTTON msgbtn, OLEMSGDEFBUTTON msgdefbtn, OLEMSGICON msgicon, int fSysAlert, out int pnResult)
        {
            pnResult = (int)(DialogResult)Enum.Parse(typeof(DialogResult), Ask(((MessageBoxButtons)msgbtn).ToString(), pszTitle, pszText));
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Saves a document: Save to its own file; Save As to a file the user names, which the document then takes;
        /// Save Copy As to a file the user names, keeping its own. A name without extension gets the document's.
        /// </summary>
        public int SaveDocDataToFile(VSSAVEFLAGS grfSave, object pPersistFile, string pszUntitledPath, out string pbstrDocumentNew, out int pfCanceled)
        {
            var persist = (IPersistFileFormat)pPersistFile;
            pbstrDocumentNew = pszUntitledPath;
            pfCanceled = 0;
            if(grfSave == VSSAVEFLAGS.VSSAVE_SaveAs || grfSave == VSSAVEFLAGS.VSSAVE_SaveCopyAs)
            {
                pbstrDocumentNew = Ask("Save", grfSave == VSSAVEFLAGS.VSSAVE_SaveAs ? "Save As" : "Save Copy As", pszUntitledPath);
                if(pbstrDocumentNew == null)
                {
                    pfCanceled = 1;
                    return VSConstants.S_OK;
                }
                if(!Path.HasExtension(pbstrDocumentNew))
                {
                    ErrorHandler.ThrowOnFailure(persist.GetFormatList(out string formats));
                    pbstrDocumentNew += Path.GetExtension(formats.Split('\n')[1]);
                }
                pbstrDocumentNew = Path.GetFullPath(pbstrDocumentNew);
            }
            int hr = persist.Save(pbstrDocumentNew, grfSave == VSSAVEFLAGS.VSSAVE_SaveCopyAs ? 0 : 1, 0);
            if(ErrorHandler.Succeeded(hr))
            {
                persist.SaveCompleted(pbstrDocumentNew);
                Document document = _documents.FirstOrDefault(d => d.Pane == pPersistFile);
                if(grfSave == VSSAVEFLAGS.VSSAVE_SaveAs && document != null)
                {
                    ErrorHandler.ThrowOnFailure(((IVsPersistDocData)pPersistFile).RenameDocData(0, null, 0, pbstrDocumentNew));
                    document.FileName = pbstrDocumentNew;
                    document.Page.Text = Path.GetFileName(pbstrDocumentNew);
                }
            }
            return hr;
        }

        /// <summary>
        /// Takes a sink for running document table events.
        /// </summary>
        public int AdviseRunningDocTableEvents(IVsRunningDocTableEvents pSink, out uint pdwCookie)
        {
            pdwCookie = _tableSinks.Keys.DefaultIfEmpty().Max() + 1;
            _tableSinks[pdwCookie] = pSink;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Drops a sink for running document table events.
        /// </summary>
        public int UnadviseRunningDocTableEvents(uint dwCookie)
        {
            return _tableSinks.Remove(dwCookie) ? VSConstants.S_OK : VSConstants.E_INVALIDARG;
        }

        /// <summary>
        /// Finds an open document by its file name.
        /// </summary>
        public int FindAndLockDocument(uint dwRDTLockType, string pszMkDocument, out IVsHierarchy ppHier, out uint pitemid, out IntPtr ppunkDocData, out uint pdwCookie)
        {
            Document document = _documents.FirstOrDefault(d => string.Equals(d.FileName, pszMkDocument, StringComparison.OrdinalIgnoreCase));
            ppHier = null;
            pitemid = VSConstants.VSITEMID_NIL;
            ppunkDocData = document == null ? IntPtr.Zero : Marshal.GetIUnknownForObject(document.Pane);
            pdwCookie = document?.Cookie ?? 0;
            return document == null ? VSConstants.S_FALSE : VSConstants.S_OK;
        }

        /// <summary>
        /// Takes the news that a document changed; every sink hears of it.
        /// </summary>
        public int NotifyDocumentChanged(uint docCookie, uint grfDocChanged)
        {
            foreach(var sink in _tableSinks.Values.ToList())
            {
                sink.OnAfterAttributeChange(docCookie, grfDocChanged);
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Unlocks a document; the stand-in keeps no locks.
        /// </summary>
        public int UnlockDocument(uint grfRDTLockType, uint dwCookie)
        {
            return VSConstants.S_OK;
        }
        #endregion

        /// <summary>
        /// Closes the open documents before the window closes; a cancelled close keeps the window.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            e.Cancel = _documents.ToList().Any(d => !CloseDocument(d));
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Closes the package once the window has closed, as the IDE does when it shuts down.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            ((IVsPackage)this.Package).Close();
            base.OnFormClosed(e);
        }
    }


    /// <summary>
    /// An open document: an entry of the running document table and a tab of the IDE.
    /// </summary>
    public sealed class Document
    {
        /// <summary>Gets or sets the document's file.</summary>
        public string FileName { get; set; }
        /// <summary>Gets or sets the document's cookie in the running document table.</summary>
        public uint Cookie { get; set; }
        /// <summary>Gets or sets the editor's pane, which is also the document's data.</summary>
        public object Pane { get; set; }
        /// <summary>Gets or sets the document's window frame.</summary>
        public WindowFrame Frame { get; set; }
        /// <summary>Gets or sets the tab that shows the document.</summary>
        public TabPage Page { get; set; }
    }


    /// <summary>
    /// The site of a document's editor pane: it answers SVsWindowFrame with the document's frame, and the rest as the IDE.
    /// </summary>
    public sealed class DocumentSite : IOleServiceProvider
    {
        #region Class Member Declarations
        private readonly IOleServiceProvider _ide;
        private readonly object _frame;
        #endregion

        /// <summary>
        /// Creates the site of a document with the given frame.
        /// </summary>
        public DocumentSite(IOleServiceProvider ide, object frame)
        {
            _ide = ide;
            _frame = frame;
        }

        /// <summary>
        /// Answers a service by its GUID.
        /// </summary>
        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            if(guidService == typeof(SVsWindowFrame).GUID)
            {
                ppvObject = Marshal.GetIUnknownForObject(_frame);
                return VSConstants.S_OK;
            }
            return _ide.QueryService(ref guidService, ref riid, out ppvObject);
        }
    }
}
