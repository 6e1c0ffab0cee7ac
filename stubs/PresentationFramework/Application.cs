// Stand-in for WPF's PresentationFramework, which Mono lacks; only the example under
// BootstrapperApplication/example and the tests copy it, so that Mono can load the bootstrapper
// class (its Application field) and compile its Run (the full UI branch names Application and
// Window). The silent path never calls these. On Windows the real, strong-named assembly is used.
namespace System.Windows
{
    public class Application
    {
    }

    public class Window
    {
        public void Show()
        {
            // Nothing to draw: Mono has no window system for WPF.
        }
    }
}
