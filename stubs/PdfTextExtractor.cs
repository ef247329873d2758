// Replacement for iTextSharp 5's iTextSharp.text.pdf.parser, which the served port
// iTextSharp.LGPLv2.Core lacks: only what CreateMember.SendEmail calls. It reads a page's content
// stream and collects the strings of its text operators, one line for each line of text.
using System.Text;

namespace iTextSharp.text.pdf.parser
{
    /// <summary>
    /// iTextSharp's own interface is a render listener that gets TextRenderInfo objects plus
    /// text-block and image callbacks; this one gets only bare strings and line breaks.
    /// </summary>
    public interface ITextExtractionStrategy
    {
        void RenderText(string text);

        void NewLine();

        string GetResultantText();
    }

    public class SimpleTextExtractionStrategy : ITextExtractionStrategy
    {
        private readonly StringBuilder _text = new StringBuilder();

        public void RenderText(string text)
        {
            _text.Append(text);
        }

        public void NewLine()
        {
            if (_text.Length > 0 && _text[_text.Length - 1] != '\n')
            {
                _text.Append('\n');
            }
        }

        public string GetResultantText()
        {
            return _text.ToString();
        }
    }

    public static class PdfTextExtractor
    {
        public static string GetTextFromPage(PdfReader reader, int pageNumber, ITextExtractionStrategy strategy)
        {
            var parser = new PdfContentParser(new PrTokeniser(reader.GetPageContent(pageNumber)));
            var operands = new System.Collections.Generic.List<PdfObject>();
            while (parser.Parse(operands).Count > 0)
            {
                var op = operands[operands.Count - 1].ToString();
                switch (op)
                {
                    case "T*":
                    case "ET":
                        strategy.NewLine();
                        break;
                    case "Td":
                    case "TD":
                        if (((PdfNumber) operands[1]).FloatValue != 0)
                        {
                            strategy.NewLine();
                        }
                        break;
                    case "'":
                    case "\"":
                        strategy.NewLine();
                        strategy.RenderText(((PdfString) operands[operands.Count - 2]).ToUnicodeString());
                        break;
                    case "Tj":
                        // Strings are decoded by ToUnicodeString alone, without the page fonts'
                        // encodings that iTextSharp's extractor applies.
                        strategy.RenderText(((PdfString) operands[0]).ToUnicodeString());
                        break;
                    case "TJ":
                        foreach (var item in ((PdfArray) operands[0]).ArrayList)
                        {
                            if (item is PdfString)
                            {
                                strategy.RenderText(((PdfString) item).ToUnicodeString());
                            }
                        }
                        break;
                }
            }
            return strategy.GetResultantText();
        }
    }
}
