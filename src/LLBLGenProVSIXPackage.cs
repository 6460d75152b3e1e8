/*
 * Hosts the designer's editor inside Visual Studio. The constructor probes the registry for the
 * newest installed v5 minor version and subscribes the package to running document table events.
 * Initialize registers the editor factory and routes every menu command to one click handler.
 * Editor panes register their document cookies here; when the table reports that a document window
 * is about to show, the matching pane becomes the active one. Commands are enabled only while an
 * active pane exists and are forwarded to that pane's IntegrationController. Tool windows are
 * found or created on demand and their IToolWindow reference is cached so panes can push controls
 * into them; they are hidden only once no cookie remains registered.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;

namespace BRINENOR.LLBLGen.Pro.VSNet.LLBLGenProVSIXPackage
{
    // The package is the hub that editor panes talk to. The attributes register its resources,
    // menu, editor extension, key bindings and tool windows with Visual Studio. Transient tool
    // windows are not reopened automatically when Visual Studio restarts, which fits windows that
    // only make sense once a project document has been opened.
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [InstalledProductRegistration("#110", "#112", "5.0", IconResourceID = 400)] // Info on this package for Help/About
    [ProvideMenuResource("Menus.ctmenu", 1)]  // This attribute is used to register the information needed to show the LLBLGen Pro menu in VS.NET
    [ProvideEditorExtension(typeof(EditorFactory), ".llblgenproj", 50 | 1, ProjectGuid = "{A2FE74E1-B743-11d0-AE1A-00A0C90FFFC3}",
        NameResourceID = 105, TemplateDir = "Templates", DefaultName = "LLBLGenProVSIXPackage")]
    [ProvideKeyBindingTable("8e264e53-d141-43d1-a425-d77f9a40da3f", 102)]

    // Register toolwindows (as they're hosted inside this package), will create them after the first document has been opened as the
    // LLBLGen Pro context is needed for binding to templates and then providing this to the tool windows.
    [ProvideToolWindow(typeof(ProjectExplorerWindow), Orientation = ToolWindowOrientation.Left, Style = VsDockStyle.Tabbed, Transient = true,
        Window = "3AE79031-E1BC-11D0-8F78-00A0C9110057")]
    [ProvideToolWindow(typeof(CatalogExplorerWindow), Orientation = ToolWindowOrientation.Right, Style = VsDockStyle.Tabbed, Transient = true,
        Window = "74946827-37A0-11D2-A273-00C04F8EF4FF")]
    [ProvideToolWindow(typeof(ApplicationOutputWindow), Orientation = ToolWindowOrientation.Right, Style = VsDockStyle.Tabbed, Transient = true,
        Window = "34E76E81-EE4A-11D0-AE2E-00A0C90FFFC3")]
    [ProvideToolWindow(typeof(ErrorsAndWarningsWindow), Orientation = ToolWindowOrientation.Right, Style = VsDockStyle.Tabbed, Transient = true,
        Window = "D78612C7-9962-4B83-95D9-268046DAD23A")]
    [ProvideToolWindow(typeof(FeatureHintsWindow), Orientation = ToolWindowOrientation.Right, Style = VsDockStyle.Tabbed, Transient = true,
        Window = "34E76E81-EE4A-11D0-AE2E-00A0C90FFFC3")]
    
    [Guid("1f901353-258d-4406-a44b-d879ebf1089f")]  // Package GUID
    [ProvideEditorFactory(typeof(EditorFactory), 200, TrustLevel = __VSEDITORTRUSTLEVEL.ETL_AlwaysTrusted)]  // Editor factory and its ID and attributes.
    public sealed class LLBLGenProVSIXPackage : Package, IVsRunningDocTableEvents
    {
        #region Class Member Declarations
        // Tool window per type, so when user requested shows we can invoke the right instance.
        private IToolWindow _projectExplorer;
        // Like _projectExplorer, these stay null until the matching Show method has run once, so
        // any Set*Content call made before that is silently dropped.
        private IToolWindow _catalogExplorer;
        private IToolWindow _errorPane;
        private IToolWindow _applicationOutput;
        private IToolWindow _availableActions;
        // The cookie returned by AdviseRunningDocTableEvents; Dispose passes it back to end the
        // subscription, and it identifies nothing else.
        private uint _rtCookie;
        // Maps running document table cookies to the panes that registered them. RegisterDocCookie
        // adds entries and UnregisterDocCookie removes them, and HideToolWindows acts only when
        // the map is empty.
        private readonly Dictionary<uint, EditorPane> _editorPerDocCookie;
        // The pane whose document window was last reported as showing. When it is null,
        // OnBeforeQueryStatus disables every command and HandleMenuItemClick ignores clicks.
        private EditorPane _activeEditorPane;
        // Stays 0 when no registry key is found, so both version-gated commands, which need more
        // than 5 and more than 6, are left out in that case.
        private int _minorVersionFound;
        // Root key prefix; the constructor appends the minor number, so probing minor 7 reads
        // "...v5." followed by "7".
        private string _designerPathRoot = @"HKEY_LOCAL_MACHINE\Software\Solutions Design\LLBLGen Pro v5.";
        // Static, so every instance sees the value read by the last constructor run; it holds the
        // default value of the key that ended the probe.
        internal static string LLBLGenProInstallationFolder = string.Empty;
        #endregion

        // Runs on the UI thread before the package is sited. It fixes the minor version and
        // install folder before Initialize reads the version to decide which commands exist.
        public LLBLGenProVSIXPackage()
        {
            // Determine install location of LLBLGen Pro.
            // Probes minor versions from 20 down to 0, so the newest installed designer wins. For
            // example, if keys for minors 6 and 7 both exist, 7 is found first and the loop stops
            // there.
            for(int runner = 20;runner >=0; runner--)
            {
                // An empty value name reads the key's unnamed default value; the third argument is
                // what comes back when the key exists but has no such value, which the emptiness
                // check then skips.
                LLBLGenProInstallationFolder = (string)Registry.GetValue(_designerPathRoot + runner.ToString(), string.Empty, string.Empty);
                if(!string.IsNullOrEmpty(LLBLGenProInstallationFolder))
                {
                    // Recorded for the version checks in Initialize and HandleMenuItemClick, which
                    // must agree so a gated command is never registered without being dispatched.
                    _minorVersionFound = runner;
                    break;
                }
            }
            // Start with our dictionary which maps pane to docCookie.
            _editorPerDocCookie = new Dictionary<uint, EditorPane>();

            // Be sure we're in the UI thread and register ourselves at the running table events.
            ThreadHelper.ThrowIfNotOnUIThread(".ctor");
            // Uses the static global service provider because the instance GetService is not
            // usable before the package is sited.
            var rdt = (IVsRunningDocumentTable)Package.GetGlobalService(typeof(SVsRunningDocumentTable));
            // The cookie is kept so that Dispose can end the subscription.
            rdt.AdviseRunningDocTableEvents(this, out _rtCookie);    
            // we don't have an active editor pane yet as there aren't any
            _activeEditorPane = null;
        }

        #region Handling Tool Window Show Requests from EditorPane instances
        // Called by editor panes and by the tool windows menu. FindToolWindow creates the window
        // when needed, and the lambda caches it as IToolWindow for SetProjectExplorerContent. If
        // the frame cannot be obtained, this throws NotSupportedException carrying the resource
        // message.
        internal void ShowProjectExplorerWindow()
        {
            this.ShowToolWindow<ProjectExplorerWindow>(Resources.ProjectExplorerOpenError, (a) => this._projectExplorer = (IToolWindow)a);
        }


        // Same pattern as ShowProjectExplorerWindow, caching the window for
        // SetCatalogExplorerContent.
        internal void ShowCatalogExplorerWindow()
        {
            this.ShowToolWindow<CatalogExplorerWindow>(Resources.CatalogExplorerOpenError, (a) => this._catalogExplorer = (IToolWindow)a);
        }


        // Same pattern, caching the window for SetApplicationOutputContent.
        internal void ShowApplicationOutputWindow()
        {
            this.ShowToolWindow<ApplicationOutputWindow>(Resources.ApplicationOutputOpenError, (a) => this._applicationOutput = (IToolWindow)a);
        }


        // Same pattern, caching the window for SetErrorsAndWarningsContent.
        internal void ShowErrorsAndWarningsWindow()
        {
            this.ShowToolWindow<ErrorsAndWarningsWindow>(Resources.ErrorsAndWarningsOpenError, (a) => this._errorPane = (IToolWindow)a);
        }


        // Same pattern, caching the window for SetAvailableActionsContent.
        internal void ShowActionSuggestionsWindow()
        {
            this.ShowToolWindow<FeatureHintsWindow>(Resources.FeatureHintsOpenError, (a) => this._availableActions= (IToolWindow)a);
        }

        // Called when an editor host shuts down. UnregisterDocCookie must already have removed
        // that host's cookie, otherwise the count is not zero and nothing is hidden.
        internal void HideToolWindows()
        {
            // only if we're shutting down the editor host with no active editors, we hide the toolwindows.
            // This prevents a toolwindow that is showing while debugging to get hidden when the editor host is closed
            if(_editorPerDocCookie.Count == 0)
            {
                // Each hide looks the window up without creating it, so windows that were never
                // opened stay unopened, and the cached IToolWindow references are left as they
                // are.
                this.HideToolWindow<ProjectExplorerWindow>();
                this.HideToolWindow<CatalogExplorerWindow>();
                this.HideToolWindow<ApplicationOutputWindow>();
                this.HideToolWindow<ErrorsAndWarningsWindow>();
                this.HideToolWindow<FeatureHintsWindow>();
            }
        }


        // Panes call these setters to swap the control shown in a tool window; each setter works
        // only after the matching Show method has cached the window.
        internal void SetProjectExplorerContent(Control toView)
        {
            // Do nothing if _projectExplorer isn't available
            SetToolWindowContent(_projectExplorer, toView);
        }


        // Forwards to SetToolWindowContent with the catalog explorer reference.
        internal void SetCatalogExplorerContent(Control toView)
        {
            // Do nothing if _catalogExplorer isn't available
            SetToolWindowContent(_catalogExplorer, toView);
        }


        // Forwards to SetToolWindowContent with the application output reference.
        internal void SetApplicationOutputContent(Control toView)
        {
            // Do nothing if _applicationOutput isn't available
            SetToolWindowContent(_applicationOutput, toView);
        }


        // Forwards to SetToolWindowContent with the errors and warnings reference.
        internal void SetErrorsAndWarningsContent(Control toView)
        {
            // Do nothing if _errorPane isn't available
            SetToolWindowContent(_errorPane, toView);
        }


        // Forwards to SetToolWindowContent with the available actions reference, which
        // ShowActionSuggestionsWindow fills in.
        internal void SetAvailableActionsContent(Control toView)
        {
            SetToolWindowContent(_availableActions, toView);
        }


        // Shared by all the content setters; the control is handed straight to the window and not
        // kept here, so a call made while the reference is null is lost rather than replayed
        // later.
        private static void SetToolWindowContent(IToolWindow toolWindow, Control toView)
        {
            // The null-conditional call makes a missing window a no-op instead of a
            // NullReferenceException.
            toolWindow?.SetControlToView(toView);
        }
        #endregion

        #region Package Members
        // Runs after siting, so GetService works from here on. The editor factory is registered
        // before the commands, and the active pane is reset last so every command starts disabled.
        protected override void Initialize()
        {
            // The base call comes first so the package's services, including the menu command
            // service, are set up before they are requested.
            base.Initialize();

            // Register editor factory 
            base.RegisterEditorFactory(new EditorFactory(this));

            // Check ThreadHelper.CheckAccess
            ThreadHelper.ThrowIfNotOnUIThread("Initialize");

            // Add our command handlers for menu (commands must exist in the .vsct file)
            var mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            // When the menu command service is missing, no command is registered and the package's
            // menu entries stay inert.
            if(mcs != null)
            {
                // preferences
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.PreferencesCmd);

                // new
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.NewEntityCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.NewValueTypeCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.NewNormalRelationshipCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.NewManyToManyRelationshipCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.NewModelViewCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.NewDerivedModelCmd);

                // quickModelEditor
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.QuickModelEditorCmd);

                // search for elements
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.SearchForElementsCmd);

                // project clone manager
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.ManageProjectClonesCmd);

                // bulk element settings
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.BulkElementSettingsManipulatorCmd);

                // import
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.ImportCmd);

                // popup commands
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.GeneralEntityEditorCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.GeneralValueTypeEditorCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.GeneralSPCallEditorCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.GeneralTvfCallEditorCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.GeneralTypedListEditorCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.GeneralTypedViewEditorCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.GeneralDerivedElementEditorCmd);

                // global commands
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.AddRelationalModelDataFromDatabaseCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.AddRelationalModelDataStorageForDatabaseCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.GenerateCreateScriptCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.GenerateUpdateScriptCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.ValidateCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.ShowSyncTabCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.GenerateCodeCmd);
                // For example, minor 6 registers the code generation tasks command but not the SQL
                // editor command, minor 7 registers both, and 0 (nothing found) registers neither.
                if(_minorVersionFound >5)
                {
                    AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.ConfigureCodeGenerationTasksCmd);
                }
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.SettingsCmd);

                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.ViewLoadedTypesCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.BindDesignerEventsCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.ShowPresetsViewerCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.ShowTemplateBindingsViewCmd);
				// Same gate as in HandleMenuItemClick's ShowSqlEditorCmd case; the two checks must
				// change together.
				if(_minorVersionFound >6)
                {
                    AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.ShowSqlEditorCmd);
                }
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.RefreshCodeGenerationMetaDataCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.ShowHomeTabCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.OpenDesignerHelpCmd);

                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.VisitOnlineDocumentationCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.VisitWebsiteCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.VisitSupportForumsCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.AboutCmd);

                // tool windows menu
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.ViewProjectExplorerCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.ViewCatalogExplorerCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.ViewApplicationoutputCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.ViewErrorListCmd);
                AddCommand(mcs, HandleMenuItemClick, PkgCmdIDList.ViewActionSuggestionsCmd);
            }

            // Set the editor pane to null, to indicate no editor has the focus. This is needed for VS.NET
            SetActiveEditorPane(null);
        }


        /// <summary>
        /// Ends the running document table subscription made in the constructor, so the table no
        /// longer calls into this package once it is closed.
        /// </summary>
        /// <param name="disposing">True if called from Dispose and false if called from Finalize</param>
        protected override void Dispose(bool disposing)
        {
            // Runs on the UI thread because the running document table is a UI-thread service.
            ThreadHelper.ThrowIfNotOnUIThread("Dispose");
            if(disposing)
            {
                var rdt = (IVsRunningDocumentTable)GetService(typeof(SVsRunningDocumentTable));
                // The service can be null during shutdown, so the null-conditional skips the
                // unadvise instead of throwing.
                rdt?.UnadviseRunningDocTableEvents(_rtCookie);
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Adds the command specified.
        /// </summary>
        /// <param name="mcs">The MCS.</param>
        /// <param name="handlerMethod">The handler method.</param>
        /// <param name="id">The id.</param>
        private void AddCommand(OleMenuCommandService mcs, EventHandler handlerMethod, int id)
        {
            // The command set guid together with the id is what Visual Studio matches against the
            // command table, so the id must exist there under this set.
            var commandID = new CommandID(GuidList.guidLLBLGenProVSIXPackageCmdSet, id);
            var command = new OleMenuCommand(handlerMethod, commandID);
            // Enabled state is recomputed each time Visual Studio queries the command, rather than
            // being set once, because the active pane changes as documents are switched.
            command.BeforeQueryStatus += OnBeforeQueryStatus;
            mcs.AddCommand(command);
        }


        /// <summary>
        /// Handles the click on the menu items
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void HandleMenuItemClick(object sender, EventArgs e)
        {
            var menuCommand = sender as OleMenuCommand;
            // Ignores clicks with no active pane; this backs up the disabling done in
            // OnBeforeQueryStatus.
            if((menuCommand == null) || (_activeEditorPane == null))
            {
                return;
            }
            // The ids in PkgCmdIDList only mean something within this command set, so a command
            // from any other set is skipped before the id switch.
            if(menuCommand.CommandID.Guid != GuidList.guidLLBLGenProVSIXPackageCmdSet)
            {
                return;
            }

            // Most ids forward to the active pane's IntegrationController; the tool window view
            // ids call the Show methods on this package instead. An id with no case is ignored.
            switch(menuCommand.CommandID.ID)
            {
                case PkgCmdIDList.PreferencesCmd:
                    _activeEditorPane.IntegrationController.PerformPreferencesCmd();
                    break;
                case PkgCmdIDList.NewEntityCmd:
                    _activeEditorPane.IntegrationController.PerformNewEntityCmd();
                    break;
                case PkgCmdIDList.NewValueTypeCmd:
                    _activeEditorPane.IntegrationController.PerformNewValueTypeCmd();
                    break;
                case PkgCmdIDList.NewNormalRelationshipCmd:
                    _activeEditorPane.IntegrationController.PerformNewNormalRelationshipCmd();
                    break;
                case PkgCmdIDList.NewManyToManyRelationshipCmd:
                    _activeEditorPane.IntegrationController.PerformNewManyToManyRelationshipCmd();
                    break;
                case PkgCmdIDList.NewModelViewCmd:
                    _activeEditorPane.IntegrationController.PerformNewModelViewCmd();
                    break;
                case PkgCmdIDList.NewDerivedModelCmd:
                    _activeEditorPane.IntegrationController.PerformNewDerivedModelCmd();
                    break;
                case PkgCmdIDList.QuickModelEditorCmd:
                    _activeEditorPane.IntegrationController.PerformQuickModelEditorCmd();
                    break;
                case PkgCmdIDList.SearchForElementsCmd:
                    _activeEditorPane.IntegrationController.PerformSearchForElementsCmd();
                    break;
                case PkgCmdIDList.ManageProjectClonesCmd:
                    _activeEditorPane.IntegrationController.PerformOpenProjectCloneManagerCmd();
                    break;
                case PkgCmdIDList.BulkElementSettingsManipulatorCmd:
                    _activeEditorPane.IntegrationController.PerformBulkElementSettingsManipulatorCmd();
                    break;
                case PkgCmdIDList.ImportCmd:
                    _activeEditorPane.IntegrationController.PerformImportCmd();
                    break;
                case PkgCmdIDList.GeneralEntityEditorCmd:
                    _activeEditorPane.IntegrationController.ShowGeneralEntityEditorCmd();
                    break;
                case PkgCmdIDList.GeneralValueTypeEditorCmd:
                    _activeEditorPane.IntegrationController.ShowGeneralValueTypeEditorCmd();
                    break;
                case PkgCmdIDList.GeneralSPCallEditorCmd:
                    _activeEditorPane.IntegrationController.ShowGeneralSPCallEditorCmd();
                    break;
                case PkgCmdIDList.GeneralTvfCallEditorCmd:
                    _activeEditorPane.IntegrationController.ShowGeneralTvfCallEditorCmd();
                    break;
                case PkgCmdIDList.GeneralTypedListEditorCmd:
                    _activeEditorPane.IntegrationController.ShowGeneralTypedListEditorCmd();
                    break;
                case PkgCmdIDList.GeneralTypedViewEditorCmd:
                    _activeEditorPane.IntegrationController.ShowGeneralTypedViewEditorCmd();
                    break;
                case PkgCmdIDList.GeneralDerivedElementEditorCmd:
                    _activeEditorPane.IntegrationController.ShowGeneralDerivedElementEditorCmd();
                    break;
                case PkgCmdIDList.AddRelationalModelDataFromDatabaseCmd:
                    _activeEditorPane.IntegrationController.PerformAddRelationalModelDataFromDatabaseCmd();
                    break;
                case PkgCmdIDList.AddRelationalModelDataStorageForDatabaseCmd:
                    _activeEditorPane.IntegrationController.PerformAddRelationalModelDataStorageForDatabaseCmd();
                    break;
                case PkgCmdIDList.GenerateCreateScriptCmd:
                    _activeEditorPane.IntegrationController.PerformGenerateCreateScriptCmd();
                    break;
                case PkgCmdIDList.GenerateUpdateScriptCmd:
                    _activeEditorPane.IntegrationController.PerformGenerateUpdateScriptCmd();
                    break;
                case PkgCmdIDList.ValidateCmd:
                    _activeEditorPane.IntegrationController.PerformValidateCmd();
                    break;
                case PkgCmdIDList.ShowSyncTabCmd:
                    _activeEditorPane.IntegrationController.PerformShowSyncTabCmd();
                    break;
                case PkgCmdIDList.GenerateCodeCmd:
                    _activeEditorPane.IntegrationController.PerformGenerateCodeCmd();
                    break;
                case PkgCmdIDList.ConfigureCodeGenerationTasksCmd:
                    // Repeats the registration gate, so this command does nothing on minor
                    // versions 5 and lower.
                    if(_minorVersionFound > 5)
                    {
                        _activeEditorPane.IntegrationController.PerformConfigureCodeGenerationTasksCmd();
                    }
                    break;
                case PkgCmdIDList.SettingsCmd:
                    _activeEditorPane.IntegrationController.PerformSettingsCmd();
                    break;
                case PkgCmdIDList.ViewLoadedTypesCmd:
                    _activeEditorPane.IntegrationController.PerformViewLoadedTypesCmd();
                    break;
                case PkgCmdIDList.BindDesignerEventsCmd:
                    _activeEditorPane.IntegrationController.PerformBindDesignerEventsCmd();
                    break;
                case PkgCmdIDList.ShowPresetsViewerCmd:
                    _activeEditorPane.IntegrationController.PerformShowPresetsViewerCmd();
                    break;
                case PkgCmdIDList.ShowTemplateBindingsViewCmd:
                    _activeEditorPane.IntegrationController.PerformShowTemplateBindingsViewerCmd();
                    break;
                case PkgCmdIDList.ShowSqlEditorCmd:
                    // Repeats the gate from Initialize, so minor versions 6 and lower do nothing
                    // here.
                    if (_minorVersionFound > 6)
                    {
                        _activeEditorPane.IntegrationController.PerformShowSqlEditorCmd();
                    }
                    break;
                case PkgCmdIDList.RefreshCodeGenerationMetaDataCmd:
                    _activeEditorPane.IntegrationController.PerformRefreshCodeGenerationMetaDataCmd();
                    break;
                case PkgCmdIDList.ShowHomeTabCmd:
                    _activeEditorPane.IntegrationController.PerformShowHomeTabCmd();
                    break;
                case PkgCmdIDList.OpenDesignerHelpCmd:
                    _activeEditorPane.IntegrationController.PerformOpenDesignerHelpCmd();
                    break;
                case PkgCmdIDList.VisitOnlineDocumentationCmd:
                    _activeEditorPane.IntegrationController.PerformVisitOnlineDocumentationCmd();
                    break;
                case PkgCmdIDList.VisitWebsiteCmd:
                    _activeEditorPane.IntegrationController.PerformVisitWebsiteCmd();
                    break;
                case PkgCmdIDList.VisitSupportForumsCmd:
                    _activeEditorPane.IntegrationController.PerformVisitSupportForumsCmd();
                    break;
                case PkgCmdIDList.AboutCmd:
                    _activeEditorPane.IntegrationController.PerformAboutCmd();
                    break;
                // These Show calls can throw NotSupportedException when the window cannot be
                // created; nothing in this handler catches it.
                case PkgCmdIDList.ViewProjectExplorerCmd:
                    this.ShowProjectExplorerWindow();
                    break;
                case PkgCmdIDList.ViewCatalogExplorerCmd:
                    this.ShowCatalogExplorerWindow();
                    break;
                case PkgCmdIDList.ViewApplicationoutputCmd:
                    this.ShowApplicationOutputWindow();
                    break;
                case PkgCmdIDList.ViewErrorListCmd:
                    this.ShowErrorsAndWarningsWindow();
                    break;
                case PkgCmdIDList.ViewActionSuggestionsCmd:
                    this.ShowActionSuggestionsWindow();
                    break;
            }
        }


        /// <summary>
        /// Shows the tool window of the specified type. If it fails to show the tool window (or it can't create the tool window if no instance
        /// is present), it will throw an exception with the specified error message.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="setterFunc">The setter function after the toolwindow has been shown. This set call sets a reference to the toolwindow's
        /// base interface so we don't depend on the _frame object no more which requires a UI thread switch to get the actual toolwindow.</param>
        /// <exception cref="NotSupportedException"></exception>
        private void ShowToolWindow<T>(string errorMessage, Action<ToolWindowPane> setterFunc) where T : class
        {
            // Instance id 0 with create set to true gives one instance per tool window type,
            // created on the first request and reused after that.
            var window = FindToolWindow(typeof(T), 0, true);
            if(window?.Frame == null)
            {
                throw new NotSupportedException(errorMessage);
            }
            ThreadHelper.ThrowIfNotOnUIThread("ShowToolWindow");
            var windowFrame = (IVsWindowFrame)window.Frame;
            // A failing HRESULT from Show becomes an exception here, so setterFunc is skipped and
            // any previously cached reference is kept.
            ErrorHandler.ThrowOnFailure(windowFrame.Show());
            windowFrame.ShowNoActivate();
            // Each setter casts the pane to IToolWindow, so every tool window type shown through
            // this method must implement that interface or the cast throws.
            setterFunc(window);
        }


        /// <summary>
        /// Hides the tool window of the specified type.
        /// </summary>
        private void HideToolWindow<T>() where T : class
        {
            // Create is false, so a window that does not exist yet is not built just to be hidden.
            var window = FindToolWindow(typeof(T), 0, false);
            if(window?.Frame == null)
            {
                return;
            }
            ThreadHelper.ThrowIfNotOnUIThread("HideToolWindow");
            var windowFrame = (IVsWindowFrame)window.Frame;
            windowFrame?.Hide();
        }


        /// <summary>
        /// Registers the document cookie for the editor pane getting focus
        /// </summary>
        /// <param name="editorPane">The editor pane.</param>
        /// <param name="docCookie">The document cookie.</param>
        internal void RegisterDocCookie(EditorPane editorPane, uint docCookie)
        {
            // The indexer overwrites, so registering the same cookie again replaces the earlier
            // pane instead of throwing the way Add would.
            _editorPerDocCookie[docCookie] = editorPane;
        }


        /// <summary>
        /// Unregisters the doc cookie for the editor pane losing focus
        /// </summary>
        /// <param name="docCookie">The document cookie.</param>
        internal void UnregisterDocCookie(uint docCookie)
        {
            // The active pane is cleared before the entry is removed, so commands never route to a
            // pane whose document has closed; removing an unknown cookie is a no-op.
            var edPane = GetEditorPaneForCookie(docCookie);
            if((edPane != null) && (_activeEditorPane == edPane))
            {
                this.SetActiveEditorPane(null);
            }
            _editorPerDocCookie.Remove(docCookie);
        }


        /// <summary>
        /// Adds the vs.net projects to the solution in VS.NET, for each project in the given list.
        /// </summary>
        /// <param name="vsNetProjectsCreated">A list of VS.NET vsnet projects created.</param>
        /// <throws>COMException on problems.</throws>
        internal void AddVsNetProjectsToSolution(List<string> vsNetProjectsCreated)
        {
            // Runs on the UI thread because DTE objects are only used from there.
            ThreadHelper.ThrowIfNotOnUIThread("AddVsNetProjectsToSolution");
            var dte = (EnvDTE.DTE)GetService(typeof(EnvDTE.DTE));
            if(dte == null)
            {
                return;
            }
            var sln = dte.Solution;
            if(sln == null)
            {
                return;
            }
            // get the list of all loaded projects, so we don't add the projects twice.
            var alreadyLoadedProjects = new HashSet<string>();
            // Collects the FullName of every loaded project so that paths already in the solution
            // are skipped; the HashSet uses its default case-sensitive comparer.
            foreach(EnvDTE.Project p in sln.Projects)
            {
                alreadyLoadedProjects.Add(p.FullName);
            }
            foreach(var projectToLoad in vsNetProjectsCreated)
            {
                // GetFullPath resolves a relative path against the process's current directory
                // before the comparison, so a path that is already absolute compares as given.
                var projName = Path.GetFullPath(projectToLoad);
                if(!alreadyLoadedProjects.Contains(projName))
                {
                    try
                    {
                        // The second argument asks DTE to create a new solution when none is open,
                        // and to add the project to the open solution otherwise.
                        sln.AddFromFile(projName, !sln.IsOpen);
                    }
                    catch(COMException ex)
                    {
                        // A load failure is shown in a message box and the loop moves on to the
                        // next project; if the shell service is missing, the method returns and
                        // skips the remaining projects.
                        var uiShell = (IVsUIShell)GetService(typeof(SVsUIShell));
                        if(uiShell == null)
                        {
                            return;
                        }
                        var clsid = Guid.Empty;
                        int result;
                        // ThrowOnFailure applies to the message box call itself; the button result
                        // is not used.
                        ErrorHandler.ThrowOnFailure(uiShell.ShowMessageBox(0, ref clsid,
                            "VS.NET Project Load Error",
                            string.Format(CultureInfo.CurrentCulture,
                                "Auto-loading project '{0}' failed due to an error: '{1}'. Please load/add the project manually.",
                                projName, ex.Message), string.Empty, 0, OLEMSGBUTTON.OLEMSGBUTTON_OK, OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST,
                                OLEMSGICON.OLEMSGICON_CRITICAL, 0, out result));
                    }
                }
            }
        }


        /// <summary>
        /// Gets the editor pane for cookie.
        /// </summary>
        private EditorPane GetEditorPaneForCookie(uint docCookie)
        {
            // TryGetValue leaves null on a miss, so an unknown cookie yields null instead of
            // throwing.
            EditorPane toReturn = null;
            _editorPerDocCookie.TryGetValue(docCookie, out toReturn);
            return toReturn;
        }


        /// <summary>
        /// Sets the active editor pane. This is needed for VS.NET
        /// </summary>
        /// <param name="toSet">To set.</param>
        private void SetActiveEditorPane(EditorPane toSet)
        {
            // The only writer of _activeEditorPane apart from the constructor; OnBeforeQueryStatus
            // reads it every time the status is queried.
            _activeEditorPane = toSet;
        }


        /// <summary>
        /// Called when [before query status].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnBeforeQueryStatus(object sender, EventArgs e)
        {
            var menuCommand = sender as OleMenuCommand;
            if(menuCommand != null)
            {
                // Every command uses this same rule, so the version-gated ones and the tool window
                // ones are also disabled whenever no pane is active.
                menuCommand.Enabled = _activeEditorPane != null;
            }
        }
        #endregion


        #region IVsRunningDocTableEvents Members
        // This and the other empty handlers exist only to satisfy IVsRunningDocTableEvents;
        // returning S_OK acknowledges the event.
        int IVsRunningDocTableEvents.OnAfterAttributeChange(uint docCookie, uint grfAttribs)
        {
            return VSConstants.S_OK;
        }


        int IVsRunningDocTableEvents.OnAfterDocumentWindowHide(uint docCookie, IVsWindowFrame pFrame)
        {
            return VSConstants.S_OK;
        }


        int IVsRunningDocTableEvents.OnAfterFirstDocumentLock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
        {
            return VSConstants.S_OK;
        }


        int IVsRunningDocTableEvents.OnAfterSave(uint docCookie)
        {
            return VSConstants.S_OK;
        }


        int IVsRunningDocTableEvents.OnBeforeDocumentWindowShow(uint docCookie, int fFirstShow, IVsWindowFrame pFrame)
        {
            // Fires for every document window in Visual Studio, not only this package's, so the
            // lookup below also runs for other editors.
            ThreadHelper.ThrowIfNotOnUIThread("OnBeforeDocumentWindowShow");
            var edPane = GetEditorPaneForCookie(docCookie);
            // When another editor's window shows, the lookup misses and the active pane becomes
            // null, which disables the commands until one of this package's documents shows again.
            this.SetActiveEditorPane(edPane);
            // Only a registered pane is told it was activated; unknown documents skip this call.
            edPane?.EditorActivated();
            return VSConstants.S_OK;
        }


        int IVsRunningDocTableEvents.OnBeforeLastDocumentUnlock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
        {
            return VSConstants.S_OK;
        }
        #endregion
    }

    /// <summary>
    /// The contract that tool window panes must implement so panes can swap in their content;
    /// ShowToolWindow casts each created window to it.
    /// </summary>
    public interface IToolWindow
    {
        void SetControlToView(Control content);
    }


    /// <summary>
    /// Command ids paired with GuidList.guidLLBLGenProVSIXPackageCmdSet; each value must match the
    /// command table, and values used in HandleMenuItemClick must stay distinct, since duplicate
    /// case labels do not compile.
    /// </summary>
    static class PkgCmdIDList
    {
        public const int PreferencesCmd = 0x4;

        // Menu group id on our menu (redefined as we don't want an extra dependency with the VSCT ids.)
        public const int ProjectMenu = 0x1021;
        public const int NewMenu = 0x1022;

        #region "Project" menu group
        // Commands for "New" submenu
        public const int NewEntityCmd = 0x5;
        public const int NewValueTypeCmd = 0x6;
        public const int NewNormalRelationshipCmd = 0x7;
        public const int NewManyToManyRelationshipCmd = 0x8;
        public const int NewModelViewCmd = 0x9;
        public const int NewDerivedModelCmd = 0xa;

        // Other commands
        public const int QuickModelEditorCmd = 0x0b;
        public const int SearchForElementsCmd = 0x0c;
        public const int ManageProjectClonesCmd = 0x2d;
        public const int BulkElementSettingsManipulatorCmd = 0x0d;
        public const int ImportCmd = 0x16;
        #endregion

        #region Popup menu (right click)
        public const int GeneralEntityEditorCmd = 0x26;
        public const int GeneralValueTypeEditorCmd = 0x27;
        public const int GeneralTypedViewEditorCmd = 0x28;
        public const int GeneralTypedListEditorCmd = 0x29;
        public const int GeneralSPCallEditorCmd = 0x2a;
        public const int GeneralTvfCallEditorCmd = 0x2b;
        public const int GeneralDerivedElementEditorCmd = 0x2c;
        #endregion
        #region "Tools" menu group
        // tools
        public const int AddRelationalModelDataFromDatabaseCmd = 0x0e;
        public const int AddRelationalModelDataStorageForDatabaseCmd = 0x0f;
        public const int GenerateCreateScriptCmd = 0x12;
        public const int GenerateUpdateScriptCmd = 0x13;
        public const int ValidateCmd = 0x14;
        public const int ShowSyncTabCmd = 0x15;
        public const int GenerateCodeCmd = 0x17;
        public const int SettingsCmd = 0x18;
        public const int ConfigureCodeGenerationTasksCmd = 0x19;

        // other menu entries, menu group is "tools" too
        public const int ToolsMenu = 0x1023;
        public const int ViewLoadedTypesCmd = 0x1a;
        public const int BindDesignerEventsCmd = 0x1b;
        public const int ShowPresetsViewerCmd = 0x10;
        public const int ShowTemplateBindingsViewCmd = 0x1F;
		public const int ShowSqlEditorCmd = 0x20;
        public const int RefreshCodeGenerationMetaDataCmd = 0x1c;
        #endregion
        #region "Windows" menu group
        public const int WindowsMenu = 0x1024;
        public const int ShowHomeTabCmd = 0x1E;
        #endregion
        #region "Help" menu group
        public const int HelpMenu = 0x1025;
        public const int OpenDesignerHelpCmd = 0x21;
        public const int VisitOnlineDocumentationCmd = 0x22;
        public const int VisitWebsiteCmd = 0x23;
        public const int VisitSupportForumsCmd = 0x24;
        public const int AboutCmd = 0x25;
        #endregion

        #region "Tool Windows" menu
        public const int ViewProjectExplorerCmd = 0x101;
        public const int ViewCatalogExplorerCmd = 0x102;
        public const int ViewErrorListCmd = 0x103;
        public const int ViewApplicationoutputCmd = 0x104;
        public const int ViewActionSuggestionsCmd = 0x105;
        #endregion
    }
}
