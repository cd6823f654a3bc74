namespace Microsoft.Windows.SdkViewer.Controls
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Packaging;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Annotations;
    using System.Windows.Annotations.Storage;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Xps.Packaging;
    using System.Windows.Xps.Serialization;

    /// <summary>
    /// Handles packaging Xaml Pages and content
    /// </summary>
    public static class XpsPackager
    {
        /// <summary>
        /// Extracts the DocumentViewerBase element and serializes the Xaml out
        /// in Xps format to the stream provided by the caller
        /// </summary>
        /// <param name="documentViewer">
        /// The documentviewer instance, whose document is to be packaged as in Xps format.
        /// </param>
        /// <param name="annotationService">
        /// The AnnotationService used to store annotations
        /// </param>
        /// <param name="stream">
        /// The stream within which the package should be created. The stream must
        /// have read, write, and seek access
        /// </param>
        public static void Create(DocumentViewerBase documentViewer, AnnotationService annotationService, Stream stream)
        {
            if (documentViewer == null)
            {
                throw new ArgumentNullException("documentViewer", "Param must be set to a valid instance of the DocumentViewerBase class (null passed in)");
            }

            if (stream == null)
            {
                throw new ArgumentNullException("stream", "Param must be set to a valid instance of a stream (null passed in)");
            }

            // Only writability is checked here, although opening the package also needs read and
            // seek.
            if (!stream.CanWrite)
            {
                throw new IOException("Cannot write to the stream provided. Please checkthe stream hasn't been close/disposed");
            }

            // The XAML is produced before the package is opened, so a serialization failure leaves
            // the stream untouched.
            string xaml = GetXaml(documentViewer);
            SerializeXaml(xaml, annotationService, stream);
        }

        /// <summary>
        /// Process the DocumentViewer to return equivalent Xps Content
        /// </summary>
        /// <param name="documentViewer">
        /// The <type>DocumentViewer</type> instance, whose document is to be serialized in Xps format.
        /// </param>
        /// <param name="annotationService">
        /// The AnnotationService to use to fetch the annotations
        /// </param>
        /// <returns>Serialized Xps content</returns>
        public static DocumentPaginator Copy(DocumentViewerBase documentViewer, AnnotationService annotationService)
        {
            if (documentViewer == null)
            {
                throw new ArgumentNullException("documentViewer", "Param must be set to a valid instance of the DocumentViewerBase class (null passed in)");
            }

            DocumentPaginator paginator;
            string xaml = GetXaml(documentViewer);
            byte[] content = Encoding.UTF8.GetBytes(xaml);

            using (MemoryStream xamlStream = new MemoryStream(content))
            {
                // Reparsing gives a detached viewer, so the returned paginator does not share the
                // on-screen document.
                DocumentViewerBase docView = (DocumentViewerBase)XamlReader.Load(xamlStream);
                paginator = docView.Document.DocumentPaginator;

                // Without an enabled service the copy carries no notes, as in SerializeXaml: a
                // disabled service has no store.
                if (annotationService != null && annotationService.IsEnabled)
                {
                    // Wrapping makes each page render the annotations held in the service's store.
                    paginator = new AnnotationDocumentPaginator(paginator, annotationService.Store);
                }
            }

            return paginator;
        }

        /// <summary>
        /// Returns the serialized xaml content of the document the documentviewer is showing
        /// </summary>
        /// <param name="documentViewer">The DocumentViewerBase instance whose content is to be packaged</param>
        /// <returns>Serilizer xaml</returns>
        private static string GetXaml(DocumentViewerBase documentViewer)
        {
            string xaml = string.Empty;

            // Serialize the document viewer to xaml
            using (MemoryStream xamlStream = new MemoryStream())
            {
                XamlWriter.Save(documentViewer, xamlStream);
                // GetBuffer returns the whole backing array, which can hold unused bytes past the
                // written XAML. The cut further down discards them.
                xaml = Encoding.UTF8.GetString(xamlStream.GetBuffer());
            }

            // Some adtype type properties get inlined to DependencyObject.Name as a xmlns: and a number is added unknowingly
            // from the xml serializer. So lets renumber all ocurrences of this pattern
            MatchCollection matches = Regex.Matches(xaml, "Name=\"([^\"]+)\"");
            // Each name keeps its length: its last sLength characters become the match index. For
            // example, Name="Button_17" at match 3 becomes "Button_13". Walking backwards keeps
            // earlier group offsets valid while the string is rebuilt.
            for (int i = matches.Count - 1; i >= 0; i--)
            {
                // The index we are about to write into the end of Name="***_i"
                string sIndex = i.ToString();
                int sLength = sIndex.Length;
                Group group = matches[i].Groups[1];

                // A name no longer than the index stays as it is: cutting it would leave only
                // digits, which is no valid name, or a negative length.
                if (group.Length <= sLength)
                {
                    continue;
                }

                string sTemp = group.Value.Substring(0, group.Length - sLength) + sIndex;
                xaml = xaml.Substring(0, group.Index) + sTemp + xaml.Substring(group.Index + group.Length);
            }

            // Some adtype type properties get inlined to DependencyObject.Name as a x:key and a number is added unknowingly
            // from the xml serializer. "x:key" lets renumber all ocurrences of this pattern for styles and brushes
            matches = Regex.Matches(xaml, "x:Key=\"(XamlViewerMenuItemStyle|CheckerBoardBrush)\"");
            // Same renumbering as for Name, applied only to the two keys listed in the pattern.
            for (int i = matches.Count - 1; i >= 0; i--)
            {
                // The index we are about to write into the end of x:Key="***_i"
                string sIndex = i.ToString();
                int sLength = sIndex.Length;
                Group group = matches[i].Groups[1];

                string sTemp = group.Value.Substring(0, group.Length - sLength) + sIndex;
                xaml = xaml.Substring(0, group.Index) + sTemp + xaml.Substring(group.Index + group.Length);
            }

            // There are some extra xmlns definitions which have something similar to
            // <?Mapping Xmlns="PresentationCore_Provider_12345" ClrNamespace="..." ?>
            // plus an inlined string which should be removed. Lets remove all ocurrences of this pattern
            xaml = Regex.Replace(xaml, "<\\?Mapping[^>]+><mscorlib_System_\\d+:String[^>]*>([^<]+?)</mscorlib_System_\\d+:String>", "$1", RegexOptions.Multiline | RegexOptions.Compiled);

            // AccelaratorKeys for CommandBars is being returned in the Xaml where it is not a valid key
            xaml = Regex.Replace(xaml, "<PresentationCore_Provider_\\d+:AutomationProvider.AcceleratorKey>.*?</PresentationCore_Provider_\\d+:AutomationProvider.AcceleratorKey>", "", RegexOptions.Multiline | RegexOptions.Compiled);

            string strCutoffPoint = ">";
            // Keeps everything up to the root element's closing tag, the last '>' in the text, and
            // drops the unused buffer bytes after it.
            xaml = xaml.Substring(0, xaml.LastIndexOf(strCutoffPoint) + strCutoffPoint.Length);
            return xaml;
        }

        /// <summary>
        /// Writes the xaml to a package using the provided stream
        /// </summary>
        /// <param name="xamlContent">Serialized Xaml as a string</param>
        /// <param name="stream">The stream in which to serialize the xaml as a Xps Document</param>
        private static void SerializeXaml(string xamlContent, AnnotationService annotationService, Stream stream)
        {
            byte[] content = Encoding.UTF8.GetBytes(xamlContent);

            using (MemoryStream xamlStream = new MemoryStream(content))
            {
                // FileMode.Create replaces any package already in the stream, and the package
                // needs read, write and seek access.
                using (Package container = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite))
                {
                    using (XpsDocument xpsFile = new XpsDocument(container, CompressionOption.Normal))
                    {
                        XpsPackagingPolicy policy = new XpsPackagingPolicy(xpsFile);
                        XpsSerializationManager xpsWriter = new XpsSerializationManager(policy, false);
                        DocumentViewerBase docView = (DocumentViewerBase)XamlReader.Load(xamlStream);
                        DocumentPaginator paginator = docView.Document.DocumentPaginator;

                        // A disabled service is treated like a missing one, so no notes are
                        // written.
                        if (annotationService == null || !annotationService.IsEnabled)
                        {
                            xpsWriter.SaveAsXaml(paginator);
                        }
                        else
                        {
                            // Copy the annotations into a temporary AnnotationService attached
                            // to the loaded viewer, so they are serialized with its document
                            using (MemoryStream annStream = new MemoryStream())
                            {
                                // The notes must be anchored to the reparsed viewer's document,
                                // not the on-screen one. So a temporary service on that viewer is
                                // filled from the caller's store.
                                AnnotationService tempService = new AnnotationService(docView);
                                tempService.Enable(new XmlStreamStore(annStream));
                                AnnotationStore annotationStore = tempService.Store;
                                IList<Annotation> annotations = annotationService.Store.GetAnnotations();
                                foreach (Annotation ann in annotations)
                                {
                                    annotationStore.AddAnnotation(ann);
                                }

                                paginator = new AnnotationDocumentPaginator(paginator, tempService.Store);
                                xpsWriter.SaveAsXaml(paginator);
                                // The copied notes are taken out of the temporary store once the
                                // document has been written, before the service is disabled.
                                foreach (Annotation ann in annotations)
                                {
                                    annotationStore.DeleteAnnotation(ann.Id);
                                }

                                if (tempService != null)
                                {
                                    tempService.Disable();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
