// Stand-in for the designer's integration controller: a small designer of its own that keeps a project of
// named elements in a plain XML file, with undo and redo, validation, code generation and five tool panes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using BRINENOR.LLBLGen.Pro.VSNetIntegrationSupport;

namespace BRINENOR.LLBLGen.Pro.Gui
{
    /// <summary>
    /// The designer's side of one project opened in the IDE.
    /// </summary>
    public class IntegrationController : IIntegrationController
    {
        #region Class Member Declarations
        private static readonly string[] Kinds = { "Entity", "ValueType", "NormalRelationship", "ManyToManyRelationship", "ModelView", "DerivedModel" };
        private readonly string _installFolder;
        private readonly List<ProjectElement> _elements = new List<ProjectElement>();
        private readonly Stack<ProjectElement> _undoStack = new Stack<ProjectElement>();
        private readonly Stack<ProjectElement> _redoStack = new Stack<ProjectElement>();
        private readonly ListBox _projectExplorer = NewList("ProjectExplorer");
        private readonly ListBox _catalogExplorer = NewList("CatalogExplorer");
        private readonly ListBox _applicationOutput = NewList("ApplicationOutput");
        private readonly ListBox _errorPane = NewList("ErrorsAndWarnings");
        private readonly ListBox _featureHints = NewList("FeatureHints");
        private readonly ListBox _homeElements = NewList("Elements");
        private readonly MainWindow _mainWindow = new MainWindow();
        private string _fileName = string.Empty;
        private string _theme = string.Empty;
        private bool _validated;
        #endregion

        /// <summary>
        /// Raised after every edit, undo and redo.
        /// </summary>
        public event EventHandler ProjectChanged;
        /// <summary>
        /// Raised when the undo and redo state may have changed.
        /// </summary>
        public event EventHandler UndoRedoButtonsStateSet;
        /// <summary>
        /// Raised when code generation has written a project for the IDE.
        /// </summary>
        public event EventHandler<VsNetProjectsEventArgs> VSNetProjectsCreated;

        /// <summary>
        /// Creates the controller of a designer installed in the given folder.
        /// </summary>
        public IntegrationController(string installFolder)
        {
            _installFolder = installFolder;
            _catalogExplorer.Items.Add("(no catalogs: the stand-in designer reads no databases)");
        }

        #region Commands that edit the project
        /// <inheritdoc/>
        public void PerformNewEntityCmd()
        {
            AddElement("Entity");
        }

        /// <inheritdoc/>
        public void PerformNewValueTypeCmd()
        {
            AddElement("ValueType");
        }

        /// <inheritdoc/>
        public void PerformNewNormalRelationshipCmd()
        {
            AddElement("NormalRelationship");
        }

        /// <inheritdoc/>
        public void PerformNewManyToManyRelationshipCmd()
        {
            AddElement("ManyToManyRelationship");
        }

        /// <inheritdoc/>
        public void PerformNewModelViewCmd()
        {
            AddElement("ModelView");
        }

        /// <inheritdoc/>
        public void PerformNewDerivedModelCmd()
        {
            AddElement("DerivedModel");
        }

        /// <summary>
        /// Gets whether there is an edit to undo.
        /// </summary>
        public bool CanUndo
        {
            get { return _undoStack.Count > 0; }
        }

        /// <summary>
        /// Gets whether there is an undone edit to redo.
        /// </summary>
        public bool CanRedo
        {
            get { return _redoStack.Count > 0; }
        }

        /// <inheritdoc/>
        public void PerformUndo()
        {
            if(CanUndo)
            {
                ProjectElement element = _undoStack.Pop();
                _elements.Remove(element);
                _redoStack.Push(element);
                Changed("Undone: new " + element);
            }
        }

        /// <inheritdoc/>
        public void PerformRedo()
        {
            if(CanRedo)
            {
                ProjectElement element = _redoStack.Pop();
                _elements.Add(element);
                _undoStack.Push(element);
                Changed("Redone: new " + element);
            }
        }

        private void AddElement(string kind)
        {
            int number = 1;
            while(_elements.Any(e => e.Name == kind + number))
            {
                number++;
            }
            var element = new ProjectElement(kind, kind + number);
            _elements.Add(element);
            _undoStack.Push(element);
            _redoStack.Clear();
            Changed("New " + element);
        }

