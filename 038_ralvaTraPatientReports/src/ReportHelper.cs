using System;
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using Microsoft.Win32;
using Toolbox.Utils;
using System.Windows.Controls;
using Toolbox.Utils.Interfaces;
using ralvaTra.Patient.Reports.Parser;

namespace ralvaTra.Patient.Reports
{
    /// <summary>
    /// Report type ids, file extensions, and conversions between FlowDocument, XAML bytes and XPS.
    /// </summary>
    public class ReportHelper
    {
        /// <summary>application/vnd.ms-word.document.12	.docx</summary>
        public static string WordExtension = ".docx";
        /// <summary>	.docm	application/vnd.ms-word.document.macroEnabled.12</summary>
        public static string WordMacrosEnabledExtension = ".docm";
        /// <summary>Xaml, same as flowdocument</summary>
        public static string NativeExtension = ".xaml";
        /// <summary>In Pdf format</summary>
        public static string PublishExtension = ".pdf";
        /// <summary>External ReportTypeName</summary>
        public static string ExternalReportTypeName = "External";
        /// <summary>Predefined ReportTypeName</summary>
        public static string PredefinedReportTypeName = "Exam Info";

        /// <summary>ExternarReportTypeId</summary>
        public static Guid ExternarReportTypeId
        {
            get
            {
                return new Guid("CBB7716B-A03D-4831-B28D-541F5BBFD409");
            }
        }
        /// <summary>PredefineReportTypeNativeId</summary>
        public static Guid PredefinedReportTypeNativeId
        {
            get
            {
                return new Guid("ae505a8d-4e0c-4b6c-83fa-3561d18c4354");
            }
        }
        /// <summary>PredefinedReportTypeWordId</summary>
        public static Guid PredefinedReportTypeWordId
        {
            get
            {
                return new Guid("125B7EEA-CC41-43C1-9A5E-5FE04F0CD2BC");
            }
        }
        /// <summary>
        ///  the word template for literal
        /// </summary>
        public static Guid PredefinedReportTypeWordBlankId
        {
            get
            {
                return new Guid("50201cdf-ba2f-47ac-8119-9661fc63c35e");
            }
        }
        /// <summary>Pdf published</summary>
        public static Guid PublishedReportTypeId
        {
            get
            {
                return new Guid("46F3DC83-C6D3-48A5-8CE2-82A991FE208C");
            }
        }
        /// <summary>GenericReportTypeId</summary>
        public static Guid GenericReportTypeId
        {
            get
            {
                return new Guid("38b8eadb-3749-43ca-a189-53774cc56615");
            }
        }
        /// <summary>ReportValueTypeBinaryId</summary>
        public static Guid ReportValueTypeBinaryId
        {
            get
            {
                return new Guid("79b48f37-895d-4220-815d-bde5792aeff3");
            }
        }
        /// <summary>ReportValueTypeHL7OnlyStringId</summary>
        public static Guid ReportValueTypeHL7OnlyStringId
        {
            get
            {
                return new Guid("8C44B311-1315-4878-8FD5-6526E5FB74D5");
            }
        }

        /// <summary>
        /// is the report type one of the predefined ones
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public static bool IsPredefined(Guid typeId)
        {
            // Guid equality compares values, so it does not matter that the literals mix upper and
            // lower case hex. The Word blank type counts as predefined; the generic, external and
            // published types do not.
            return typeId == PredefinedReportTypeWordId
                || typeId == PredefinedReportTypeNativeId
                || typeId == PredefinedReportTypeWordBlankId;
        }

        /// <summary>
        /// enum myWdOriginalFormat
        /// </summary>
        public enum myWdOriginalFormat
        {
            /// <summary>
            /// Native format
            /// </summary>
            wdWordDocument = 0,
            /// <summary>
            /// Original document format
            /// </summary>
            wdOriginalDocumentFormat = 1,
            /// <summary>
            /// Prompt user
            /// </summary>
            wdPromptUser = 2
        }

        /// <summary>
        /// enum myWdSaveOptions
        /// </summary>
        public enum myWdSaveOptions
        {
            /// <summary>
            /// Prompt to save changes
            /// </summary>
            wdPromptToSaveChanges = -2,
            /// <summary>
            /// Save changes
            /// </summary>
            wdSaveChanges = -1,
            /// <summary>
            /// Do not save changes
            /// </summary>
            wdDoNotSaveChanges = 0
        }

