// Stand-in for the designer's integration contract (the designer ships the real assembly). It holds
// exactly the members that the package calls.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BRINENOR.LLBLGen.Pro.VSNetIntegrationSupport
{
    /// <summary>
    /// The designer's side of the IDE integration: one controller per open project.
    /// </summary>
    public interface IIntegrationController : IDisposable
    {
        #region Commands
        /// <summary>Opens the designer's preferences.</summary>
        void PerformPreferencesCmd();
        /// <summary>Adds a new entity to the project.</summary>
        void PerformNewEntityCmd();
        /// <summary>Adds a new value type to the project.</summary>
        void PerformNewValueTypeCmd();
        /// <summary>Adds a new normal relationship to the project.</summary>
        void PerformNewNormalRelationshipCmd();
        /// <summary>Adds a new many to many relationship to the project.</summary>
        void PerformNewManyToManyRelationshipCmd();
        /// <summary>Adds a new model view to the project.</summary>
        void PerformNewModelViewCmd();
        /// <summary>Adds a new derived model to the project.</summary>
        void PerformNewDerivedModelCmd();
        /// <summary>Opens the quick model editor.</summary>
        void PerformQuickModelEditorCmd();
        /// <summary>Opens the element search.</summary>
        void PerformSearchForElementsCmd();
        /// <summary>Opens the project clone manager.</summary>
        void PerformOpenProjectCloneManagerCmd();
        /// <summary>Opens the bulk element settings manipulator.</summary>
        void PerformBulkElementSettingsManipulatorCmd();
        /// <summary>Opens the import screen.</summary>
        void PerformImportCmd();
        /// <summary>Opens the entity editor.</summary>
        void ShowGeneralEntityEditorCmd();
        /// <summary>Opens the value type editor.</summary>
        void ShowGeneralValueTypeEditorCmd();
        /// <summary>Opens the stored procedure call editor.</summary>
        void ShowGeneralSPCallEditorCmd();
        /// <summary>Opens the table valued function call editor.</summary>
        void ShowGeneralTvfCallEditorCmd();
        /// <summary>Opens the typed list editor.</summary>
        void ShowGeneralTypedListEditorCmd();
        /// <summary>Opens the typed view editor.</summary>
        void ShowGeneralTypedViewEditorCmd();
        /// <summary>Opens the derived element editor.</summary>
        void ShowGeneralDerivedElementEditorCmd();
        /// <summary>Adds relational model data obtained from a database.</summary>
        void PerformAddRelationalModelDataFromDatabaseCmd();
        /// <summary>Adds relational model data storage for a database.</summary>
        void PerformAddRelationalModelDataStorageForDatabaseCmd();
        /// <summary>Generates a create script.</summary>
        void PerformGenerateCreateScriptCmd();
        /// <summary>Generates an update script.</summary>
        void PerformGenerateUpdateScriptCmd();
        /// <summary>Validates the project and reports in Errors and Warnings.</summary>
        void PerformValidateCmd();
        /// <summary>Opens the sync tab.</summary>
        void PerformShowSyncTabCmd();
        /// <summary>Generates code and raises VSNetProjectsCreated with the IDE projects written.</summary>
        void PerformGenerateCodeCmd();
        /// <summary>Opens the code generation task configuration.</summary>
        void PerformConfigureCodeGenerationTasksCmd();
        /// <summary>Opens the project settings.</summary>
        void PerformSettingsCmd();
        /// <summary>Opens the loaded types viewer.</summary>
        void PerformViewLoadedTypesCmd();
        /// <summary>Opens the designer events binding screen.</summary>
        void PerformBindDesignerEventsCmd();
        /// <summary>Opens the presets viewer.</summary>
        void PerformShowPresetsViewerCmd();
        /// <summary>Opens the template bindings viewer.</summary>
        void PerformShowTemplateBindingsViewerCmd();
        /// <summary>Opens the SQL editor.</summary>
        void PerformShowSqlEditorCmd();
        /// <summary>Refreshes the code generation meta data.</summary>
        void PerformRefreshCodeGenerationMetaDataCmd();
        /// <summary>Opens the home tab.</summary>
        void PerformShowHomeTabCmd();
        /// <summary>Opens the designer's help.</summary>
        void PerformOpenDesignerHelpCmd();
        /// <summary>Opens the online documentation.</summary>
        void PerformVisitOnlineDocumentationCmd();
        /// <summary>Opens the designer's website.</summary>
        void PerformVisitWebsiteCmd();
        /// <summary>Opens the support forums.</summary>
        void PerformVisitSupportForumsCmd();
        /// <summary>Shows the about screen.</summary>
        void PerformAboutCmd();
        #endregion

        /// <summary>Makes this controller the designer's current one.</summary>
        void SwitchToOurContext();
        /// <summary>Builds the designer's main window.</summary>
        void CallOnLoadOnMainWindow();
        /// <summary>Closes the designer's main window.</summary>
        void CloseMainWindow();
        /// <summary>Gets the designer's main window.</summary>
        IDesignerMainWindow MainWindowObject { get; }
        /// <summary>Gets the Project Explorer control.</summary>
        Control GetProjectExplorer();
        /// <summary>Gets the Catalog Explorer control.</summary>
        Control GetCatalogExplorer();
        /// <summary>Gets the Application Output control.</summary>
        Control GetApplicationOutput();
        /// <summary>Gets the Errors and Warnings control.</summary>
        Control GetErrorPane();
        /// <summary>Gets the Feature Hints control.</summary>
        Control GetFeatureHints();
        /// <summary>Gets whether there is an edit to undo.</summary>
        bool CanUndo { get; }
        /// <summary>Gets whether there is an edit to redo.</summary>
        bool CanRedo { get; }
        /// <summary>Undoes the last edit.</summary>
        void PerformUndo();
        /// <summary>Redoes the last undone edit.</summary>
        void PerformRedo();
        /// <summary>Loads the project file; false if it can't be read.</summary>
        bool LoadProject(string fileName);
        /// <summary>Saves the project to its own file.</summary>
        bool SaveProject();
        /// <summary>Saves the project to the given file without adopting that name.</summary>
        bool SaveProjectAs(string fileName);
        /// <summary>Adopts the given file name as the project's file.</summary>
        void SetNewProjectFilename(string fileName);
        /// <summary>Writes a copy of the project to the given backup file.</summary>
        void SaveProjectAsVSNetBackup(string fileName);
        /// <summary>Applies the theme with the given name.</summary>
        void SetTheme(string themeName);

        /// <summary>Raised after every change of the project.</summary>
        event EventHandler ProjectChanged;
        /// <summary>Raised when the undo and redo state may have changed.</summary>
        event EventHandler UndoRedoButtonsStateSet;
        /// <summary>Raised when the designer has written projects for the IDE.</summary>
        event EventHandler<VsNetProjectsEventArgs> VSNetProjectsCreated;
    }


    /// <summary>
    /// The designer's main window, as the IDE hosts it.
    /// </summary>
    public interface IDesignerMainWindow : IDisposable
    {
        /// <summary>Raised when another of the designer's tabs is activated.</summary>
        event EventHandler MdiChildActivated;
        /// <summary>Gets the control that the IDE hosts as the document window.</summary>
        IWin32Window EmbeddableWindowSurface { get; }
    }


    /// <summary>
    /// The event data of <see cref="IIntegrationController.VSNetProjectsCreated"/>.
    /// </summary>
    public class VsNetProjectsEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the event data for the given project files.
        /// </summary>
        public VsNetProjectsEventArgs(List<string> projectsCreated)
        {
            this.VSNetProjectsCreated = projectsCreated;
        }

        /// <summary>Gets the full paths of the IDE project files that were written.</summary>
        public List<string> VSNetProjectsCreated { get; }
    }
}
