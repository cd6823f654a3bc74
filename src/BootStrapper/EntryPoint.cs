using System;
using System.Threading;

namespace BootStrapper
{
    // The assembly/type is kept so that applications which launch the SDK Viewer
    // do not break. The main application is instantiated here directly.
    public class EntryPoint
    {
        [STAThread()]
        public static int Main(string[] args)
        {
            // WPF requires the UI thread to be single-threaded apartment, which this call repeats
            // alongside the attribute.
            Thread.CurrentThread.SetApartmentState(ApartmentState.STA);

            // Create the main app, and then explicitly call the main window due to 
            // the main window not being loaded, avoiding a race condition where the
            // Main creates it first, and then the Single Instance agent reutrns a
            // different Main 
            Microsoft.Windows.SdkViewer.SdkViewerApplication app = new Microsoft.Windows.SdkViewer.SdkViewerApplication();
            app.InitializeComponent();

            // The value returned by Run becomes the process exit code.
            return app.Run(args);
        }
    }
}
