// Replaces the maker's missing WpfGameLib library: RectCanvas, written from its callers.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WpfGameLib
{
    /// <summary>
    /// The board of the scan and map controls. A child matches a name when its Name equals it or
    /// is that name plus "_" and a tag (see SpriteAnimatedSequenceImage.AddAnimationToCanvas).
    /// </summary>
    public class RectCanvas : Canvas
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// An unparented rectangle painted with the image; its size comes from its layout slot.
        /// </summary>
        public static Rectangle CreateImageRectangle(string aImageUri, string aTag, string aName)
        {
            return new Rectangle { Name = aName, Tag = aTag, Fill = new ImageBrush(SpriteAnimatedSequenceImage.LoadBitmap(aImageUri)) };
        }

        /// <summary>
        /// An unparented rectangle painted with aVisual (laid out off-screen) and sized to its Width and Height.
        /// </summary>
        public static Rectangle CreateImageRectangle(FrameworkElement aVisual, string aTag, string aName)
        {
            aVisual.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            aVisual.Arrange(new Rect(aVisual.DesiredSize));
            return new Rectangle { Name = aName, Tag = aTag, Width = aVisual.Width, Height = aVisual.Height, Fill = new VisualBrush(aVisual) };
        }

        /// <summary>
        /// An unparented line; the points are relative to where the line is placed on a canvas.
        /// </summary>
        public static Line CreateLine(string aName, Point aStart, Point aEnd, Brush aStroke, double aThickness)
        {
            return new Line { Name = aName, X1 = aStart.X, Y1 = aStart.Y, X2 = aEnd.X, Y2 = aEnd.Y, Stroke = aStroke, StrokeThickness = aThickness };
        }

        /// <summary>
        /// Canvas.Left and Canvas.Top of aElement, 0 where unset.
        /// </summary>
        public static void GetPosition(UIElement aElement, out double aX, out double aY)
        {
            aX = GetLeft(aElement);
            aY = GetTop(aElement);
            if (double.IsNaN(aX))
                aX = 0;
            if (double.IsNaN(aY))
                aY = 0;
        }

        /// <summary>
        /// Measures as the extent of the children (largest Left + width, Top + height), so a board
        /// in an Auto row or column takes the size of what is drawn on it. The extent is limited to
        /// the space offered, so a board in a star cell (the galaxy map) is not clipped to its cell.
        /// </summary>
        protected override Size MeasureOverride(Size aConstraint)
        {
            base.MeasureOverride(aConstraint);
            Size lExtent = new Size();
            foreach (UIElement lChild in InternalChildren)
            {
                GetPosition(lChild, out double lX, out double lY);
                lExtent.Width = Math.Max(lExtent.Width, lX + lChild.DesiredSize.Width);
                lExtent.Height = Math.Max(lExtent.Height, lY + lChild.DesiredSize.Height);
            }
            return new Size(Math.Min(lExtent.Width, aConstraint.Width), Math.Min(lExtent.Height, aConstraint.Height));
        }

        // The newest child of the type named aName (with aMatchTagged also aName_<tag>), or null.
        public Image FindImage(string aName, bool aMatchTagged) => Find<Image>(aName, aMatchTagged);
        public Line FindLine(string aName, bool aMatchTagged) => Find<Line>(aName, aMatchTagged);
        public Shape FindShape(string aName, bool aMatchTagged) => Find<Shape>(aName, aMatchTagged);

        // Remove every matching child; an image is an Image or an image Rectangle (the scan and map cells).
        public void RemoveImageByName(string aName) => RemoveWhere(aE => (aE is Image || aE is Rectangle) && IsMatch(aE.Name, aName));
        public void RemoveShapeByName(string aName) => RemoveWhere(aE => aE is Shape && IsMatch(aE.Name, aName));
        public void RemoveLineByName(string aName) => RemoveWhere(aE => aE is Line && IsMatch(aE.Name, aName));
        public void RemoveImage(Image aImage) => RemoveWhere(aE => aE == aImage);
        public void RemoveLine(Line aLine) => RemoveWhere(aE => aE == aLine);

        /// <summary>
        /// Removes the image rectangles whose names match none of aKeepNames. Other children
        /// (the sprite images and shapes of the short-range board) are left alone.
        /// </summary>
        public void RemoveUnusedChildren(List<string> aKeepNames)
        {
            RemoveWhere(aE => aE is Rectangle && !aKeepNames.Exists(aKeep => IsMatch(aE.Name, aKeep)));
        }

        /// <summary>
        /// Removes every child.
        /// </summary>
        public void Clear()
        {
            foreach (UIElement lChild in Children)
                SpriteAnimatedSequenceImage.StopLoops(lChild);
            Children.Clear();
        }

        /// <summary>
        /// Adds a line in canvas coordinates. The dash array and tooltip are applied when given.
        /// </summary>
        public bool AddLineAbsolute(string aName, Point aFrom, Point aTo, Brush aStroke, double aThickness, int? aZIndex,
                                    DoubleCollection aDashArray, object aToolTip, out string aErrMsg, out Line aLine)
        {
            aLine = null;
            try
            {
                Line lLine = CreateLine(aName, aFrom, aTo, aStroke, aThickness);
                if (aDashArray != null)
                    lLine.StrokeDashArray = aDashArray;
                if (aToolTip != null)
                    lLine.ToolTip = aToolTip;
                if (aZIndex.HasValue)
                    SetZIndex(lLine, aZIndex.Value);
                SetLeft(lLine, 0);
                SetTop(lLine, 0);
                Children.Add(lLine);
                aLine = lLine;
                aErrMsg = null;
                return true;
            }
            catch (Exception lEx)
            {
                aErrMsg = "AddLineAbsolute(" + aName + "): " + lEx.Message;
                return false;
            }
        }

        /// <summary>
        /// Moves the element last placed by aSprite (its TaggedName) and sets its z-index when given.
        /// </summary>
        public void SetPosition(SpriteAnimatedSequenceImage aSprite, double aX, double aY, int? aZIndex)
        {
            FrameworkElement lElem = Find<FrameworkElement>(aSprite.TaggedName, false);
            if (lElem == null)
            {
                logger.Warn("SetPosition: " + aSprite.TaggedName + " not on the canvas");
                return;
            }
            SetLeft(lElem, aX);
            SetTop(lElem, aY);
            if (aZIndex.HasValue)
                SetZIndex(lElem, aZIndex.Value);
        }

        internal T Find<T>(string aName, bool aMatchTagged) where T : FrameworkElement
        {
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                if (Children[i] is T lElem && (lElem.Name == aName || (aMatchTagged && IsMatch(lElem.Name, aName))))
                    return lElem;
            }
            return null;
        }

        private static bool IsMatch(string aChildName, string aName)
        {
            return aChildName == aName || aChildName.StartsWith(aName + "_", StringComparison.Ordinal);
        }

        private void RemoveWhere(Predicate<FrameworkElement> aTest)
        {
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                if (Children[i] is FrameworkElement lElem && aTest(lElem))
                {
                    Children.RemoveAt(i);
                    SpriteAnimatedSequenceImage.StopLoops(lElem);
                }
            }
        }
    }
}
