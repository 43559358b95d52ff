/*
 * Paginates a private copy of a FlowDocument and wraps each page so that its content sits slightly
 * lower and the page reports the document's PageWidth and PageHeight as its size. ReportHelper
 * passes it to the XPS serializer when saving documents. The page count is filled in only when
 * page 0 is requested, so PageCount is meaningful only after that page has been fetched.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Markup;

namespace ralvaTra.Patient.Reports
{
    public class ReportPaginator : DocumentPaginator
    {
        private int _pageCount;

        protected DocumentPaginator _paginator;

        private FlowDocument _flowdocument;

        private Size _pageSize = Size.Empty;

        private double _pageHeight = 0;
        private double _pageWidth = 0;

        /// <summary>
        /// Cloning through XAML keeps pagination from changing the caller's document; the page size
        /// is read once from the clone's PageWidth and PageHeight.
        /// </summary>
        public ReportPaginator(FlowDocument doc)
        {
            _flowdocument = ReportHelper.Clone(doc);
            _pageHeight = _flowdocument.PageHeight;
            _pageWidth = _flowdocument.PageWidth;
            _pageSize = new Size(_pageWidth, _pageHeight);
            _paginator = ((IDocumentPaginatorSource)_flowdocument).DocumentPaginator;
        }

        public override bool IsPageCountValid
        {
            get
            {
                return _paginator.IsPageCountValid;
            }
        }

        public override int PageCount
        {
            get
            {
                return _pageCount;
            }
        }

        /// <summary>
        /// The setter only stores the value: the inner paginator is not resized, and GetPage
        /// overwrites this value with each inner page's size.
        /// </summary>
        public override Size PageSize
        {
            get
            {
                return _pageSize; 
            }
            set
            {
                _pageSize = value;
            }
        }

        public override IDocumentPaginatorSource Source
        {
            get
            {
                return _paginator.Source;
            }
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            // Page 0 triggers a full layout pass, so PageCount reflects the inner paginator from
            // then on; before that it is 0.
            if (pageNumber == 0)
            {
                _paginator.ComputePageCount();
                _pageCount = _paginator.PageCount;
            }

            var page = _paginator.GetPage(pageNumber);
            if (page == DocumentPage.Missing)
            {
                return DocumentPage.Missing;
            }

            _pageSize = page.Size;

            var pageVisualParent = new ContainerVisual();
            // Only a vertical shift is applied, 2% of the page height; for example, 21.12 units
            // for a height of 1056.
            var pageVisual = new ContainerVisual();
            // Offset so content inside the document page don't stick to the
            // edge of the page
            pageVisual.Offset = new Vector(
                0.00 * _pageHeight, 0.02 * _pageHeight);

            pageVisual.Children.Add(page.Visual);
            pageVisualParent.Children.Add(pageVisual);

            // The boxes keep the inner page's margin below them but are measured against the
            // document height. With a _pageHeight of 1056, an inner height of 1000 and a bleed
            // height of 980, the bleed box is 1056 - 20 = 1036 tall.
            var bleedBox = new Rect(page.BleedBox.Left,
                page.BleedBox.Top,
                page.BleedBox.Width,
                _pageHeight - (page.Size.Height - page.BleedBox.Size.Height));

            var contentBox = new Rect(page.ContentBox.Left,
                 page.ContentBox.Top,
                 page.ContentBox.Width,
                 _pageHeight - (page.Size.Height - page.ContentBox.Size.Height));

            // The page size is truncated to whole units, so 816.5 becomes 816.
            return new DocumentPage(pageVisualParent, new Size((int)_pageWidth, (int)_pageHeight), bleedBox, contentBox);
        }

        ///  <summary>
        ///  This reads a block within another flowdocument stretched to
        ///  make a page and gets the content from it.
        ///  </summary>
        ///  <param name="block">Block to clone.</param>
        ///  <param name="pageNumber">Page number</param>
        ///  <returns>Topmost visual.</returns>
        private ContainerVisual CloneVisualBlock(Block block, int pageNumber)
        {
            var flow = new FlowDocument
            {
                // Set up for the layout math
                ColumnWidth = double.PositiveInfinity,
                // Copy measurements from original document
                PageHeight = _pageHeight,
                PageWidth = _pageWidth,
                PagePadding = new Thickness(0),
            };

            // Copying the block through XAML leaves the original block in its own document, since
            // a block can have only one parent.
            var parsedBlock = XamlReader.Parse(XamlWriter.Save(block)) as Block;

            flow.Blocks.Add(parsedBlock);

            var paginator = ((IDocumentPaginatorSource)flow).
                 DocumentPaginator;

            // Zero padding and an infinite ColumnWidth lay the block out as one column filling the
            // page; only the first page's visual is returned.
            var page = paginator.GetPage(0);

            return (ContainerVisual)page.Visual;
        }

    }
}
