namespace Microsoft.Windows.SdkViewer
{
    using System.IO;
    using System.Windows;
    using System.Windows.Annotations;
    using System.Windows.Annotations.Storage;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Markup;
    using Microsoft.Win32;
    using Microsoft.Windows.SdkViewer.Controls;

    /// <summary>
    /// The SDK Viewer application: shows a document a page at a time with notes on it, and saves
    /// or prints it with its notes through the XpsPackager
    /// </summary>
    public class SdkViewerApplication : Application
    {
        private FlowDocumentPageViewer viewer;
        private AnnotationService annotationService;

        /// <summary>
        /// Creates the viewer, its annotation service and the main window
        /// </summary>
        public void InitializeComponent()
        {
            viewer = new FlowDocumentPageViewer();

            // The notes live in memory while the program runs.
            annotationService = new AnnotationService(viewer);
            annotationService.Enable(new XmlStreamStore(new MemoryStream()));

            Window window = new Window();
            window.Title = "SDK Viewer";
            window.CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, OnSaveAs, OnCanSaveOrPrint));
            window.CommandBindings.Add(new CommandBinding(ApplicationCommands.Print, OnPrint, OnCanSaveOrPrint));

            Menu menu = new Menu();
            menu.Items.Add(new MenuItem { Header = "Save as XPS...", Command = ApplicationCommands.SaveAs });
            // The viewer has a Print handler of its own, which takes the command while it has the
            // focus, so the item targets the window's binding.
            menu.Items.Add(new MenuItem { Header = "Print...", Command = ApplicationCommands.Print, CommandTarget = window });
            menu.Items.Add(new MenuItem { Header = "Add Note", Command = AnnotationService.CreateTextStickyNoteCommand });
            DockPanel.SetDock(menu, Dock.Top);

            DockPanel panel = new DockPanel();
            panel.Children.Add(menu);
            panel.Children.Add(viewer);
            window.Content = panel;
            MainWindow = window;
        }

        /// <summary>
        /// Loads the FlowDocument that args names, if any, and runs the application
        /// </summary>
        /// <param name="args">The command line: the path of a FlowDocument in XAML, or nothing</param>
        /// <returns>The application's exit code</returns>
        public int Run(string[] args)
        {
            if (args.Length > 0)
            {
                using (FileStream stream = File.OpenRead(args[0]))
                {
                    viewer.Document = (IDocumentPaginatorSource)XamlReader.Load(stream);
                }
            }

            return base.Run(MainWindow);
        }

        private void OnCanSaveOrPrint(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = viewer.Document != null;
        }

        private void OnSaveAs(object sender, ExecutedRoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "XPS Documents (*.xps)|*.xps";
            if (dialog.ShowDialog() == true)
            {
                // The package needs read, write and seek access to the stream.
                using (FileStream stream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.ReadWrite))
                {
                    XpsPackager.Create(viewer, annotationService, stream);
                }
            }
        }

        private void OnPrint(object sender, ExecutedRoutedEventArgs e)
        {
            PrintDialog dialog = new PrintDialog();
            if (dialog.ShowDialog() == true)
            {
                dialog.PrintDocument(XpsPackager.Copy(viewer, annotationService), MainWindow.Title);
            }
        }
    }
}