        private void Changed(string what)
        {
            _validated = false;
            Log(what);
            RefreshViews();
            this.ProjectChanged?.Invoke(this, EventArgs.Empty);
            this.UndoRedoButtonsStateSet?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Commands that check the project and generate code
        /// <summary>
        /// Checks the project and lists its errors and warnings in the Errors and Warnings pane.
        /// </summary>
        public void PerformValidateCmd()
        {
            var messages = new List<string>();
            int entities = _elements.Count(e => e.Kind == "Entity");
            if(_elements.Count == 0)
            {
                messages.Add("Warning: the project has no elements.");
            }
            foreach(var name in _elements.GroupBy(e => e.Name).Where(g => g.Count() > 1).Select(g => g.Key))
            {
                messages.Add("Error: the name " + name + " is used more than once.");
            }
            foreach(var element in _elements)
            {
                if((element.Kind == "NormalRelationship" && entities < 1) || (element.Kind == "ManyToManyRelationship" && entities < 2))
                {
                    messages.Add("Error: " + element.Name + " has too few entities to relate.");
                }
                if((element.Kind == "ModelView" || element.Kind == "DerivedModel") && entities == 0)
                {
                    messages.Add("Warning: " + element.Name + " has no entity to build on.");
                }
            }
            _errorPane.Items.Clear();
            _errorPane.Items.AddRange(messages.ToArray());
            _validated = true;
            Log("Validated: " + messages.Count(m => m.StartsWith("Error")) + " errors, " + messages.Count(m => m.StartsWith("Warning")) + " warnings.");
            RefreshViews();
        }

        /// <summary>
        /// Writes a project file for the IDE beside the project file and reports it through VSNetProjectsCreated.
        /// </summary>
        public void PerformGenerateCodeCmd()
        {
            string projectFile = Path.Combine(Path.GetDirectoryName(_fileName), Path.GetFileNameWithoutExtension(_fileName) + ".Model.csproj");
            new XDocument(new XElement("Project", new XAttribute("Sdk", "Microsoft.NET.Sdk"),
                new XComment(" Generated by the designer from " + Path.GetFileName(_fileName) + ": " + string.Join(", ", _elements) + " "),
                new XElement("PropertyGroup", new XElement("TargetFramework", "net48")))).Save(projectFile);
            Log("Generated " + projectFile);
            this.VSNetProjectsCreated?.Invoke(this, new VsNetProjectsEventArgs(new List<string> { projectFile }));
        }
        #endregion

        #region Commands that open the designer's screens
        /// <inheritdoc/>
        public void PerformPreferencesCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformQuickModelEditorCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformSearchForElementsCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformOpenProjectCloneManagerCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformBulkElementSettingsManipulatorCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformImportCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void ShowGeneralEntityEditorCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void ShowGeneralValueTypeEditorCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void ShowGeneralSPCallEditorCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void ShowGeneralTvfCallEditorCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void ShowGeneralTypedListEditorCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void ShowGeneralTypedViewEditorCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void ShowGeneralDerivedElementEditorCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformAddRelationalModelDataFromDatabaseCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformAddRelationalModelDataStorageForDatabaseCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformGenerateCreateScriptCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformGenerateUpdateScriptCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformShowSyncTabCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformConfigureCodeGenerationTasksCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformSettingsCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformViewLoadedTypesCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformBindDesignerEventsCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformShowPresetsViewerCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformShowTemplateBindingsViewerCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformShowSqlEditorCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformRefreshCodeGenerationMetaDataCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformShowHomeTabCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformOpenDesignerHelpCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformVisitOnlineDocumentationCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformVisitWebsiteCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformVisitSupportForumsCmd()
        {
            OpenScreen();
        }

        /// <inheritdoc/>
        public void PerformAboutCmd()
        {
            OpenScreen();
        }

        /// <summary>
        /// Opens a tab titled after the calling command, in words: PerformQuickModelEditorCmd opens "Quick Model Editor".
        /// </summary>
        private void OpenScreen([CallerMemberName] string command = null)
        {
            string title = Regex.Replace(Regex.Replace(command, "^(Perform|Show)|Cmd$", string.Empty), "(?<=[a-z])(?=[A-Z])", " ");
            _mainWindow.OpenTab(title, new Label { Text = title + ": one of the designer's own screens, which its stand-in leaves empty." });
            Log("Opened " + title);
        }
        #endregion

        #region Project file
        /// <summary>
        /// Reads the project file; false when it isn't a project file this designer can read.
        /// </summary>
        public bool LoadProject(string fileName)
        {
            List<ProjectElement> loaded;
            try
            {
                XElement root = XDocument.Load(fileName).Root;
                loaded = root.Elements("element").Select(e => new ProjectElement((string)e.Attribute("kind"), (string)e.Attribute("name"))).ToList();
                if(root.Name != "project" || loaded.Any(e => !Kinds.Contains(e.Kind) || string.IsNullOrEmpty(e.Name)))
                {
                    throw new XmlException("not a project of the designer");
                }
            }
            catch(Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException)
            {
                Log("Could not load " + fileName + ": " + ex.Message);
                return false;
            }
            _fileName = fileName;
            _elements.Clear();
            _elements.AddRange(loaded);
            _undoStack.Clear();
            _redoStack.Clear();
            _validated = false;
            Log("Loaded " + fileName);
            RefreshViews();
            this.UndoRedoButtonsStateSet?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <inheritdoc/>
        public bool SaveProject()
        {
            Write(_fileName);
            Log("Saved " + _fileName);
            return true;
        }

        /// <inheritdoc/>
        public bool SaveProjectAs(string fileName)
        {
            Write(fileName);
            Log("Saved a copy as " + fileName);
            return true;
        }

        /// <inheritdoc/>
        public void SetNewProjectFilename(string fileName)
        {
            _fileName = fileName;
            Log("The project's file is now " + fileName);
            RefreshViews();
        }

        /// <inheritdoc/>
        public void SaveProjectAsVSNetBackup(string fileName)
        {
            Write(fileName);
            Log("Backed up to " + fileName);
        }

        private void Write(string fileName)
        {
            var document = new XDocument(new XElement("project",
                _elements.Select(e => new XElement("element", new XAttribute("kind", e.Kind), new XAttribute("name", e.Name)))));
            try
            {
                document.Save(fileName);
            }
            catch(UnauthorizedAccessException ex)
            {
                throw new IOException(ex.Message, ex);
            }
        }
        #endregion

        #region Windows
        /// <summary>
        /// Gets the designer's main window.
        /// </summary>
        public IDesignerMainWindow MainWindowObject
        {
            get { return _mainWindow; }
        }

        /// <inheritdoc/>
        public void CallOnLoadOnMainWindow()
        {
            _mainWindow.OpenTab("Home", _homeElements);
            Log("The designer started from " + _installFolder);
        }

        /// <inheritdoc/>
        public void CloseMainWindow()
        {
            _mainWindow.Visible = false;
            Log("The main window closed.");
        }

        /// <inheritdoc/>
        public void SwitchToOurContext()
        {
            Program.CurrentController = this;
            Log("The designer now works on " + Path.GetFileName(_fileName));
        }

        /// <inheritdoc/>
        public void SetTheme(string themeName)
        {
            _theme = themeName;
            bool dark = themeName.Contains("Dark");
            Color back = dark ? Color.FromArgb(45, 45, 48) : (themeName.Contains("Blue") ? Color.FromArgb(214, 219, 233) : SystemColors.Window);
            foreach(Control control in new Control[] { _mainWindow, _projectExplorer, _catalogExplorer, _applicationOutput, _errorPane, _featureHints, _homeElements })
            {
                control.BackColor = back;
                control.ForeColor = dark ? Color.White : SystemColors.WindowText;
            }
            Log("Theme: " + themeName);
            RefreshViews();
        }

        /// <inheritdoc/>
        public Control GetProjectExplorer()
        {
            return _projectExplorer;
        }

        /// <inheritdoc/>
        public Control GetCatalogExplorer()
        {
            return _catalogExplorer;
        }

        /// <inheritdoc/>
        public Control GetApplicationOutput()
        {
            return _applicationOutput;
        }

        /// <inheritdoc/>
        public Control GetErrorPane()
        {
            return _errorPane;
        }

        /// <inheritdoc/>
        public Control GetFeatureHints()
        {
            return _featureHints;
        }

        /// <summary>
        /// Ends this project's part of the designer.
        /// </summary>
        public void Dispose()
        {
            if(Program.CurrentController == this)
            {
                Program.CurrentController = null;
            }
            foreach(Control control in new Control[] { _projectExplorer, _catalogExplorer, _applicationOutput, _errorPane, _featureHints })
            {
                control.Dispose();
            }
        }

        private static ListBox NewList(string name)
        {
            return new ListBox { Name = name, Dock = DockStyle.Fill, IntegralHeight = false };
        }

        private void Log(string line)
        {
            _applicationOutput.Items.Add(line);
        }

        private void RefreshViews()
        {
            foreach(ListBox list in new[] { _projectExplorer, _homeElements })
            {
                list.Items.Clear();
                list.Items.AddRange(_elements.ToArray());
            }
            _featureHints.Items.Clear();
            _featureHints.Items.Add(_elements.Count == 0 ? "Add an element: Designer > New > Entity."
                : (_validated ? "Generate code: Designer > Generate Code." : "Check the project: Designer > Validate."));
            _mainWindow.StatusText = Path.GetFileName(_fileName) + "    theme: " + _theme;
        }
        #endregion

        /// <summary>
        /// One element of the project: its kind and its unique name.
        /// </summary>
        private sealed class ProjectElement
        {
            /// <summary>
            /// Creates an element of the given kind and name.
            /// </summary>
            public ProjectElement(string kind, string name)
            {
                this.Kind = kind;
                this.Name = name;
            }

            /// <summary>
            /// Gets the element's kind, one of <see cref="Kinds"/>.
            /// </summary>
            public string Kind { get; }

            /// <summary>
            /// Gets the element's name.
            /// </summary>
            public string Name { get; }

            /// <summary>
            /// Gets the element as the designer lists it: its name and kind.
            /// </summary>
            public override string ToString()
            {
                return this.Name + " (" + this.Kind + ")";
            }
        }
    }
}