        /// <summary>
        /// enum MyWdSaveFormat
        /// </summary>
        public enum MyWdSaveFormat
        {
            /// <summary>
            /// Microsoft Word 97 - 2003
            /// </summary>
            wdFormatDocument97 = 0,
            /// <summary>
            /// Microsoft Word 97 - 2003 & Word 6.0/95 - RTF
            /// </summary>
            wdFormatDocument = 0,
            /// <summary>
            /// Microsoft Word 97 - 2003 Template
            /// </summary>
            wdFormatTemplate97 = 1,
            /// <summary>
            /// Microsoft Word 97 - 2003 Template
            /// </summary>
            wdFormatTemplate = 1,
            /// <summary>
            /// Text
            /// </summary>
            wdFormatText = 2,
            /// <summary>
            /// Text with line breaks
            /// </summary>
            wdFormatTextLineBreaks = 3,
            /// <summary>
            /// For Dos
            /// </summary>
            wdFormatDOSText = 4,
            /// <summary>
            /// For Dos, with line breaks
            /// </summary>
            wdFormatDOSTextLineBreaks = 5,
            /// <summary>
            /// RTF
            /// </summary>
            wdFormatRTF = 6,
            /// <summary>
            /// Unicode
            /// </summary>
            wdFormatUnicodeText = 7,
            /// <summary>
            /// Encoded
            /// </summary>
            wdFormatEncodedText = 7,
            /// <summary>
            /// HTML
            /// </summary>
            wdFormatHTML = 8,
            /// <summary>
            /// Web archive
            /// </summary>
            wdFormatWebArchive = 9,
            /// <summary>
            /// Filtered Html
            /// </summary>
            wdFormatFilteredHTML = 10,
            /// <summary>
            /// XML
            /// </summary>
            wdFormatXML = 11,
            /// <summary>
            /// XML
            /// </summary>
            wdFormatXMLDocument = 12,
            /// <summary>
            /// XML
            /// </summary>
            wdFormatXMLDocumentMacroEnabled = 13,
            /// <summary>
            /// XML Template
            /// </summary>
            wdFormatXMLTemplate = 14,
            /// <summary>
            /// XML Template
            /// </summary>
            wdFormatXMLTemplateMacroEnabled = 15,
            /// <summary>
            /// Document
            /// </summary>
            wdFormatDocumentDefault = 16,
            /// <summary>
            /// PDF
            /// </summary>
            wdFormatPDF = 17,
            /// <summary>
            /// XPS
            /// </summary>
            wdFormatXPS = 18,
            /// <summary>
            /// Flat XML
            /// </summary>
            wdFormatFlatXML = 19,
            /// <summary>
            /// Flat XML
            /// </summary>
            wdFormatFlatXMLMacroEnabled = 20,
            /// <summary>
            /// Flat XML
            /// </summary>
            wdFormatFlatXMLTemplate = 21,
            /// <summary>
            /// Flat XML
            /// </summary>
            wdFormatFlatXMLTemplateMacroEnabled = 22,
            /// <summary>
            /// Open document
            /// </summary>
            wdFormatOpenDocumentText = 23,
        }

        /// <summary>
        /// call the print dialog and then the print process
        /// </summary>
        /// <param name="document"></param>
        public static void Print(FlowDocument document)
        {
            // Printing works on a clone, so the padding and column changes below do not alter the
            // caller's document.
            var ccDoc = Clone(document);
            PrintDocumentImageableArea pia = null;
            // Shows the print dialog. The writer and area come back null when the user cancels,
            // and then nothing is printed.
            XpsDocumentWriter xdw = PrintQueue.CreateXpsDocumentWriter(ref pia);
            if (xdw != null && pia != null)
            {
                DocumentPaginator paginator = (ccDoc as IDocumentPaginatorSource).DocumentPaginator;
                paginator.PageSize = new Size(pia.MediaSizeWidth, pia.MediaSizeHeight);
                // Each side uses the larger of 72 units (0.75 inch at 96 per inch) and the
                // printer's unprintable margin. For example, with media width 816, origin 24 and
                // extent 768, the right gap is 24, so 72 is used.
                Thickness t = new Thickness(72);
                ccDoc.PagePadding = new Thickness(
                    Math.Max(pia.OriginWidth, t.Left),
                    Math.Max(pia.OriginHeight, t.Top),
                    Math.Max(pia.MediaSizeWidth - (pia.OriginWidth + pia.ExtentWidth), t.Right),
                    Math.Max(pia.MediaSizeHeight - (pia.OriginHeight + pia.ExtentHeight), t.Bottom));
                // An infinite column width keeps a single column per page; otherwise FlowDocument
                // splits a wide page into several columns.
                ccDoc.ColumnWidth = double.PositiveInfinity;

                xdw.Write(paginator);
            }
        }

        #region Save as Native

