// Part of the stand-in IDE: the IDE services that the package framework and the package ask for, each a plain
// class with only the members they call, presented under its interop interface by ServiceProxy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;

namespace VisualStudioStandIn
{
    /// <summary>
    /// The activity log (SVsActivityLog): entries go to the standard error stream.
    /// </summary>
    public sealed class ActivityLog
    {
        /// <summary>
        /// Writes one entry.
        /// </summary>
        public int LogEntry(uint actType, string pszSource, string pszDescription)
        {
            Console.Error.WriteLine("[" + pszSource + "] " + pszDescription);
            return VSConstants.S_OK;
        }
    }


    /// <summary>
    /// The shell (SVsShell) and its task scheduler (SVsTaskSchedulerService).
    /// </summary>
    public sealed class Shell
    {
        #region Class Member Declarations
        private readonly JoinableTaskContext _taskContext = new JoinableTaskContext();
        #endregion

        /// <summary>
        /// Answers a shell property: the shell is never a zombie; other properties aren't known here.
        /// </summary>
        public int GetProperty(int propid, out object pvar)
        {
            pvar = false;
            return propid == (int)__VSSPROPID.VSSPROPID_Zombie ? VSConstants.S_OK : VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// Gets the task context made on the UI thread.
        /// </summary>
        public object GetAsyncTaskContext()
        {
            return _taskContext;
        }
    }


    /// <summary>
    /// A window frame (IVsWindowFrame): a tab page in one of the IDE's tab controls.
    /// </summary>
    public sealed class WindowFrame
    {
        #region Class Member Declarations
        private readonly TabControl _owner;
        #endregion

        /// <summary>
        /// Creates the frame of the given page, shown in the given tab control.
        /// </summary>
        public WindowFrame(TabControl owner, TabPage page)
        {
            _owner = owner;
            this.Page = page;
        }

        /// <summary>
        /// Gets the tab page that shows the frame's window.
        /// </summary>
        public TabPage Page { get; }

