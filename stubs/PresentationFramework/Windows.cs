// Stand-in for WPF's PresentationFramework under Mono (which has none): only System.Windows.Window and
// System.Windows.Application as the bundles (018, 019) use them, so their code loads and runs without a desktop.
// There is no window: Application.Current is the one headless application, its Dispatcher the WindowsBase dispatcher.
using System.Windows.Threading;

[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
    public class Window
    {
    }

    public class Application
    {
        private static readonly Application Headless = new Application();

        public static Application Current => Headless;

        public Dispatcher Dispatcher { get; } = Dispatcher.CurrentDispatcher;
    }
}
