// Stand-in for WPF's Application class, which the IDE framework's ThreadHelper.CheckAccess reads. The
// stand-in IDE runs no WPF application, so there is never a current one.
namespace System.Windows
{
    /// <summary>
    /// A WPF application; none runs here.
    /// </summary>
    public class Application : System.Windows.Threading.DispatcherObject
    {
        /// <summary>
        /// Gets the running WPF application: always null.
        /// </summary>
        public static Application Current => null;
    }
}