        /// <summary>
        /// Shows the frame and makes it the selected one.
        /// </summary>
        public int Show()
        {
            ShowNoActivate();
            _owner.SelectedTab = this.Page;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Shows the frame, leaving the selection as it is.
        /// </summary>
        public int ShowNoActivate()
        {
            if(!_owner.TabPages.Contains(this.Page))
            {
                _owner.TabPages.Add(this.Page);
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Hides the frame.
        /// </summary>
        public int Hide()
        {
            _owner.TabPages.Remove(this.Page);
            Reselect(_owner);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Shows the selected tab again after another one was removed: Mono leaves it selected but hidden.
        /// </summary>
        public static void Reselect(TabControl tabs)
        {
            int selected = Math.Min(tabs.SelectedIndex, tabs.TabCount - 1);
            tabs.SelectedIndex = -1;
            tabs.SelectedIndex = selected;
        }

        /// <summary>
        /// Takes a frame property; the stand-in's frames have no further looks.
        /// </summary>
        public int SetProperty(int propid, object var)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Takes a sink for frame events; the stand-in sends none.
        /// </summary>
        public int Advise(IVsWindowFrameNotify pNotify, out uint pdwCookie)
        {
            pdwCookie = 1;
            return VSConstants.S_OK;
        }
    }


    /// <summary>
    /// File change notifications (SVsFileChangeEx): each advised file is watched and its changes of time or size
    /// are reported to its sink on the UI thread.
    /// </summary>
    public sealed class FileChangeService
    {
        #region Class Member Declarations
        private readonly Control _uiThread;
        private readonly Dictionary<uint, Watch> _watches = new Dictionary<uint, Watch>();
        private uint _lastCookie;
        #endregion

        /// <summary>
        /// Creates the service; changes are reported on the thread of the given control.
        /// </summary>
        public FileChangeService(Control uiThread)
        {
            _uiThread = uiThread;
        }

        /// <summary>
        /// Starts watching a file.
        /// </summary>
        public int AdviseFileChange(string pszMkDocument, uint grfFilter, IVsFileChangeEvents pFCE, out uint pvsCookie)
        {
            var watch = new Watch { FileName = pszMkDocument, Sink = pFCE, Stamp = Stamp(pszMkDocument) };
            string fullPath = Path.GetFullPath(pszMkDocument);
            watch.Watcher = new FileSystemWatcher(Path.GetDirectoryName(fullPath), Path.GetFileName(fullPath));
            watch.Watcher.Changed += (sender, e) => _uiThread.BeginInvoke((Action)(() => Check(watch)));
            watch.Watcher.Created += (sender, e) => _uiThread.BeginInvoke((Action)(() => Check(watch)));
            watch.Watcher.EnableRaisingEvents = true;
            pvsCookie = ++_lastCookie;
            _watches[pvsCookie] = watch;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Stops watching.
        /// </summary>
        public int UnadviseFileChange(uint VSCOOKIE)
        {
            if(!_watches.TryGetValue(VSCOOKIE, out Watch watch))
            {
                return VSConstants.E_INVALIDARG;
            }
            watch.Watcher.Dispose();
            _watches.Remove(VSCOOKIE);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Takes the file as it is now as known, so changes made so far aren't reported.
        /// </summary>
        public int SyncFile(string pszMkDocument)
        {
            foreach(var watch in _watches.Values.Where(w => string.Equals(w.FileName, pszMkDocument, StringComparison.OrdinalIgnoreCase)))
            {
                watch.Stamp = Stamp(pszMkDocument);
            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Suspends (non-zero) or resumes the reports of one watch.
        /// </summary>
        public int IgnoreFile(uint VSCOOKIE, string pszMkDocument, int fIgnore)
        {
            if(!_watches.TryGetValue(VSCOOKIE, out Watch watch))
            {
                return VSConstants.E_INVALIDARG;
            }
            watch.Ignored = fIgnore != 0;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Gets the names of the files being watched.
        /// </summary>
        public IEnumerable<string> WatchedFiles
        {
            get { return _watches.Values.Select(w => w.FileName); }
        }

        private void Check(Watch watch)
        {
            string stamp = Stamp(watch.FileName);
            if(watch.Ignored || !_watches.ContainsValue(watch) || stamp == watch.Stamp)
            {
                return;
            }
            watch.Stamp = stamp;
            watch.Sink.FilesChanged(1, new[] { watch.FileName }, new[] { (uint)(_VSFILECHANGEFLAGS.VSFILECHG_Time | _VSFILECHANGEFLAGS.VSFILECHG_Size) });
        }

        private static string Stamp(string fileName)
        {
            var info = new FileInfo(fileName);
            return info.Exists ? info.LastWriteTimeUtc.Ticks + "/" + info.Length : string.Empty;
        }

        /// <summary>
        /// One advised file: its name as advised, its sink, its watcher, its last known time and size, and whether
        /// its reports are suspended.
        /// </summary>
        private sealed class Watch
        {
            public string FileName;
            public IVsFileChangeEvents Sink;
            public FileSystemWatcher Watcher;
            public string Stamp;
            public bool Ignored;
        }
    }


    /// <summary>
    /// Save permission (SVsQueryEditQuerySave), answered from the file's read-only attribute.
    /// </summary>
    public sealed class QueryEditQuerySave
    {
        /// <summary>
        /// Saving is allowed unless the file is read-only, which forces a Save As.
        /// </summary>
        public int QuerySaveFile(string pszMkDocument, uint rgf, VSQEQS_FILE_ATTRIBUTE_DATA[] pFileInfo, out uint pdwQSResult)
        {
            bool readOnly = File.Exists(pszMkDocument) && new FileInfo(pszMkDocument).IsReadOnly;
            pdwQSResult = (uint)(readOnly ? tagVSQuerySaveResult.QSR_ForceSaveAs : tagVSQuerySaveResult.QSR_SaveOK);
            return VSConstants.S_OK;
        }
    }


    /// <summary>
    /// Package resources (SVsResourceManager): "@101" is string 101 of the package's VSPackage resources.
    /// </summary>
    public sealed class PackageResources
    {
        #region Class Member Declarations
        private readonly object _package;
        #endregion

        /// <summary>
        /// Creates the service for the given package.
        /// </summary>
        public PackageResources(object package)
        {
            _package = package;
        }

        /// <summary>
        /// Reads a string of the package with the given GUID.
        /// </summary>
        public int LoadResourceString(ref Guid guidPackage, int culture, string pszResourceName, out string pbstrValue)
        {
            pbstrValue = null;
            if(guidPackage != _package.GetType().GUID)
            {
                return VSConstants.E_INVALIDARG;
            }
            pbstrValue = new ResourceManager("VSPackage", _package.GetType().Assembly).GetString(pszResourceName.TrimStart('@'));
            return pbstrValue == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }
    }


    /// <summary>
    /// The automation model (EnvDTE.DTE) as far as the package uses it: the solution and its projects.
    /// </summary>
    public sealed class Dte
    {
        /// <summary>
        /// Gets the open solution.
        /// </summary>
        public Solution Solution { get; } = new Solution();
    }


    /// <summary>
    /// The solution (EnvDTE.Solution): a list of project files.
    /// </summary>
    public sealed class Solution
    {
        /// <summary>
        /// Raised when the list of projects changed.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Gets the solution's projects.
        /// </summary>
        public ProjectList Projects { get; } = new ProjectList();

        /// <summary>
        /// Gets whether a solution is open: true once it holds a project.
        /// </summary>
        public bool IsOpen
        {
            get { return this.Projects.Items.Count > 0; }
        }

        /// <summary>
        /// Adds an existing project file; with <paramref name="Exclusive"/> a new solution is started with it.
        /// </summary>
        public Project AddFromFile(string FileName, bool Exclusive)
        {
            if(!File.Exists(FileName))
            {
                throw new COMException("The project file '" + FileName + "' doesn't exist.", VSConstants.E_INVALIDARG);
            }
            if(Exclusive)
            {
                this.Projects.Items.Clear();
            }
            var project = new Project { FullName = Path.GetFullPath(FileName) };
            this.Projects.Items.Add(project);
            this.Changed?.Invoke(this, EventArgs.Empty);
            return project;
        }
    }


    /// <summary>
    /// The projects of the solution (EnvDTE.Projects); enumerating them gives EnvDTE.Project objects.
    /// </summary>
    public sealed class ProjectList
    {
        /// <summary>
        /// Gets the projects.
        /// </summary>
        public List<Project> Items { get; } = new List<Project>();

        /// <summary>
        /// Enumerates the projects under their interop interface.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return this.Items.Select(ServiceProxy.Wrap).ToList().GetEnumerator();
        }
    }


    /// <summary>
    /// A project of the solution (EnvDTE.Project).
    /// </summary>
    public sealed class Project
    {
        /// <summary>
        /// Gets or sets the project file's full path.
        /// </summary>
        public string FullName { get; set; }
    }


    /// <summary>
    /// The shell's properties, read by the editor through reflection: the current theme.
    /// </summary>
    public sealed class ShellProperties
    {
        /// <summary>
        /// Gets or sets the current theme.
        /// </summary>
        public Theme CurrentTheme { get; set; }
    }


    /// <summary>
    /// An IDE theme.
    /// </summary>
    public sealed class Theme
    {
        /// <summary>
        /// Gets or sets the theme's id.
        /// </summary>
        public Guid ThemeId { get; set; }
    }
}
