// Stand-in for itextsharp.dll (iTextSharp 5), which the search loads by reflection from the
// install folder to read a PDF attachment's text page by page: only the reader, the text
// extractor and the simple strategy it names, handing on to PdfPig.
using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace iTextSharp.text.pdf
{
    public class PdfReader
    {
        internal readonly PdfDocument Document;

        public PdfReader(byte[] pdfIn)
        {
            Document = PdfDocument.Open(pdfIn);
        }

        public int NumberOfPages
        {
            get { return Document.NumberOfPages; }
        }
    }
}

namespace iTextSharp.text.pdf.parser
{
    /// <summary> Joins a page's words in reading order, one line of text per line of the page. </summary>
    public class SimpleTextExtractionStrategy
    {
        internal string GetText(Page page)
        {
            var sb = new StringBuilder();
            double lastY = double.NaN;
            foreach (Word word in page.GetWords())
            {
                double y = word.BoundingBox.Bottom;
                if (sb.Length > 0)
                    sb.Append(System.Math.Abs(y - lastY) > word.BoundingBox.Height / 2 ? "\n" : " ");
                sb.Append(word.Text);
                lastY = y;
            }
            return sb.ToString();
        }
    }

    public static class PdfTextExtractor
    {
        /// <summary> The text of page pageNumber (from 1). </summary>
        public static string GetTextFromPage(PdfReader reader, int pageNumber, SimpleTextExtractionStrategy strategy)
        {
            return strategy.GetText(reader.Document.GetPage(pageNumber));
        }
    }
}
