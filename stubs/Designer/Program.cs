// Stand-in for the designer program. The package's editor loads this assembly from the designer's
// install folder and calls StartFromVSNet; run on its own it only does its installer's part.
using System;
using System.IO;
using BRINENOR.LLBLGen.Pro.VSNetIntegrationSupport;
using Microsoft.Win32;

namespace BRINENOR.LLBLGen.Pro.Gui
{
    /// <summary>
    /// The designer's entry points.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Gets or sets the controller whose project the designer currently works on.
        /// </summary>
        internal static IntegrationController CurrentController { get; set; }

        /// <summary>
        /// Starts the designer inside the IDE: one new controller per opened project.
        /// </summary>
        /// <param name="installFolder">The designer's install folder.</param>
        public static IIntegrationController StartFromVSNet(string installFolder)
        {
            return new IntegrationController(installFolder);
        }

        /// <summary>
        /// The installer's part: registers this folder as the install folder of designer version 5.minor
        /// (minor 7 unless given as the first argument).
        /// </summary>
        public static void Main(string[] args)
        {
            int minor = args.Length > 0 ? int.Parse(args[0]) : 7;
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Solutions Design\LLBLGen Pro v5." + minor, string.Empty, folder);
            Console.WriteLine("Registered the designer in " + folder + " as version 5." + minor);
        }
    }
}
