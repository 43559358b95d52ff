/*
 * Locates parts of a FlowDocument by walking it with DocumentParser. The parser's Tag2 carries the
 * search input, and its Tag is the result slot that the visit handlers fill. FindCursor returns
 * the table cell that holds a text pointer, and RemoveExtraLine2 drops a cell's first paragraph
 * when that paragraph contains a given text.
 */
using System.Windows.Documents;

namespace ralvaTra.Patient.Reports.Parser
{
    public static class CursorFinder
    {
        /// <summary>
        /// Returns null when no cell contains the pointer. If several cells do, as with nested
        /// tables, the last one visited wins, because each match overwrites Tag.
        /// </summary>
        public static TableCell FindCursor(FlowDocument flowDoc, TextPointer currentCursor)
        {
            DocumentParser parser = new DocumentParser();
            parser.VisualVisited += new DocumentParser.DocumentVisitedEventHandler(parse_FindCursor);
            parser.Tag2 = currentCursor;
            parser.Walk(flowDoc);
            return parser.Tag as TableCell;
        }

        private static void parse_FindCursor(object sender, object visitedObject, bool start)
        {
            var parser = sender as DocumentParser;
            if (parser == null)
            {
                return;
            }
            if (visitedObject is TableCell)
            {
                var tableCell = visitedObject as TableCell;
                TextRange range = new TextRange(tableCell.ContentStart, tableCell.ContentEnd);
                // A cell matches when the pointer lies anywhere between its content start and end,
                // including inside any nested content.
                if (range.Contains(parser.Tag2 as TextPointer))
                {
                    parser.Tag = tableCell;
                }

            }
        }

        /// <summary>
        /// remove the first line that was set because of a stan.
        /// since we are generation from xml, and it is not a part of the xml,  we are not going to use this starndard.
        /// </summary>
        /// <param name="cell"></param>
        public static void RemoveExtraLine2(string extraLine, TableCell cell)
        {
            try
            {
                if (cell == null) return;

                var parser = new DocumentParser();
                parser.VisualVisited += new DocumentParser.DocumentVisitedEventHandler(parser2_Findline);
                parser.Tag2 = extraLine;
                var firstBlock = cell.Blocks.FirstBlock as Paragraph;
                // Only the first block is searched, so matching text elsewhere in the cell never
                // triggers the removal.
                parser.TraverseParagraph<InlineField>(firstBlock);
                // The whole first paragraph is removed, not just the matching run.
                if (parser.Tag as Run != null)
                {
                    var firstParagraph = cell.Blocks.FirstBlock as Paragraph;
                    if (firstParagraph != null)
                        cell.Blocks.Remove(firstParagraph);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        private static void parser2_Findline(object sender, object visitedObject, bool start)
        {
            var parser = sender as DocumentParser;
            if (parser == null)
            {
                return;
            }

            if (visitedObject is Run)
            {

                var r = visitedObject as Run;
                // A Run counts as a match when its text contains the search string anywhere, not
                // only when it equals it.
                if (r.Text.Contains(parser.Tag2 as string))
                {
                    parser.Tag = r;
                }
            }
        }
    }
}
