using System.Windows.Forms;

namespace BRINENOR.LLBLGen.Pro.VSNet.LLBLGenProVSIXPackage
{
    /// <summary>
    /// The control the IDE hosts as a tool window. It shows one control supplied by the designer,
    /// filling the panel.
    /// </summary>
    public class ToolWindowPanel : UserControl
    {
        /// <summary>
        /// Shows the given control in place of the one shown before. With null the panel shows nothing.
        /// </summary>
        /// <param name="content">The control to show, or null.</param>
        public void DockNewContent(Control content)
        {
            // The previous control belongs to the designer, so it is removed, not disposed.
            this.Controls.Clear();
            if(content != null)
            {
                content.Dock = DockStyle.Fill;
                this.Controls.Add(content);
            }
        }
    }
}
