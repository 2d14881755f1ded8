/*
 * Builds display text from tagged items. Untagged texts are joined by spaces on one pending line,
 * and each tagged item gets its own "Tag: Text" line. For example, appending "A", then "B", then
 * tag "Name" with text "X" gives "A B\nName: X\n", with Name translated.
 */
namespace Zaltelio.Data
{
    public class TaggedInfoSummary
    {
        private string iText = string.Empty;
        private bool iPartialLine = false;

        public string Text
        {
            get { return iText; }
        }

        public void Append( TaggedInfoItem aItem )
        {
            // Items with empty text are ignored whether or not they are tagged.
            if ( aItem.Text.Length > 0 )
            {
                // Untagged item - append to the current line
                if ( 0 == aItem.UntranslatedTag.Length )
                {
                    if ( iPartialLine )
                    {
                        iText += " ";
                    }

                    iText += aItem.Text;
                    iPartialLine = true;
                }
                else
                {
                    // A pending untagged line is finished first, so a tagged line never shares a
                    // line with untagged text.
                    EndLine();
                    iText += aItem.Tag + ": " + aItem.Text + "\n";
                }
            }
        }

        public void EndLine()
        {
            // Adds a newline only if a line is pending, so calling this twice in a row does not
            // produce a blank line.
            if ( iPartialLine )
            {
                iText += "\n";
                iPartialLine = false;
            }
        }
    }
}
