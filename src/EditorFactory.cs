using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
namespace BRINENOR.LLBLGen.Pro.VSNet.LLBLGenProVSIXPackage
{
    /// <summary>
    /// Factory for creating our editor object
    /// </summary>
    [Guid("8e264e53-d141-43d1-a425-d77f9a40da3f")]
    public sealed class EditorFactory : IVsEditorFactory, IDisposable
    {
        /// <summary>
        /// Editor package
        /// </summary>
        private LLBLGenProVSIXPackage _editorPackage;

        /// <summary>
        /// VS Service Provider
        /// </summary>
        private ServiceProvider _vsServiceProvider;

        /// <summary>
        /// Constructs a new editor
        /// </summary>
        /// <param name="package"></param>
        public EditorFactory(LLBLGenProVSIXPackage package)
        {
            _editorPackage = package;
        }
		
        /// <summary>
        /// Disposes the editor factory
        /// </summary>
        public void Dispose()
        {
            // Disposing the service provider touches COM objects owned by the shell, so this must
            // run on the UI thread.
            ThreadHelper.ThrowIfNotOnUIThread("Dispose");
            // SetSite may never have been called, leaving the provider null.
            if (_vsServiceProvider != null)
            {
                _vsServiceProvider.Dispose();
            }
        }
		
        /// <summary>
        /// Sets the service provider for the duration of the editor session
        /// </summary>
        /// <param name="psp">Service Provider</param>
        /// <returns>S_OK</returns>
        public int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp)
        {
            // Each call wraps the new site in a fresh provider; panes created afterwards receive
            // this one.
            _vsServiceProvider = new ServiceProvider(psp);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Obtains the service object of the specific type
        /// </summary>
        /// <param name="serviceType">Type of service object</param>
        /// <returns>Service object</returns>
        public object GetService(Type serviceType)
        {
            ThreadHelper.ThrowIfNotOnUIThread("GetService");
            // Throws a NullReferenceException if SetSite has not been called yet.
            return _vsServiceProvider.GetService(serviceType);
        }

        /// <summary>
        /// Maps a logical view to a physical view
        /// </summary>
        /// <param name="rguidLogicalView">Logical view</param>
        /// <param name="pbstrPhysicalView">Physical view</param>
        /// <returns>S_OK if successful, E_NOTIMPL otherwise</returns>
        public int MapLogicalView(ref Guid rguidLogicalView, out string pbstrPhysicalView)
        {
            // The out parameter must be assigned on every path; null is what the primary view
            // expects.
            pbstrPhysicalView = null;

            // Primary view uses NULL as pbstrPhysicalView
            if (VSConstants.LOGVIEWID_Primary == rguidLogicalView)
            {
                return VSConstants.S_OK;
            }

            // Specific logical views are not supported
            return VSConstants.E_NOTIMPL;
        }

        /// <summary>
        /// This method is called by the environment to close the editor. Here we would free all
        /// resources that we created.
        /// </summary>
        /// <returns>VSConstants.S_OK</returns>
        public int Close()
        {
            // The factory holds no per-editor resources here; the service provider is released in
            // Dispose instead.
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Creates a new editor pane
        /// </summary>
        /// <param name="grfCreateDoc">Flags</param>
        /// <param name="pszMkDocument">Document name</param>
        /// <param name="pszPhysicalView">Physical view</param>
        /// <param name="pvHier">Hierarchy</param>
        /// <param name="itemid">Item ID if any</param>
        /// <param name="punkDocDataExisting">Existing pointer if any</param>
        /// <param name="ppunkDocView">Out parameter - document view</param>
        /// <param name="ppunkDocData">Out parameter - document data</param>
        /// <param name="pbstrEditorCaption">Out parameter - editor caption</param>
        /// <param name="pguidCmdUI">Out parameter - command UI GUID</param>
        /// <param name="pgrfCDW">Out parameter - editor flags</param>
        /// <returns>S_OK if successful</returns>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public int CreateEditorInstance(uint grfCreateDoc, 
                                        string pszMkDocument,
                                        string pszPhysicalView, 
                                        IVsHierarchy pvHier, 
                                        uint itemid, 
                                        IntPtr punkDocDataExisting,
                                        out IntPtr ppunkDocView, 
                                        out IntPtr ppunkDocData, 
                                        out string pbstrEditorCaption, 
                                        out Guid pguidCmdUI, 
                                        out int pgrfCDW)
        {
            // Initialize to null
            ppunkDocView = IntPtr.Zero;
            // All out parameters are set before validation so the early error returns still leave
            // defined values.
            ppunkDocData = IntPtr.Zero;
            // Reports the factory's own GUID as the command UI context for the editor.
            pguidCmdUI = GuidList.guidLLBLGenProVSIXPackageEditorFactory;
            pgrfCDW = 0;
            pbstrEditorCaption = null;

            // Validate inputs
            if ((grfCreateDoc & (VSConstants.CEF_OPENFILE | VSConstants.CEF_SILENT)) == 0)
            {
                // Only requests to open a file, silently or not, are accepted; any other creation
                // flags are rejected.
                return VSConstants.E_INVALIDARG;
            }
			
            if (punkDocDataExisting != IntPtr.Zero)
            {
                // Sharing document data with another editor is refused, so the shell will open the
                // document with a different editor or report an error.
                return VSConstants.VS_E_INCOMPATIBLEDOCDATA;
            }
            // The pane receives the current site provider at creation; a later SetSite does not
            // update panes already created.
            var editorPane = new EditorPane(this._editorPackage)
            {
                ActiveServiceProvider = this._vsServiceProvider
            };
            // Create the editor pane
            ppunkDocView = Marshal.GetIUnknownForObject(editorPane);
            // The same pane object serves as both document view and document data, so the shell
            // holds two references to one object.
            ppunkDocData = Marshal.GetIUnknownForObject(editorPane);
            // An empty caption adds no suffix to the document window title.
            pbstrEditorCaption = string.Empty;
            return VSConstants.S_OK;
        }
    }
}
