namespace BRINENOR.LLBLGen.Pro.VSNet.LLBLGenProVSIXPackage
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ComponentModel.Design;
    using System.Windows.Forms;

    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using System.Windows;
    using TextManager = Microsoft.VisualStudio.TextManager.Interop;
    using System.Collections.Generic;
    using BRINENOR.LLBLGen.Pro.VSNetIntegrationSupport;

    /// <summary>
    /// This class implements the VSIP editor pane. It is derived from the VSIP WindowPane class. <br/>
    /// Implements the IVsPersistDocData, IPersistFileFormat, IVsFileChangeEvents, IVsDocDataFileChangeControl and IVsFileBackup. <br/>
    /// These interfaces are implemented to support use of the standard Open, Save, and Save As commands from the File menu. <br/>
    /// IVsPersistDocData is the primary interface; it inherits from many of the other interfaces, including IPersistFileFormat.
    /// </summary>
    [ComVisible(true)]
    public sealed class EditorPane : WindowPane, IVsPersistDocData, IPersistFileFormat, IVsFileChangeEvents, IVsDocDataFileChangeControl, TextManager.IVsFileBackup
    {
        #region Fields

        /// <summary>
        /// The format type index of our document. Currently only one format is supported;
        /// when more formats are supported this index must be used to determine which type of file must be stored.
        /// </summary>
        private const uint MyFormatIndex = 0;

        /// <summary>
        /// The LLBLGen Pro Project file extension
        /// </summary>
        private const string LLBLGenProProjectFileExtension = ".llblgenproj";

        /// <summary>
        /// Instance of the LLBLGenPro visual studio.NET package object. Used to interact with visual studio.NET. 
        /// </summary>
        private LLBLGenProVSIXPackage _packageInstance;

        /// <summary>
        /// Indicates whether or not the file has changes relative to the file system.
        /// </summary>
        private bool _isDirty;

        /// <summary>
        /// filename of the document stored in the file.
        /// </summary>
        private string _fileName = string.Empty;

        /// <summary>
        /// flag to check whether we already sited to the VS shell or not.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// flag used to prevent circular calls to the querysave functions
        /// </summary>
        private bool _gettingCheckoutStatus;

        /// <summary>
        /// Control that allows windows to be docked inside the LLBLgen Pro Win32 Form.
        /// </summary>
        private IIntegrationController _integrationController;

        /// <summary>
        /// Visual studio.net filechange service object.
        /// </summary>
        private IVsFileChangeEx _vsFileChangeEx;

        /// <summary>
        /// properties of the editor pane object. Is passed around by a selectioncontainer object
        /// </summary>
        private SelectionContainer _selectionContainer;

        /// <summary>
        /// Flag to watch for file changes.
        /// </summary>
        private bool _fileChangedTimerSet;

        /// <summary>
        /// Used to control whether physical file changes should be ignored or not.
        /// </summary>
        private int _ignoreFileChangeLevel;

        /// <summary>
        /// Used to track whether the backup file needs updating or not.
        /// </summary>
        private bool _backupObsolete = true;

        /// <summary>
        /// Cookie used by visual studio to track file changes.
        /// </summary>
        private uint _vsFileChangeCookie;

        /// <summary>
        /// Cookie used by visual studio to track document changes.
        /// </summary>
        private uint _docCookie;

        /// <summary>
        /// Timer component used to watch for changes to the file. 
        /// </summary>
        private Timer _fileChangeTrigger = new Timer();

        #endregion
        #region Class Methods

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="package">LLBLGenProVSIXPackage instance. Used to interact with Visual Studio.Net.</param>
        public EditorPane(LLBLGenProVSIXPackage package) : base(null)
        {
            this.Init(package);
        }

        /// <summary>
        /// Notifies designer tab that it has been activated.
        /// </summary>
        internal void EditorActivated()
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            _integrationController.SwitchToOurContext();
            SetCurrentTheme();
            SetToolWindowContents();
        }

        internal string GetResourceString(string resourceName)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // This needs the pane to be sited. Without the resource manager service it throws
            // rather than returning null.
            IVsResourceManager resourceManager = this.GetService(typeof(SVsResourceManager)) as IVsResourceManager;
            if(resourceManager == null)
            {
                throw new InvalidOperationException("Could not get SVsResourceManager service. Make sure the package is Sited before calling this method");
            }
            string resourceValue;
            Guid packageGuid = _packageInstance.GetType().GUID;
            ErrorHandler.ThrowOnFailure(resourceManager.LoadResourceString(ref packageGuid, -1, resourceName, out resourceValue));
            return resourceValue;
        }


        /// <summary>
        /// override this method to provide the editor pane's clean up code
        /// </summary>
        /// <param name="disposing">True if called from Dispose and false if called from Finalize</param>
        protected override void Dispose(bool disposing)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            try
            {
                if(disposing)
                {
                    //notify environment that we're shutting down
                    if(_integrationController != null)
                    {
                        _integrationController.Dispose();
                    }

                    if (_fileChangeTrigger != null)
                    {
                        _fileChangeTrigger.Dispose();
                        _fileChangeTrigger = null;
                    }

                    // Watching stops before the controller's main window is disposed. The
                    // controller itself has already been disposed above, and this order is kept
                    // because MainWindowObject is read from it afterwards.
                    SetFileChangeNotification(null, false);

                    if ((_integrationController != null) && (_integrationController.MainWindowObject != null))
                    {
                        _integrationController.MainWindowObject.Dispose();
                        _integrationController = null;
                    }

                    if (_fileChangeTrigger != null)
                    {
                        _fileChangeTrigger.Dispose();
                        _fileChangeTrigger = null;
                    }

                    // Prevent finalizer from being called because the .Close() method will release all resources.
                    GC.SuppressFinalize(this);
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// override this method to take care of cleanup when the designer window gets closed.
        /// </summary>
        protected override void OnClose()
        {
            // The switch happens before unregistering and clearing the tool windows, so those
            // steps act in this designer's context.
            _integrationController.SwitchToOurContext();
            if (_packageInstance != null)
            {
                _packageInstance.UnregisterDocCookie(_docCookie);
            }

            if (_integrationController.MainWindowObject != null)
            {
                _integrationController.MainWindowObject.MdiChildActivated -= new EventHandler(MainWindowObject_MdiChildActivated);
            }

            // The shared tool windows are emptied and hidden, so they do not keep showing controls
            // that belong to this pane after its main window closes.
            ResetToolWindows();

            _integrationController.CloseMainWindow();

            base.OnClose();
        }

        /// <summary>
        /// Notifies the Visual Studio shell that our document has been changed.
        /// </summary>
        private void NotifyDocChanged()
        {
            // Don't notify the shell if we aren't sited yet
            if(_fileName.Length == 0)
            {
                return;
            }

            ThreadHelper.ThrowIfNotOnUIThread();
            IVsRunningDocumentTable runningDocTable = this.GetService(typeof(SVsRunningDocumentTable)) as IVsRunningDocumentTable;
  
            IntPtr docData = IntPtr.Zero;
            try
            {
                IVsHierarchy hierarchy;
                uint itemId;
                // The lookup stores the cookie in the field and re-registers it with the package,
                // so OnClose later unregisters the cookie found most recently.
                int result = runningDocTable.FindAndLockDocument((uint)_VSRDTFLAGS.RDT_NoLock, _fileName, out hierarchy, out itemId, out docData, out _docCookie);
                ErrorHandler.ThrowOnFailure(result);

                // Cache cookie for future use
                _packageInstance.RegisterDocCookie(this, _docCookie);

                // Notify the shell of the change
                result = runningDocTable.NotifyDocumentChanged(_docCookie, (uint)__VSRDTATTRIB.RDTA_DocDataReloaded);
                // The lock is released before the notify result is checked. This way a failed
                // notify does not leave the document locked.
                ErrorHandler.ThrowOnFailure(runningDocTable.UnlockDocument((uint)_VSRDTFLAGS.RDT_NoLock, _docCookie));
                ErrorHandler.ThrowOnFailure(result);
            }
            finally
            {
                // The document data pointer returned by the lookup holds a COM reference. It is
                // released on every path, including when an exception is thrown.
                if ( docData != IntPtr.Zero )
                {
                    Marshal.Release(docData);
                }
            }
        }

        #endregion

        #region inherited Methods

        int IPersist.GetClassID(out Guid pClassID)
        {
            pClassID = GuidList.guidLLBLGenProVSIXPackageEditorFactory;
            return VSConstants.S_OK;
        }

        private void SetupToolWindows()
        {
            _packageInstance.ShowProjectExplorerWindow();
            _packageInstance.ShowCatalogExplorerWindow();
            _packageInstance.ShowApplicationOutputWindow();
            _packageInstance.ShowErrorsAndWarningsWindow();
            _packageInstance.ShowActionSuggestionsWindow();

            SetToolWindowContents();
        }

        private void SetToolWindowContents()
        {
            if(_initialized)
            {
                _packageInstance.SetProjectExplorerContent(_integrationController.GetProjectExplorer());
                _packageInstance.SetCatalogExplorerContent(_integrationController.GetCatalogExplorer());
                _packageInstance.SetApplicationOutputContent(_integrationController.GetApplicationOutput());
                _packageInstance.SetErrorsAndWarningsContent(_integrationController.GetErrorPane());
                _packageInstance.SetAvailableActionsContent(_integrationController.GetFeatureHints());
            }
        }

        private void ResetToolWindows()
        {
            _packageInstance.SetProjectExplorerContent(null);
            _packageInstance.SetCatalogExplorerContent(null);
            _packageInstance.SetApplicationOutputContent(null);
            _packageInstance.SetErrorsAndWarningsContent(null);
            _packageInstance.SetAvailableActionsContent(null);
            _packageInstance.HideToolWindows();
        }

        private void ObtainIntegrationController()
        {
            // The designer assembly is loaded from the installation folder at runtime. Its entry
            // type and static StartFromVSNet method must exist with these exact names, or this
            // throws.
            Assembly genProAssembly = Assembly.LoadFrom(Path.Combine(LLBLGenProVSIXPackage.LLBLGenProInstallationFolder, "LLBLGenPro.exe"));
            Type programType = genProAssembly.GetType("BRINENOR.LLBLGen.Pro.Gui.Program");

            MethodInfo startMethodInfo = programType.GetMethod("StartFromVSNet", BindingFlags.Static | BindingFlags.Public);

            _integrationController = (IIntegrationController)startMethodInfo.Invoke(null, new object[] { LLBLGenProVSIXPackage.LLBLGenProInstallationFolder });

            if (_integrationController != null)
            {
                _integrationController.ProjectChanged += new EventHandler(_integrationController_ProjectChanged);
                _integrationController.UndoRedoButtonsStateSet += new EventHandler(_integrationController_UndoRedoButtonsStateSet);
                _integrationController.VSNetProjectsCreated += new EventHandler<VsNetProjectsEventArgs>(_integrationController_VSNetProjectsCreated);
            }
        }

        private void _integrationController_VSNetProjectsCreated(object sender, VsNetProjectsEventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            this._packageInstance.AddVsNetProjectsToSolution(e.VSNetProjectsCreated);
        }

        private void _integrationController_UndoRedoButtonsStateSet(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // QueryStatus is re-run for Undo and Redo so that their enabled state follows the
            // designer's undo stack.
            Guid standardCommandsGuid = VSConstants.GUID_VSStandardCommandSet97;
            OLECMD[] cmds = new OLECMD[2];
            cmds[0].cmdID = (uint)VSConstants.VSStd97CmdID.Undo;
            cmds[1].cmdID = (uint)VSConstants.VSStd97CmdID.Redo;

            ((IOleCommandTarget)this).QueryStatus(ref standardCommandsGuid, 2, cmds, IntPtr.Zero);
        }

        private void _integrationController_ProjectChanged(object sender, EventArgs e)
        {
            _isDirty = true;
            _backupObsolete = true;
        }

        /// <summary>
        /// Invoked when the file changed timer expires.
        /// </summary>
        /// <param name="sender">observed sender</param>
        /// <param name="e">event args</param>
        private void OnFileChangeEvent(object sender, EventArgs e)
        {
            // The timer is disabled first so that the one-second tick fires only once, even while
            // the modal message box below is pumping messages.
            _fileChangeTrigger.Enabled = false;
            ThreadHelper.ThrowIfNotOnUIThread();
            
            string strText = GetResourceString("@101");

            IVsUIShell uiShell = GetService(typeof(SVsUIShell)) as IVsUIShell;
            int res = 0;
            Guid guid = Guid.Empty;
            if (uiShell != null)
            {
               ErrorHandler.ThrowOnFailure(uiShell.ShowMessageBox(0, ref guid, this._fileName, strText, null, 
                      0, OLEMSGBUTTON.OLEMSGBUTTON_YESNOCANCEL, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST, 
                      OLEMSGICON.OLEMSGICON_QUERY, 0, out res));
            }
            // The prompt is shown only when the shell service is available. If it is missing, res
            // stays 0 and no reload happens.
            if (res == (int)VSConstants.MessageBoxResult.IDYES)
            {
                ErrorHandler.ThrowOnFailure(((IVsPersistDocData)this).ReloadDocData(0));
            }

            // The flag is cleared only after the prompt and the optional reload. A disk change
            // that arrives while the dialog is open therefore does not start a second timer.
            _fileChangedTimerSet = false;
        }

        /// <summary>
        /// Queries VSStd2KEditor service to see if the file is checked out or can be checked out.
        /// </summary>
        /// <returns>True or false if the file can be edited or not</returns>
        private bool CanEditFile()
        {
            // This is the recursion guard described below. A nested query made while the checkout
            // dialog is open reports "cannot edit" instead of opening another dialog.
            if (_gettingCheckoutStatus)
            {
                return false;
            }

            ThreadHelper.ThrowIfNotOnUIThread();
            
            try
            {
                _gettingCheckoutStatus = true;

                IVsQueryEditQuerySave2 queryEditQuerySave = GetService(typeof(SVsQueryEditQuerySave)) as IVsQueryEditQuerySave2;

                // Now call the QueryEdit method to find the edit status of this file
                string[] documents = { this._fileName };

                // Note that this function can popup a dialog to ask the user to checkout the file.
                // When this dialog is visible, it is possible to receive other request to change
                // the file and this is the reason for the recursion guard.
                uint result, outFlags;
                var hr = queryEditQuerySave.QueryEditFiles(0,
                    1, // 1 file
                    documents,
                    null, //// We don't care about the flags
                    null, //// We don't care about the flags
                    out result,
                    out outFlags);

                // A failed HRESULT and any result other than QER_EditOK are both treated as not
                // editable.
                if (ErrorHandler.Succeeded(hr) && result == (uint)tagVSQueryEditResult.QER_EditOK)
                {
                    // In this case (and only in this case) we can return true from this function.
                    return true;
                }
            }
            finally
            {
                _gettingCheckoutStatus = false;
            }

            return false;
        }

        /// <summary>
        /// Complete the initial setup of the pane, called by the LLBLGenProVSIXPackage
        /// </summary>
        /// <param name="package">Visual Studio package</param>
        private void Init(LLBLGenProVSIXPackage package)
        {
            this._packageInstance = package;
            this._gettingCheckoutStatus = false;
            this._initialized = false;

            //Always allow invokes. Editor panes are created on a background thread by VS.
            //Doesn't work if set on only once either when launching the main window
            Control.CheckForIllegalCrossThreadCalls = false;

            ArrayList objectList = new ArrayList();
            EditorProperties editorObj = new EditorProperties(this);
            objectList.Add(editorObj);
            this._selectionContainer = new SelectionContainer(true, false);
            this._selectionContainer.SelectableObjects = objectList;
            this._selectionContainer.SelectedObjects = objectList;

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditorPane));

            //Create the instance of our designer winform
            ObtainIntegrationController();

            _integrationController.CallOnLoadOnMainWindow();
            resources.ApplyResources(_integrationController.MainWindowObject, "_designerMainWindow", CultureInfo.CurrentUICulture);

            //now link the services needed
            SetupCommands();

            // The flag is set before SetupToolWindows, because SetToolWindowContents fills the
            // windows only once it is true.
            _initialized = true;
            SetupToolWindows();
            if (_integrationController.MainWindowObject != null)
            {
                _integrationController.MainWindowObject.MdiChildActivated += new EventHandler(MainWindowObject_MdiChildActivated);
            }
        }

        /// <summary>
        /// Setup undo-redo support for Undo and Redo
        /// </summary>
        private void SetupCommands()
        {
            // get the menu service from the service provider
            IMenuCommandService mcs = this.GetService(typeof(IMenuCommandService)) as IMenuCommandService;
            // now add the undo-redo commands.
            if(null != mcs)
            {
                // Menu Edit->Undo
                AddCommand(mcs, VSConstants.GUID_VSStandardCommandSet97, (int) VSConstants.VSStd97CmdID.Undo, new EventHandler(OnUndo), new EventHandler(OnQueryUndo));
                // Menu Edit->Redo
                AddCommand(mcs, VSConstants.GUID_VSStandardCommandSet97, (int) VSConstants.VSStd97CmdID.Redo, new EventHandler(OnRedo), new EventHandler(OnQueryRedo));
                // Standard Toolbar Undo
                AddCommand(mcs, VSConstants.GUID_VSStandardCommandSet97, (int) VSConstants.VSStd97CmdID.MultiLevelUndo, new EventHandler(OnUndo), new EventHandler(OnQueryUndo));
                // Standard Toolbar Redo
                AddCommand(mcs, VSConstants.GUID_VSStandardCommandSet97, (int) VSConstants.VSStd97CmdID.MultiLevelRedo, new EventHandler(OnRedo), new EventHandler(OnQueryRedo));
            }
        }

        private static void AddCommand(IMenuCommandService mcs, Guid menuGroup, int cmdID, EventHandler commandEvent, EventHandler queryEvent)
        {
            CommandID menuCommandID = new CommandID(menuGroup, cmdID);
            OleMenuCommand menuItem = new OleMenuCommand(commandEvent, menuCommandID);
            if(queryEvent != null)
            {
                menuItem.BeforeQueryStatus += queryEvent;
            }
            mcs.AddCommand(menuItem);
        }

        /// <summary>
        /// Sets the state of the Undo-Button.
        /// </summary>
        private void OnQueryUndo(object sender, EventArgs e)
        {
            ((OleMenuCommand)sender).Enabled = ((this._integrationController != null) && (this._integrationController.CanUndo));
        }

        /// <summary>
        /// Performs the Undo-Command from Visual Studio.
        /// </summary>
        private void OnUndo(object sender, EventArgs e)
        {
            if (this._integrationController != null)
            {
                this._integrationController.PerformUndo();
            }
        }

        /// <summary>
        /// Sets the state of the Redo-Button.
        /// </summary>
        private void OnQueryRedo(object sender, EventArgs e)
        {
            ((OleMenuCommand)sender).Enabled = ((this._integrationController != null) && (this._integrationController.CanRedo));
        }

        /// <summary>
        /// Performs the Redo-Command from Visual Studio.
        /// </summary>
        private void OnRedo(object sender, EventArgs e)
        {
            if (this._integrationController != null)
            {
                this._integrationController.PerformRedo();
            }
        }

        #endregion

        #region IPersistFileFormat interface methods

        // For a description of the IPersistFileFormat interface
        // look at the files in the VisualStudio SDK\VisualStudioIntegration\Common\Source\CPP\VSDesigner\Designer

        /// <summary>
        /// Notify the editor that it was saved successfully.
        /// </summary>
        /// <param name="pszFilename">Filename.</param>
        /// <returns>S_OK</returns>
        int IPersistFileFormat.SaveCompleted(string pszFilename)
        {
            return VSConstants.S_OK;
        }


        /// <summary>
        /// This method returns the class ID of the current file type.
        /// </summary>
        /// <param name="pClassID">Class ID</param>
        /// <returns>S_OK</returns>
        int IPersistFileFormat.GetClassID(out Guid pClassID)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            ErrorHandler.ThrowOnFailure(((IPersist)this).GetClassID(out pClassID));
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Returns the current filename that is open.
        /// </summary>
        /// <param name="ppszFilename">Current filename.</param>
        /// <param name="pnFormatIndex">Current format index.</param>
        /// <returns>S_OK</returns>
        int IPersistFileFormat.GetCurFile(out string ppszFilename, out uint pnFormatIndex)
        {
            pnFormatIndex = MyFormatIndex;
            ppszFilename = _fileName;
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Initializes a newly created file.
        /// </summary>
        /// <param name="nFormatIndex">Format index.</param>
        /// <returns>E_INVALIDARG or S_OK</returns>
        int IPersistFileFormat.InitNew(uint nFormatIndex)
        {
            if (nFormatIndex != MyFormatIndex)
            {
                return VSConstants.E_INVALIDARG;
            }
            this._isDirty = true;
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Returns file extensions supported.
        /// </summary>
        /// <param name="ppszFormatList">File extensions.</param>
        /// <returns>S_OK</returns>
        int IPersistFileFormat.GetFormatList(out string ppszFormatList)
        {
            // The list has the form "description\npattern\n\n". For example: "LLBLGen Pro Project
            // files (*.llblgenproj)\n*.llblgenproj\n\n".
            char c = '\x0a';  // formatlist is separated with '\n' and terminated with "\n\n", so create the string this way.
            ppszFormatList = string.Format(CultureInfo.InvariantCulture, "LLBLGen Pro Project files (*{0}){1}*{0}{1}{1}", LLBLGenProProjectFileExtension, c);
            return VSConstants.S_OK;
        }


        /// <summary>
        /// This method loads and reloads the DocData. This method loads the document
        /// from the passed filename in the file system. If the editor pane is already loaded,
        /// close it first and then load it.
        /// </summary>
        /// <param name="pszFilename">Filename.</param>
        /// <param name="grfMode">Whether to open the file with Read or Read/Write access.</param>
        /// <param name="fReadOnly">Open as read-only.</param>
        /// <returns>
        /// S_OK if it succeeds otherwise it returns an error.
        /// </returns>
        int IPersistFileFormat.Load(string pszFilename, uint grfMode, int fReadOnly)
        {
            if (pszFilename == null)
            {
                return VSConstants.E_INVALIDARG;
            }

            ThreadHelper.ThrowIfNotOnUIThread();
            // Display the wait cursor while the project is loading
            var vsShell = GetService(typeof(SVsUIShell)) as IVsUIShell;
            if (vsShell != null)
            {
                vsShell.SetWaitCursor();
            }

            // The dirty flag is cleared before loading so the load does not trigger a save prompt.
            // It is put back only when the load fails, so a successful reload discards unsaved
            // changes.
            bool dirty = _isDirty;
            // Clear the dirty flag to avoid dialog box asking to save changes
            _isDirty = false;

            if(!_integrationController.LoadProject(pszFilename))
            {
                _isDirty = dirty;
                return VSConstants.E_FAIL;
            }

            // File watching is refreshed only when the path actually changes, compared
            // case-insensitively. A reload of the same file keeps the existing subscription, and
            // the running document table is told of every load.
            if (string.IsNullOrEmpty(this._fileName) || string.Compare(this._fileName, pszFilename, true, CultureInfo.CurrentCulture) != 0)
            {
                this._fileName = pszFilename;
                SetFileChangeNotification(pszFilename, true);
            }
            NotifyDocChanged();
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Returns whether the document has been modified.
        /// </summary>
        /// <param name="pfIsDirty">Non-zero if dirty.</param>
        /// <returns>S_OK for success.</returns>
        int IPersistFileFormat.IsDirty(out int pfIsDirty)
        {
            if (_isDirty)
            {
                pfIsDirty = 1;
            }
            else
            {
                pfIsDirty = 0;
            }
            return VSConstants.S_OK;
        }


        /// <summary>
        /// This method saves the DocData to the passed filename.
        /// </summary>
        /// <param name="pszFilename">Name of file.</param>
        /// <param name="fRemember">Whether pszFilename will now be the current file.</param>
        /// <param name="nFormatIndex">Format index of current format.</param>
        /// <returns>S_OK if it succeeds, otherwise it returns an error.</returns>
        int IPersistFileFormat.Save(string pszFilename, int fRemember, uint nFormatIndex)
        {
            int hr = VSConstants.S_OK;
            bool saveToCurrentFile = false;

            // A plain save: either no name was given or the name equals the current file. In that
            // case the current file is rewritten in place and always becomes remembered.
            if (pszFilename == null || pszFilename == this._fileName)
            {
                fRemember = 1;
                saveToCurrentFile = true;
            }

            ThreadHelper.ThrowIfNotOnUIThread();

            if (saveToCurrentFile)
            {
                // Change notifications for the file are suspended while it is written here, so our
                // own save does not come back as an external change and a reload prompt.
                SuspendFileChangeNotification(pszFilename, 1);
            }
            bool changeSaveResult = false;
            try
            {
                if (saveToCurrentFile)
                {
                    changeSaveResult = _integrationController.SaveProject();
                }
                else
                {
                    // This runs for a different target name. Whether that name is adopted as the
                    // current file is decided below by fRemember.
                    changeSaveResult = _integrationController.SaveProjectAs(pszFilename);
                }

                if (!changeSaveResult)
                {
                    hr = VSConstants.E_FAIL;
                }
            }
            catch (ArgumentException)
            {
                hr = VSConstants.E_FAIL;
            }
            catch (System.IO.IOException)
            {
                hr = VSConstants.E_FAIL;
            }
            finally
            {
                // This resumes notifications even when the save throws. Resuming first syncs the
                // file, so the write just made is not reported afterwards.
                if (saveToCurrentFile)
                {
                    SuspendFileChangeNotification(pszFilename, 0);
                }
            }

            if (VSConstants.E_FAIL == hr)
            {
                return hr;
            }

            if (fRemember != 0)
            {
                if (pszFilename != null)
                {
                    // When the remembered name changes, the watch moves from the old path to the
                    // new one. Unadvising first keeps the single cookie free, because
                    // SetFileChangeNotification only advises when no cookie is held.
                    if (!this._fileName.Equals(pszFilename))
                    {
                        SetFileChangeNotification(this._fileName, false);
                        SetFileChangeNotification(pszFilename, true);
                        this._fileName = pszFilename;
                    }
                }

                this._isDirty = false;
            }

            // The backup is marked up to date after any successful save, including a Save Copy As
            // that did not clear the dirty flag.
            _backupObsolete = false;

            return hr;
        }

        #endregion

        #region IVsPersistDocData interface methods

        // For a description of the IVsPersistDocData interface
        // look at the files in the VisualStudio SDK\VisualStudioIntegration\Common\Source\CPP\VSDesigner\Designer

        /// <summary>
        /// Indicates if there are no unsaved changes in the env.
        /// </summary>
        /// <param name="pfDirty">The value is set to 1 if it is dirty, otherwise it is set to 0.</param>
        /// <returns>S_OK if it succeeds.</returns>
        int IVsPersistDocData.IsDocDataDirty(out int pfDirty)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return ((IPersistFileFormat)this).IsDirty(out pfDirty);
        }


        /// <summary>
        /// Saves the DocData. Can prompt with a dialog if file has changed, and so on.
        /// </summary>
        /// <param name="dwSave">Save type.</param>
        /// <param name="pbstrMkDocumentNew">Path to the document saved.</param>
        /// <param name="pfSaveCanceled">Non-zero if the save was canceled.</param>
        /// <returns>S_OK if it succeeds.</returns>
        int IVsPersistDocData.SaveDocData(VSSAVEFLAGS dwSave, out string pbstrMkDocumentNew, out int pfSaveCanceled)
        {
            pbstrMkDocumentNew = null;
            pfSaveCanceled = 0;

            int hr = VSConstants.S_OK;

            ThreadHelper.ThrowIfNotOnUIThread();
            switch (dwSave)
            {
                case VSSAVEFLAGS.VSSAVE_Save:
                case VSSAVEFLAGS.VSSAVE_SilentSave:
                    IVsQueryEditQuerySave2 queryEditQuerySave = GetService(typeof(SVsQueryEditQuerySave)) as IVsQueryEditQuerySave2;

                    // Call QueryEditQuerySave
                    uint result = 0;
                    hr = queryEditQuerySave.QuerySaveFile(
                            this._fileName,     // filename
                            0,                   // flags
                            null,                // file attributes
                            out result);         // result

                    if (ErrorHandler.Failed(hr))
                    {
                        return hr;
                    }

                    // Process according to result from QuerySave
                    switch ((tagVSQuerySaveResult)result)
                    {
                        case tagVSQuerySaveResult.QSR_NoSave_Continue:
                            // In this case there is nothing to do.
                            break;

                        // A value of -1 is used as the non-zero "canceled" value reported back to
                        // the shell.
                        case tagVSQuerySaveResult.QSR_NoSave_Cancel:
                            // The user canceled the save.
                            pfSaveCanceled = -1;
                            break;

                        case tagVSQuerySaveResult.QSR_SaveOK:
                            // This value is returned if you have permission to edit the file.

                            // now we call back to the shell to do the actual save.

                            IVsUIShell uiShell = GetService(typeof(SVsUIShell)) as IVsUIShell;

                            hr = uiShell.SaveDocDataToFile(dwSave, this, this._fileName, out pbstrMkDocumentNew, out pfSaveCanceled);

                            if (ErrorHandler.Failed(hr))
                            {
                                return hr;
                            }

                            break;

                        case tagVSQuerySaveResult.QSR_ForceSaveAs:
                            // In this case the user doesn't have permission to write the file
                            ThreadHelper.ThrowIfNotOnUIThread();
                            uiShell = GetService(typeof(SVsUIShell)) as IVsUIShell;

                            //Force a "Save as"
                            hr = uiShell.SaveDocDataToFile(VSSAVEFLAGS.VSSAVE_SaveAs, this, this._fileName, out pbstrMkDocumentNew, out pfSaveCanceled);

                            if (ErrorHandler.Failed(hr))
                            {
                                return hr;
                            }
                            break;

                        default:
                            throw new System.NotSupportedException("Unsupported result from QEQS");

                    }
                    break;

                case VSSAVEFLAGS.VSSAVE_SaveAs:
                case VSSAVEFLAGS.VSSAVE_SaveCopyAs:

                    //make sure the file has the extension we custom define
                    if (string.Compare(LLBLGenProProjectFileExtension, Path.GetExtension(this._fileName), true, System.Globalization.CultureInfo.CurrentCulture) != 0)
                    {
                        this._fileName += LLBLGenProProjectFileExtension;
                    }

                    IVsUIShell shell = GetService(typeof(SVsUIShell)) as IVsUIShell;
                    hr = shell.SaveDocDataToFile(dwSave, this, this._fileName, out pbstrMkDocumentNew, out pfSaveCanceled);
                    if (ErrorHandler.Failed(hr))
                    {
                        return hr;
                    }

                    break;
                default:
                    throw new ArgumentException("Unsupported Save flag");

            }
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Loads a document in the DocData implementation.
        /// </summary>
        /// <param name="pszMkDocument">Name of the document to load. Can be null if it is a new document.</param>
        /// <returns>
        /// S_OK if it succeeds.
        /// </returns>
        int IVsPersistDocData.LoadDocData(string pszMkDocument)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // A null document name makes Load return E_INVALIDARG.
            return ((IPersistFileFormat)this).Load(pszMkDocument, 0, 0);
        }


        /// <summary>
        /// Gets the initial path to the document. Every new document is untitled, but this member initiates
        ///  a call to SetUntitledDocPath(). 
        /// </summary>
        /// <param name="pszDocDataPath">The Doc data path.</param>
        /// <returns>S_OK if it succeeds.</returns>
        int IVsPersistDocData.SetUntitledDocPath(string pszDocDataPath)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // New untitled documents always use format 0 and start out dirty.
            return ((IPersistFileFormat)this).InitNew(0);
        }


        /// <summary>
        /// Returns the guid that was set in GUIDEDITORTYPE.
        /// </summary>
        /// <param name="pClassID">Requested guid.</param>
        /// <returns>S_OK if it succeeds.</returns>
        int IVsPersistDocData.GetGuidEditorType(out Guid pClassID)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            return ((IPersistFileFormat)this).GetClassID(out pClassID);
        }


        /// <summary>
        /// Closes the docdata.
        /// </summary>
        /// <returns>
        /// S_OK if it succeeds.
        /// </returns>
        int IVsPersistDocData.Close()
        {
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Returns whether File/Revert should be enabled.
        /// </summary>
        /// <param name="pfReloadable">1 if file/revert should be enabled.</param>
        /// <returns>S_OK if it succeeds</returns>
        int IVsPersistDocData.IsDocDataReloadable(out int pfReloadable)
        {
            pfReloadable = 1;
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Renames the doc data based on File/Save As or File/New.
        /// </summary>
        /// <param name="grfAttribs">Contains info about the doc is handled, external, existing, etc.</param>
        /// <param name="pHierNew">Pointer to the hierarchy interface of the item that is renamed. See IVsHierarchy.</param>
        /// <param name="itemidNew">ItemID of the item that is renamed or added.</param>
        /// <param name="pszMkDocumentNew">Path to the new doc.</param>
        /// <returns>S_OK if it succeeds.</returns>
        int IVsPersistDocData.RenameDocData(uint grfAttribs, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew)
        {
            // Here give the chance to change a project's name.
            _integrationController.SetNewProjectFilename(pszMkDocumentNew);
            return VSConstants.S_OK;
        }


        /// <summary>
        /// Reloads a saved docData for the Reload dialog.
        /// </summary>
        /// <param name="grfFlags">Contains flags that specify if the reload of the document should occur silently.</param>
        /// <returns>S_OK if it succeeds.</returns>
        int IVsPersistDocData.ReloadDocData(uint grfFlags)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            // A reload reuses the current file name and passes the shell's flags through as the
            // load mode.
            return ((IPersistFileFormat)this).Load(_fileName, grfFlags, 0);
        }


        /// <summary>
        /// This method notifies the doc data object that it has been associated with a file and
        /// an IVsHierarchy.
        /// </summary>
        /// <param name="docCookie">Running doc cookie</param>
        /// <param name="pHierNew">Pointer to the IVsHierarchy interface</param>
        /// <param name="itemidNew">Item identifier of the subject in the project system</param>
        /// <returns>S_OK</returns>
        int IVsPersistDocData.OnRegisterDocData(uint docCookie, IVsHierarchy pHierNew, uint itemidNew)
        {
            return VSConstants.S_OK;
        }
        #endregion

        #region IVsFileChangeEvents interface methods

        /// <summary>
        /// Notify the docData if one of the observed files have changed on disk. 
        /// </summary>
        /// <param name="cChanges">Number of changes.</param>
        /// <param name="rgpszFile">[in, size_is(cChanges)] List of changed files.</param>
        /// <param name="rggrfChange">[in, size_is(cChanges)] List of flags indicating the changes.</param>
        /// <returns>An HRESULT error code, including the following:
        /// Code Description
        /// S_OK Returned if successful.
        /// E_INVALIDARG Returned if cChanges is 0, or if both rgpszFile or rggrfChange are NULL.
        /// </returns>

        int IVsFileChangeEvents.FilesChanged(uint cChanges, string[] rgpszFile, uint[] rggrfChange)
        {
            if (cChanges == 0 || rgpszFile == null || rggrfChange == null)
            {
                return VSConstants.E_INVALIDARG;
            }

            // While the level is above zero, every change is swallowed without a prompt. Each
            // IgnoreFileChanges(1) must be paired with an IgnoreFileChanges(0), or the watcher
            // stays muted for this document.
            if (this._ignoreFileChangeLevel > 0)
            {
                return VSConstants.S_OK;
            }

            for (uint i = 0; i < cChanges; ++i)
            {
                // Entries with an empty or null name are skipped. Other files are compared with
                // our file name case-insensitively.
                if (!string.IsNullOrEmpty(rgpszFile[i]) && string.Compare(rgpszFile[i], this._fileName, true, CultureInfo.CurrentCulture) == 0)
                {
                    // Only Time or Size changes lead to a reload prompt. Attribute-only changes
                    // are also subscribed to, but they are ignored here.
                    if ((rggrfChange[i] & (uint)(_VSFILECHANGEFLAGS.VSFILECHG_Time | _VSFILECHANGEFLAGS.VSFILECHG_Size)) != 0)
                    {
                        // This part is a bit tricky. The problem is that the filechange notification we receive gets 
                        // fired _before_ the shell come to ask us whether our file can be edited. So in effect we get
                        // notified that the file has changes and a short while later the shell would like to know
                        // whether the file is checked out or not, before it can allow to load the file into our editor pane.
                        // But because we already fired the dialog and don't know what the outvalue is, we queue the Reload with a timer
                        // that'll be fired a little later -on screen we cannot see that happening though.
                        if (!this._fileChangedTimerSet)
                        {
                            // Each burst of change notifications starts at most one prompt: the
                            // flag stays set until the tick handler has asked the user, so further
                            // Time or Size changes in the same burst are dropped rather than
                            // queuing more dialogs. A new timer is created here, and the one from
                            // construction or an earlier burst is disposed first.
                            _fileChangeTrigger.Dispose();
                            _fileChangeTrigger = new System.Windows.Forms.Timer();
                            this._fileChangedTimerSet = true;
                            this._fileChangeTrigger.Interval = 1000;  //1 second. Just enough to tell the shell to go ahead...
                            this._fileChangeTrigger.Tick += new EventHandler(this.OnFileChangeEvent);
                            this._fileChangeTrigger.Enabled = true;
                        }
                    }
                }
            }
            return VSConstants.S_OK;

        }


        /// <summary>
        /// Notifies the client that a directory has changed, but does not specify which file changed.
        /// </summary>
        /// <param name="pszDirectory">Path to the directory being watched.</param>
        /// <returns>S_OK if it succeeds.</returns>
        int IVsFileChangeEvents.DirectoryChanged(string pszDirectory)
        {
            return VSConstants.S_OK;
        }

        #endregion


        #region IVsDocDataFileChangeControl interface methods

        /// <summary>
        /// IgnoreFileChanges controls whether physical file changes should be ignored or not. Certain scenarios require
        /// the editing directly, for example managing the classpath... When we detect those scenarios within the designer
        /// we will temporarily disconnect the watcher component from getting notifications.
        /// </summary>
        /// <param name="fIgnore">If true ignore all file changes.</param>
        /// <returns>S_OK</returns>
        int IVsDocDataFileChangeControl.IgnoreFileChanges(int fIgnore)
        {
            if (fIgnore != 0)
            {
                this._ignoreFileChangeLevel++;
            }
            else
            {
                // The level never drops below zero, so an extra "stop ignoring" call cannot offset
                // a later "ignore" call.
                if (this._ignoreFileChangeLevel > 0)
                {
                    this._ignoreFileChangeLevel--;
                }
            }

            return VSConstants.S_OK;
        }

        int SetFileChangeNotification(string pszFileName, bool enable)
        {
            int hr = VSConstants.E_FAIL;

            ThreadHelper.ThrowIfNotOnUIThread();
            if (this._vsFileChangeEx == null)
            {
                this._vsFileChangeEx = GetService(typeof(SVsFileChangeEx)) as IVsFileChangeEx;
            }

            if (this._vsFileChangeEx == null)
            {
                return VSConstants.E_UNEXPECTED;
            }

            if (enable)
            {
                // Only one subscription is kept at a time. Enabling while a cookie is already held
                // does nothing and returns E_FAIL, so callers must disable before re-enabling for
                // another path.
                if (this._vsFileChangeCookie == VSConstants.VSCOOKIE_NIL)
                {
                    hr = this._vsFileChangeEx.AdviseFileChange(pszFileName, (uint)(_VSFILECHANGEFLAGS.VSFILECHG_Attr | _VSFILECHANGEFLAGS.VSFILECHG_Size | _VSFILECHANGEFLAGS.VSFILECHG_Time), this, out this._vsFileChangeCookie);
                    if (this._vsFileChangeCookie == VSConstants.VSCOOKIE_NIL)
                    {
                        // if we did not get a cookie for some reason we must return an error
                        return VSConstants.E_FAIL;
                    }
                }
            }
            else
            {
                if (this._vsFileChangeCookie != VSConstants.VSCOOKIE_NIL)
                {
                    hr = this._vsFileChangeEx.UnadviseFileChange(this._vsFileChangeCookie);
                    // The cookie is reset even if unadvising fails, so a later enable can
                    // subscribe again.
                    this._vsFileChangeCookie = VSConstants.VSCOOKIE_NIL;
                }
            }

            return hr;
        }

        int SuspendFileChangeNotification(string pszFileName, int fSuspend)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            if (this._vsFileChangeEx == null)
            {
                this._vsFileChangeEx = GetService(typeof(SVsFileChangeEx)) as IVsFileChangeEx;
            }

            if (this._vsFileChangeEx == null)
            {
                return VSConstants.E_UNEXPECTED;
            }

            if (fSuspend == 0)
            {
                // Only an exact E_FAIL from SyncFile stops the resume. Other failure codes fall
                // through to IgnoreFile.
                if (this._vsFileChangeEx.SyncFile(pszFileName) == VSConstants.E_FAIL)
                {
                    return VSConstants.E_FAIL;
                }
            }

            // This passes the current cookie, so suspending affects the one advised file and the
            // name argument is used only for syncing.
            return this._vsFileChangeEx.IgnoreFile(this._vsFileChangeCookie, null, fSuspend);
        }
        #endregion


        #region IVsFileBackup interface methods

        int TextManager.IVsFileBackup.BackupFile(string pszBackupFileName)
        {
            try
            {
                _integrationController.SaveProjectAsVSNetBackup(pszBackupFileName);
                // The backup is marked current only when the controller's backup save returns
                // without throwing.
                _backupObsolete = false;
            }
            catch (ArgumentException)
            {
                return VSConstants.E_FAIL;
            }
            catch (System.IO.IOException)
            {
                return VSConstants.E_FAIL;
            }

            return VSConstants.S_OK;
        }

        int TextManager.IVsFileBackup.IsBackupFileObsolete(out int pbObsolete)
        {
            pbObsolete = (_backupObsolete ? 1 : 0);
            return VSConstants.S_OK;
        }

        #endregion

        #region Helper functions
        private void ActivateVSNetTab()
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            IVsWindowFrame frame = GetService(typeof(SVsWindowFrame)) as IVsWindowFrame;
            if(frame != null)
            {
                frame.Show();
            }
        }

        private void SetCurrentTheme()
        {
            if (_integrationController == null)
            {
                return;
            }
            ThreadHelper.ThrowIfNotOnUIThread();
            // Use dynamic late binding to get the VS theme.
            Guid IVsShellProperties = new Guid("0D915B59-2ED7-472A-9DE8-9161737EA1C5");
            // The shell properties service is looked up by its interface GUID through reflection,
            // so no compile-time reference is needed. Every missing step leaves the theme
            // unchanged.
            object shellProperties = this.ActiveServiceProvider.GetService(IVsShellProperties);
            if (shellProperties == null)
            {
                return;
            }
            PropertyInfo currentThemeInfo = shellProperties.GetType().GetProperty("CurrentTheme");
            if (currentThemeInfo == null)
            {
                return;
            }
            object currentTheme = currentThemeInfo.GetValue(shellProperties, null);
            if (currentTheme == null)
            {
                return;
            }
            PropertyInfo themeIdInfo = currentTheme.GetType().GetProperty("ThemeId");
            if (themeIdInfo == null)
            {
                return;
            }
            object themeId = themeIdInfo.GetValue(currentTheme, null);
            if (themeId == null)
            {
                return;
            }
            switch (themeId.ToString())
            {
                case "a4d6a176-b948-4b29-8c66-53c97a1ed7d0":
                    _integrationController.SetTheme("Visual Studio 2013 Blue");
                    break;
                case "1ded0138-47ce-435e-84ef-9ec1f439b749":
                    _integrationController.SetTheme("Visual Studio 2013 Dark");
                    break;
                // Any theme id not listed above maps to the light theme.
                default:
                    _integrationController.SetTheme("Visual Studio 2013 Light");
                    break;
            }
        }

        private void MainWindowObject_MdiChildActivated(object sender, EventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread();
            ActivateVSNetTab();

        }
        #endregion
        #region Class Property Declarations

        /// <summary>
        /// Gets the actual System.Windows.Forms control that'll be used by VS.Net as our designer window.
        /// </summary>
        public override System.Windows.Forms.IWin32Window Window
        {
            get
            {
                // Returning null tells the shell there is no window to host yet, for example after
                // the controller has been released in Dispose.
                if (_integrationController == null || _integrationController.MainWindowObject == null)
                {
                    return null;
                }
                return _integrationController.MainWindowObject.EmbeddableWindowSurface;
            }
        }

        /// <summary>
        /// Returns the filename of the document.
        /// </summary>
        public string FileName
        {
            get
            {
                return this._fileName;
            }
        }

        /// <summary>
        /// Returns the dirty status of the document.
        /// </summary>
        public bool DataChanged
        {
            get
            {
                return this._isDirty;
            }
        }

        internal IIntegrationController IntegrationController
        {
            get
            {
                return _integrationController;
            }
        }
        #endregion
        #region Embedded Classes

        /// <summary>
        /// Helper class for property grid
        /// </summary>
        class EditorProperties
        {
            #region Class Members
            private EditorPane editor;
            #endregion

            #region Class Constructor/Destructor

            public EditorProperties(EditorPane editor)
            {
                this.editor = editor;
            }
            #endregion

            #region Class Property Definitions

            public string FileName
            {
                get
                {
                    return this.editor.FileName;
                }
            }

            public bool DataChanged
            {
                get
                {
                    return this.editor.DataChanged;
                }
            }
            #endregion

        }

        internal ServiceProvider ActiveServiceProvider
        {
            get;
            set;
        }
        #endregion
    }
}
