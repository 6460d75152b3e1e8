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
    [Guid("86C5DE01-0894-4F9E-BC9B-2940D2B456A5")]
    public class ErrorsAndWarningsWindow : ToolWindowPane, IToolWindow
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so the null check in
        /// SetControlToView only matters if construction failed partway.
        /// </summary>
        private ToolWindowPanel _panelControl = null;
        public ErrorsAndWarningsWindow() : base(null)
        {
            this.Caption = Resources.ErrorsAndWarningsWindowTitle;
            // Resource 301 is a shared image strip used by all tool windows; index 2 selects this
            // window's icon.
            this.BitmapResourceID = 301;
            this.BitmapIndex = 2;
            _panelControl = new ToolWindowPanel();
        }
        /// <summary>
        /// Hosts the given errors and warnings control inside the panel.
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
            // The shell hosts this panel, so docked content appears only through it.
            get { return _panelControl; }
        }
    }
}
