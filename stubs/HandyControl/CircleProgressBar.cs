// Stand-in for HandyControl's CircleProgressBar: a ring that fills clockwise with Value and shows
// Text in its middle while ShowText is set.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace HandyControl.Controls
{
    /// <summary>
    /// The ring's thickness is fixed at 4 here, while HandyControl's control takes it from its
    /// ArcThickness property.
    /// </summary>
    public class CircleProgressBar : RangeBase
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string),
            typeof(CircleProgressBar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ShowTextProperty = DependencyProperty.Register(nameof(ShowText), typeof(bool),
            typeof(CircleProgressBar), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        static CircleProgressBar()
        {
            MaximumProperty.OverrideMetadata(typeof(CircleProgressBar), new FrameworkPropertyMetadata(100.0));
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool ShowText
        {
            get => (bool)GetValue(ShowTextProperty);
            set => SetValue(ShowTextProperty, value);
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            const double thickness = 4;
            double radius = (Math.Min(ActualWidth, ActualHeight) - thickness) / 2;
            if (radius <= 0)
            {
                return;
            }
            Point center = new Point(ActualWidth / 2, ActualHeight / 2);
            Pen pen = new Pen(Foreground, thickness);
            drawingContext.DrawEllipse(null, new Pen(Brushes.DimGray, thickness), center, radius, radius);

            double share = Maximum > Minimum ? (Value - Minimum) / (Maximum - Minimum) : 0;
            if (share >= 1)
            {
                drawingContext.DrawEllipse(null, pen, center, radius, radius);
            }
            else if (share > 0)
            {
                double angle = share * 2 * Math.PI;
                StreamGeometry arc = new StreamGeometry();
                using (StreamGeometryContext context = arc.Open())
                {
                    context.BeginFigure(new Point(center.X, center.Y - radius), false, false);
                    context.ArcTo(new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle)),
                        new Size(radius, radius), 0, share > 0.5, SweepDirection.Clockwise, true, false);
                }
                drawingContext.DrawGeometry(null, pen, arc);
            }

            if (ShowText && !string.IsNullOrEmpty(Text))
            {
                FormattedText text = new FormattedText(Text, CultureInfo.CurrentUICulture, FlowDirection,
                    new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip);
                drawingContext.DrawText(text, new Point(center.X - text.Width / 2, center.Y - text.Height / 2));
            }
        }
    }
}
