using System;

namespace BRINENOR.LLBLGen.Pro.VSNet.LLBLGenProVSIXPackage
{
    /// <summary>
    /// The GUIDs that the package, its editor and its menu definition (.vsct) share.
    /// </summary>
    static class GuidList
    {
        /// <summary>
        /// The command set of the package's commands. The .vsct file uses the same value.
        /// </summary>
        public static readonly Guid guidLLBLGenProVSIXPackageCmdSet = new Guid("5b7a4a64-2f6c-4d37-9a0e-8d1f3c6e2b91");

        /// <summary>
        /// The editor factory's GUID, the value of <see cref="EditorFactory"/>'s Guid attribute.
        /// </summary>
        public static readonly Guid guidLLBLGenProVSIXPackageEditorFactory = typeof(EditorFactory).GUID;
    }
}
