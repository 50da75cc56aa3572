/*
 * Draws the progress as a clockwise arc from the top of a circle fitted to the control, with the
 * value as a whole percentage below; both are rebuilt by Redraw on every change of Progress.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SynoVel.Controls
{
    /// <summary>
    /// A circle that fills clockwise with the progress, a fraction from 0 to 1, and shows it in percent.
    /// </summary>
    public partial class ProgressControl : UserControl
    {
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(double), typeof(ProgressControl), new PropertyMetadata(0.0, (d, e) => ((ProgressControl)d).Redraw(d, null)));

        public ProgressControl()
        {
            InitializeComponent();
        }

        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        private void Redraw(object sender, EventArgs e)
        {
            // Capped just below 1 because an arc that ends where it starts draws nothing, so 1.0
            // would show an empty ring.
            var progress = Math.Max(0, Math.Min(Progress, 0.9999));
            var radius = Math.Max(0, Math.Min(ActualWidth, ActualHeight) / 2 - 3);
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            var angle = progress * 2 * Math.PI;
            var figure = new PathFigure { StartPoint = new Point(center.X, center.Y - radius) };
            // The end point sits at the angle measured clockwise from the top: 0.25 gives π/2 and
            // the point (center.X + radius, center.Y). Past half a turn the large arc must be
            // chosen.
            figure.Segments.Add(new ArcSegment(new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle)), new Size(radius, radius), 0, progress > 0.5, SweepDirection.Clockwise, true));
            arc.Data = new PathGeometry(new[] { figure });
            // Uses the uncapped value and truncates, so 1.0 shows 100% and 0.999 shows 99%.
            txtPercent.Text = (int)(Progress * 100) + "%";
        }
    }
}
