using Microsoft.VisualStudio.Shell;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace BRINENOR.LLBLGen.Pro.VSNet.LLBLGenProVSIXPackage
{
    /// <summary>
    /// This class implements the tool window exposed by this package and hosts a user control.
    ///
    /// In Visual Studio tool windows are composed of a frame (implemented by the shell) and a pane, 
    /// usually implemented by the package implementer.
    ///
    /// This class derives from the ToolWindowPane class provided from the MPF in order to use its 
    /// implementation of the IVsWindowPane interface.
    /// </summary>
    [Guid("3F1A3313-3AD7-4C18-9496-E6DBCA3865D3")]
    public class CatalogExplorerWindow : ToolWindowPane, IToolWindow
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so the null check in
        /// SetControlToView only matters if construction failed partway.
        /// </summary>
        private ToolWindowPanel _panelControl = null;
        public CatalogExplorerWindow() : base(null)
        {
            this.Caption = Resources.CatalogExplorerWindowTitle;
            // Resource 301 is a shared image strip used by all tool windows; BitmapIndex selects
            // this window's icon within it.
            this.BitmapResourceID = 301;
            this.BitmapIndex = 1;
            _panelControl = new ToolWindowPanel();
        }
        /// <summary>
        /// Hosts the given control inside the panel; every panel's content is supplied this way
        /// after construction.
        /// </summary>
        public void SetControlToView(Control toView)
        {
            if (_panelControl == null)
            {
                return;
            }
            _panelControl.DockNewContent(toView);
        }
        /// <summary>
        /// This property returns the handle to the user control that should
        /// be hosted in the Tool Window.
        /// </summary>
        override public IWin32Window Window
        {
            // The shell hosts whatever this returns, so it must be the same panel that
            // SetControlToView docks content into.
            get { return _panelControl; }
        }
    }
}