        // Calling RemovePackage() usually causes the XpsDocument that was opened with p/opaque to be
        // re-opened, this time with the XpsDocumentStore infrastructure.
        // The XpsDocumentStore infrastructure has a non-deterministic locking heuristic that's 
        // affecting the availability of that file. An alternate workaround could be to keep the 
        // original XpsDocument disposed before re-opening with the p/opaque URI.  This would mean 
        // destroying (in this case, re-creating) any objects based on that XPS document first.

        /// <summary>
        /// Save a flowdocument as a native file ( with Xps extension)
        /// </summary>
        /// <param name="flow"></param>
        /// <param name="fileName"></param>
        public static void SaveAsXps2(FlowDocument flow, string fileName)
        {
            // Works on a copy, so whatever RichTextBoxToField changes does not reach the caller's
            // document.
            FlowDocument ccdoc = Clone(flow);
            FreeTextHelper.RichTextBoxToField(ccdoc);

            // Step 1: create the file we're going to save to
            Package package = Package.Open(fileName, FileMode.Create, FileAccess.ReadWrite);
            string packUri = "pack://report.xps";
            // AddPackage throws if the URI is already registered. This fixed URI is shared with
            // CreateXpsDocument, so any earlier registration is removed first.
            PackageStore.RemovePackage(new Uri(packUri));
            PackageStore.AddPackage(new Uri(packUri), package);

            // Step 2: create the XPS document
            var xpsDoc = new XpsDocument(package, CompressionOption.NotCompressed, packUri);

            // Step 3: Create the XpsSerializationManager
            XpsSerializationManager xpsSerializationManager = new XpsSerializationManager(new XpsPackagingPolicy(xpsDoc), false);

            // Step 4: Create a paginator for the DocumentPaginator

            var paginator = new ReportPaginator(ccdoc);

            // Commit must come before package.Close, so the serialized pages are written into the
            // package.
            xpsSerializationManager.SaveAsXaml(paginator);
            xpsSerializationManager.Commit();
            package.Close();

            //openned file

            var xpsDoc2 = new XpsDocument(fileName, FileAccess.Read);
            xpsDoc2.Close();
        }

        /// <summary>
        /// Save a flowdocument as a native file
        /// </summary>
        /// <param name="flowDocument"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public static byte[] FlowDocumentToXPS(FlowDocument flowDocument, int width, int height)
        {
            var mem = new MemoryStream();
            using (var package = Package.Open(mem, FileMode.CreateNew))
            {
                using (var xpsDoc = new XpsDocument(package, CompressionOption.NotCompressed))
                {
                    var xpsSerializationManager = new XpsSerializationManager(new XpsPackagingPolicy(xpsDoc), false);
                    DocumentPaginator paginator = ((IDocumentPaginatorSource)flowDocument).DocumentPaginator;
                    // Unlike Print, the page size is set on the caller's own document paginator.
                    // Units are device-independent, 96 per inch.
                    paginator.PageSize = new Size(width, height);
                    xpsSerializationManager.SaveAsXaml(paginator);
                    xpsSerializationManager.Commit();
                }
                package.Close();
                // Read after package.Close, so the package has finished writing to the stream.
                // ToArray still works on a closed MemoryStream.
                return mem.ToArray();
            }
        }

        #endregion


        /// <summary>
        /// Convert a string to a flow doc
        /// </summary>
        /// <param name="content"></param>
        public static FlowDocument StringToFlowDocument(string content)
        {
            // Empty input gives an empty document, but malformed XAML gives null after a warning.
            // Callers must handle both.
            if (string.IsNullOrEmpty(content))
            {
                return new FlowDocument();
            }
            // Encoded as UTF-8, the same as FlowdocumentToByte, so both kinds of stored content
            // load the same way.
            var bytes = Encoding.UTF8.GetBytes(content);
            MemoryStream mstream = new MemoryStream();
            mstream.Write(bytes, 0, bytes.Length);
            mstream.Position = 0;

            FlowDocument doc = new FlowDocument();

            try
            {
                doc = XamlReader.Load(mstream) as FlowDocument;
            }
            catch (Exception ex)
            {
                ServiceContainer.Current.GetService<IMessageBoxService>().ShowWarningMessage("Error in FlowDocument", ex.Message);
                return null;
            }

            return doc;
        }

        /// <summary>
        /// Convert a string to a flow doc
        /// </summary>
        /// <param name="content"></param>
        public static FlowDocument ByteToFlowDocument(byte[] content)
        {
            // Unlike StringToFlowDocument, empty input gives null and parse errors propagate to
            // the caller.
            if (content == null || content.Length == 0)
            {
                return null;
            }

            MemoryStream mstream = new MemoryStream();
            mstream.Write(content, 0, content.Length);
            mstream.Position = 0;

            // Null when the root element is not a FlowDocument.
            return XamlReader.Load(mstream) as FlowDocument;
        }

