// Stand-in for WPF's PresentationFramework, which Mono lacks; only the example under
// 002_BootstrapperApplication/example copies it, so that Mono can load the bootstrapper class
// (its Application field) and compile its Run (the full UI branch names Application and Window).
// The silent path never calls these. On Windows the real, strong-named assembly is used instead.
namespace System.Windows
{
    public class Application
    {
    }

    public class Window
    {
        public bool IsVisible { get; private set; }

        public void Show()
        {
            IsVisible = true;
        }
    }
}
