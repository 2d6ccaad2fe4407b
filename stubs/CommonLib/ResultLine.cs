// Replaces the maker's CommonLib (not available); written from its callers in ClassicTrek and DorvaLix.

using System.Drawing;

namespace CommonLib
{
    /// <summary>
    /// One line of a ResultBox: text, colour and alignment.
    /// </summary>
    public class ResultLine
    {
        public ResultLine(string aText)
            : this(aText, Brushes.Black, ResultBox.CenterState.Left)
        {
        }

        public ResultLine(string aText, ResultBox.CenterState aCenter)
            : this(aText, Brushes.Black, aCenter)
        {
        }

        public ResultLine(string aText, Brush aBrush)
            : this(aText, aBrush, ResultBox.CenterState.Left)
        {
        }

        public ResultLine(string aText, Brush aBrush, ResultBox.CenterState aCenter)
        {
            Text = aText;
            Foreground = aBrush;
            Center = aCenter;
        }

        /// <summary>The text exactly as given.</summary>
        public string Text { get; }

        internal Brush Foreground { get; }

        internal ResultBox.CenterState Center { get; }
    }
}
