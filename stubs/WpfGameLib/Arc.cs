// Replaces the maker's missing WpfGameLib library: Arc, written from its caller (SrScanControl's aiming arc).
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WpfGameLib
{
    /// <summary>
    /// A circular arc around Center (canvas coordinates), drawn clockwise from StartAngle to EndAngle
    /// (radians, screen axes). SmallAngle keeps it to the short arc.
    /// </summary>
    public class Arc : Shape
    {
        private const FrameworkPropertyMetadataOptions Redraw = FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure;

        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register(
            "Center", typeof(Point), typeof(Arc), new FrameworkPropertyMetadata(new Point(), Redraw));
        public static readonly DependencyProperty StartAngleProperty = DependencyProperty.Register(
            "StartAngle", typeof(double), typeof(Arc), new FrameworkPropertyMetadata(0.0, Redraw));
        public static readonly DependencyProperty EndAngleProperty = DependencyProperty.Register(
            "EndAngle", typeof(double), typeof(Arc), new FrameworkPropertyMetadata(0.0, Redraw));
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register(
            "Radius", typeof(double), typeof(Arc), new FrameworkPropertyMetadata(0.0, Redraw));
        public static readonly DependencyProperty SmallAngleProperty = DependencyProperty.Register(
            "SmallAngle", typeof(bool), typeof(Arc), new FrameworkPropertyMetadata(false, Redraw));

        public Point Center { get => (Point)GetValue(CenterProperty); set => SetValue(CenterProperty, value); }
        public double StartAngle { get => (double)GetValue(StartAngleProperty); set => SetValue(StartAngleProperty, value); }
        public double EndAngle { get => (double)GetValue(EndAngleProperty); set => SetValue(EndAngleProperty, value); }
        public double Radius { get => (double)GetValue(RadiusProperty); set => SetValue(RadiusProperty, value); }
        public bool SmallAngle { get => (bool)GetValue(SmallAngleProperty); set => SetValue(SmallAngleProperty, value); }

        protected override Geometry DefiningGeometry
        {
            get
            {
                Point lStart = PointAt(StartAngle), lEnd = PointAt(EndAngle);
                bool lLarge = !SmallAngle && Math.Abs(EndAngle - StartAngle) > Math.PI;
                var lFigure = new PathFigure { StartPoint = lStart };
                lFigure.Segments.Add(new ArcSegment(lEnd, new Size(Radius, Radius), 0, lLarge, SweepDirection.Clockwise, true));
                var lGeometry = new PathGeometry();
                lGeometry.Figures.Add(lFigure);
                return lGeometry;
            }
        }

        private Point PointAt(double aAngle)
        {
            return new Point(Center.X + Radius * Math.Cos(aAngle), Center.Y + Radius * Math.Sin(aAngle));
        }
    }
}
