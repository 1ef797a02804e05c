using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace IxbeRia
{
    /// <summary>
    /// Pages of the given size from a wrapped paginator, whose content is laid out inside the
    /// given margin (a width each side and a height top and bottom).
    /// </summary>
    public class DocumentPaginatorWrapper : DocumentPaginator
    {
        private DocumentPaginator paginator;
        private Size pageSize;
        private Size margin;

        public DocumentPaginatorWrapper(DocumentPaginator paginator, Size pageSize, Size margin)
        {
            this.paginator = paginator;
            this.pageSize = pageSize;
            this.margin = margin;
            paginator.PageSize = new Size(pageSize.Width - margin.Width * 2, pageSize.Height - margin.Height * 2);
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            DocumentPage page = paginator.GetPage(pageNumber);

            // The wrapped page is moved in by the margin.
            ContainerVisual pageVisual = new ContainerVisual();
            pageVisual.Children.Add(page.Visual);
            pageVisual.Transform = new TranslateTransform(margin.Width, margin.Height);

            return new DocumentPage(pageVisual, pageSize, Move(page.BleedBox), Move(page.ContentBox));
        }

        private Rect Move(Rect rect)
        {
            rect.Offset(margin.Width, margin.Height);
            return rect;
        }

        public override bool IsPageCountValid
        {
            get { return paginator.IsPageCountValid; }
        }

        public override int PageCount
        {
            get { return paginator.PageCount; }
        }

        public override Size PageSize
        {
            get { return pageSize; }
            set { pageSize = value; }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return paginator.Source; }
        }
    }
}
