// Replaces the maker's CommonLib (not available); written from its callers in ClassicTrek and DorvaLix.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CommonLib
{
    /// <summary>
    /// Modal box showing a title, a scrolling list of coloured, aligned lines and the requested
    /// buttons. Returns the DialogResult of the button pressed.
    /// </summary>
    public class ResultBox : Form
    {
        public enum CenterState
        {
            Left,
            Center
        }

        private const int Pad = 12;

        private readonly ListBox mList;
        private readonly StringFormat mFormat = new StringFormat { FormatFlags = StringFormatFlags.MeasureTrailingSpaces };

        /// <summary>
        /// aTopMost keeps the box above other windows (every caller passes false). aWidth and
        /// aHeight are the client size in pixels; 0 sizes the box to its lines.
        /// aFont null uses the system message-box font.
        /// </summary>
        public ResultBox(string aTitle, bool aTopMost, int aWidth, int aHeight, Font aFont, List<ResultLine> aLines, MessageBoxButtons aButtons)
        {
            Text = aTitle;
            TopMost = aTopMost;
            Font = aFont ?? SystemFonts.MessageBoxFont;
            BackColor = SystemColors.Window;
            Padding = new Padding(Pad);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            mList = new ListBox
            {
                Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.None,
                DrawMode = DrawMode.OwnerDrawFixed,
                IntegralHeight = false,
                SelectionMode = SelectionMode.None,
                ItemHeight = Font.Height + 2
            };
            mList.DrawItem += DrawLine;
            // A line holding line breaks is shown as several lines with the same colour and alignment.
            foreach (ResultLine lLine in aLines)
            {
                foreach (string lPart in (lLine.Text ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
                {
                    mList.Items.Add(new ResultLine(lPart, lLine.Foreground, lLine.Center));
                }
            }

            FlowLayoutPanel lButtonPanel = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                WrapContents = false,
                Padding = new Padding(0, Pad, 0, 0)
            };
            DialogResult[] lResults = ButtonResults(aButtons);
            Button lButton = null;
            foreach (DialogResult lResult in lResults.Reverse())
            {
                lButton = new Button { Text = lResult.ToString(), DialogResult = lResult, AutoSize = true, MinimumSize = new Size(90, 0), UseVisualStyleBackColor = true };
                lButtonPanel.Controls.Add(lButton);
                if (lResult == lResults.Last())
                {
                    CancelButton = lButton;
                }
            }
            AcceptButton = lButton;

            Controls.Add(mList);
            Controls.Add(lButtonPanel);

            if (aWidth <= 0 || aHeight <= 0)
            {
                float lTextWidth = 0;
                using (Graphics lGraphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    foreach (ResultLine lLine in mList.Items)
                    {
                        lTextWidth = Math.Max(lTextWidth, lGraphics.MeasureString(lLine.Text, Font, int.MaxValue, mFormat).Width);
                    }
                }
                Rectangle lArea = Screen.PrimaryScreen.WorkingArea;
                aWidth = Math.Min(Math.Max(320, (int)lTextWidth + 4 * Pad + SystemInformation.VerticalScrollBarWidth), lArea.Width * 9 / 10);
                aHeight = Math.Min(mList.Items.Count * mList.ItemHeight + 2 * Pad + lButtonPanel.PreferredSize.Height, lArea.Height * 9 / 10);
            }
            ClientSize = new Size(aWidth, aHeight);
        }

        /// <summary>Shows the box modally (hides Control.Show).</summary>
        public new DialogResult Show()
        {
            return ShowDialog();
        }

        public static DialogResult Show(string aTitle, string aMessage)
        {
            return Show(aTitle, aMessage, null, false, CenterState.Left);
        }

        public static DialogResult Show(string aTitle, List<string> aLines)
        {
            return Show(aTitle, aLines, null, false);
        }

        public static DialogResult Show(string aTitle, List<ResultLine> aLines)
        {
            return Show(aTitle, aLines, null, false);
        }

        public static DialogResult Show(string aTitle, List<string> aLines, IWin32Window aOwner, bool aTopMost)
        {
            return Show(aTitle, ToLines(aLines, Brushes.Black, CenterState.Left), aOwner, aTopMost);
        }

        public static DialogResult Show(string aTitle, List<ResultLine> aLines, IWin32Window aOwner, bool aTopMost)
        {
            return Show(aTitle, aLines, aOwner, aTopMost, MessageBoxButtons.OK, null);
        }

        public static DialogResult Show(string aTitle, string aMessage, IWin32Window aOwner, bool aTopMost, CenterState aCenter)
        {
            return Show(aTitle, ToLines(new[] { aMessage }, Brushes.Black, aCenter), aOwner, aTopMost);
        }

        public static DialogResult Show(string aTitle, List<ResultLine> aLines, IWin32Window aOwner, bool aTopMost, MessageBoxButtons aButtons, Font aFont)
        {
            using (ResultBox lBox = new ResultBox(aTitle, aTopMost, 0, 0, aFont, aLines, aButtons))
            {
                return lBox.ShowDialog(aOwner);
            }
        }

        public static DialogResult ShowError(string aMessage)
        {
            return ShowError(aMessage, null, CenterState.Left);
        }

        public static DialogResult ShowError(List<string> aLines)
        {
            return Show("Error", ToLines(aLines, Brushes.DarkRed, CenterState.Left), null, false);
        }

        public static DialogResult ShowError(string aMessage, IWin32Window aOwner, CenterState aCenter)
        {
            return Show("Error", ToLines(new[] { aMessage }, Brushes.DarkRed, aCenter), aOwner, false);
        }

        public static DialogResult ShowWarning(string aMessage)
        {
            return ShowWarning(aMessage, null, CenterState.Left, MessageBoxButtons.OK);
        }

        public static DialogResult ShowWarning(string aMessage, IWin32Window aOwner, CenterState aCenter, MessageBoxButtons aButtons)
        {
            return Show("Warning", ToLines(new[] { aMessage }, Brushes.DarkGoldenrod, aCenter), aOwner, false, aButtons, null);
        }

        private static List<ResultLine> ToLines(IEnumerable<string> aTexts, Brush aBrush, CenterState aCenter)
        {
            return aTexts.Select(aText => new ResultLine(aText, aBrush, aCenter)).ToList();
        }

        private static DialogResult[] ButtonResults(MessageBoxButtons aButtons)
        {
            // The callers ask only for OK and YesNo.
            return aButtons == MessageBoxButtons.YesNo ? new[] { DialogResult.Yes, DialogResult.No } : new[] { DialogResult.OK };
        }

        private void DrawLine(object aSender, DrawItemEventArgs aArgs)
        {
            if (aArgs.Index < 0) return;
            ResultLine lLine = (ResultLine)mList.Items[aArgs.Index];
            mFormat.Alignment = lLine.Center == CenterState.Center ? StringAlignment.Center : StringAlignment.Near;
            aArgs.Graphics.FillRectangle(SystemBrushes.Window, aArgs.Bounds);
            aArgs.Graphics.DrawString(lLine.Text, aArgs.Font, lLine.Foreground, Rectangle.Inflate(aArgs.Bounds, -Pad, 0), mFormat);
        }
    }
}
