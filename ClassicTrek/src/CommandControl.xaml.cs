using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace ClassicTrek
{
    /// <summary>
    /// The Command tab's message log: one coloured line per entry, newest at the bottom and kept
    /// in view.
    /// </summary>
    public partial class CommandControl : UserControl
    {
        public CommandControl()
        {
            this.InitializeComponent();
        }

        public void AddEntry(string aText, Brush aBrush)
        {
            ListBoxItem item = new ListBoxItem { Content = aText, Foreground = aBrush };
            messageLb.Items.Add(item);
            messageLb.ScrollIntoView(item);
        }

        public void AddEntryRange(List<string> aTexts, Brush aBrush)
        {
            foreach (string text in aTexts)
                AddEntry(text, aBrush);
        }

        public void Clear()
        {
            messageLb.Items.Clear();
        }
    }
}