        /// <summary>
        /// Convert a FlowDocument to a XpsDocument
        /// </summary>
        /// <param name="flow"></param>
        /// <returns></returns>
        public static XpsDocument CreateXpsDocument(FlowDocument flow)
        {
            #region Save as Native
            // Step 1: create the file we're going to save to
            Package package = Package.Open(new MemoryStream(), FileMode.Create, FileAccess.ReadWrite);
            string packUri = "pack://report.xps";
            // Uses the same URI as SaveAsXps2, so each call replaces the other's registration. The
            // package is left open and registered because the returned document reads from it.
            PackageStore.RemovePackage(new Uri(packUri));
            PackageStore.AddPackage(new Uri(packUri), package);

            // Step 2: create the XPS document
            var xpsDoc = new XpsDocument(package, CompressionOption.NotCompressed, packUri);

            // Step 3: Create the XpsSerializationManager
            XpsSerializationManager xpsSerializationManager = new XpsSerializationManager(new XpsPackagingPolicy(xpsDoc), false);

            // Step 4: Create a paginator for the DocumentPaginator
            var paginator = new ReportPaginator(flow);
            xpsSerializationManager.SaveAsXaml(paginator);
            // Returned without Commit or Close; the in-memory package lives as long as the
            // returned document needs it.
            return xpsDoc;

            #endregion
        }

        /// <summary>
        /// Convert a FlowDocument to a FixedDocumentSequence
        /// </summary>
        /// <param name="flow"></param>
        /// <returns></returns>
        public static FixedDocumentSequence CreateFixedDocument(FlowDocument flow)
        {
            var xpsDoc = CreateXpsDocument(flow);

            // The sequence is read from the package that CreateXpsDocument left open.
            return xpsDoc.GetFixedDocumentSequence();
        }

        /// <summary>
        /// Clone a flowdocument
        /// </summary>
        /// <param name="from"></param>
        /// <returns></returns>
        public static FlowDocument Clone(FlowDocument from)
        {
            // Deep copy by XAML round trip. Only what XamlWriter serializes survives, so event
            // handlers attached in code are not carried over.
            string xaml = System.Windows.Markup.XamlWriter.Save(from);
            using (MemoryStream mstream = new MemoryStream())
            {
                var bytes = Encoding.UTF8.GetBytes(xaml);
                mstream.Write(bytes, 0, bytes.Length);
                mstream.Position = 0;
                return XamlReader.Load(mstream) as FlowDocument;
            }
        }

        /// <summary>
        /// Convert flow doc to bytes, to be used as a model to create a binary report 
        /// </summary>
        /// <param name="flow"></param>
        /// <returns></returns>
        public static byte[] FlowdocumentToByte(FlowDocument flow)
        {
            string xaml = XamlWriter.Save(flow);
            return Encoding.UTF8.GetBytes(xaml);
        }

        /// <summary>
        /// Get the directory of reports
        /// </summary>
        /// <returns></returns>
        public static string GetReportPath()
        {
            string reportPath = Path.GetTempPath();

            // Covers a temp folder that has been removed; normally it already exists.
            if (!Directory.Exists(reportPath))
            {
                Directory.CreateDirectory(reportPath);
            }
            return reportPath;
        }


        /// <summary>
        /// is word installed
        /// </summary>
        /// <returns></returns>
        public static bool IsWordInstalled()
        {
            try
            {
                // The first answer is cached for the life of the process, including a false answer
                // caused by an error. Installing Word afterwards needs a restart to be noticed.
                if (_isWordIsInstalled != null)
                {
                    return (bool)_isWordIsInstalled;
                }

                // Word counts as installed when the Word.Application ProgID is registered under
                // HKEY_CLASSES_ROOT.
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("Word.Application"))
                {
                    _isWordIsInstalled = key != null;
                    return (bool)_isWordIsInstalled;
                }
            }
            catch
            {
                _isWordIsInstalled = false;
                return false;
            }
        }

        private static bool? _isWordIsInstalled;

        /// <summary> 
        /// Managed to unmanaged errors used to crash when Deployed
        /// This will prevent that error  
        /// </summary> 
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (File.Exists(Path.Combine(path, args.Name)))
            {
                return Assembly.LoadFile(Path.Combine(path, args.Name));
            }
            return null;
        }


        /// <summary>
        /// Returns the predefined type to hide: the Word type when Word is missing, otherwise the
        /// native type.
        /// </summary>
        public static Guid ReportTypeNotToShow()
        {
            if (!IsWordInstalled())
            {
                return PredefinedReportTypeWordId;
            }
            else
            {
                return PredefinedReportTypeNativeId;
            }
        }
    }
}
