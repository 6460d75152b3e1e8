// Stand-in for the designer's main window: shows the project's elements and the designer's open tabs.
using System;
using System.Windows.Forms;
using BRINENOR.LLBLGen.Pro.VSNetIntegrationSupport;

namespace BRINENOR.LLBLGen.Pro.Gui
{
    /// <summary>
    /// The designer's main window, which the IDE hosts as the document window.
    /// </summary>
    public class MainWindow : UserControl, IDesignerMainWindow
    {
        #region Class Member Declarations
        private readonly TabControl _tabs = new TabControl { Dock = DockStyle.Fill, Name = "Tabs" };
        private readonly Label _status = new Label { Dock = DockStyle.Bottom, Name = "Status" };
        #endregion

        /// <summary>
        /// Raised when another of the designer's tabs is activated.
        /// </summary>
        public event EventHandler MdiChildActivated;

        /// <summary>
        /// Creates the window with no tabs.
        /// </summary>
        public MainWindow()
        {
            this.Controls.Add(_tabs);
            this.Controls.Add(_status);
            _tabs.SelectedIndexChanged += (sender, e) => this.MdiChildActivated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows the tab with the given title, opening it with the given content if it isn't open yet.
        /// </summary>
        public void OpenTab(string title, Control content)
        {
            TabPage page = _tabs.TabPages[title];
            if(page == null)
            {
                page = new TabPage(title) { Name = title };
                content.Dock = DockStyle.Fill;
                page.Controls.Add(content);
                _tabs.TabPages.Add(page);
            }
            _tabs.SelectedTab = page;
        }

        /// <summary>
        /// Gets the control that the IDE hosts as the document window.
        /// </summary>
        public IWin32Window EmbeddableWindowSurface
        {
            get { return this; }
        }

        /// <summary>
        /// Gets or sets the text of the status line.
        /// </summary>
        public string StatusText
        {
            get { return _status.Text; }
            set { _status.Text = value; }
        }
    }
}
