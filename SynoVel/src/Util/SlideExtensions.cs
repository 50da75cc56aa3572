/*
 * Slides an element open or shut by animating Height over 250 ms. Each method removes its
 * animation on completion, since a finished animation keeps holding its last value and would
 * override any later local Height.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace SynoVel.Util
{
    /// <summary>
    /// Panels that slide open to their natural height and shut to a height of 0.
    /// </summary>
    static class SlideExtensions
    {
        private static readonly Duration SlideDuration = new Duration(TimeSpan.FromMilliseconds(250));

        public static void SlideShow(this FrameworkElement element)
        {
            // NaN makes the height automatic, so Measure reports the natural height. Measuring at
            // the current width keeps wrapped content the right height, with infinity when no
            // width is known yet.
            element.Height = double.NaN;
            element.Measure(new Size(element.ActualWidth > 0 ? element.ActualWidth : double.PositiveInfinity, double.PositiveInfinity));
            var animation = new DoubleAnimation(0, element.DesiredSize.Height, SlideDuration);
            // Once the animation is removed, Height falls back to the automatic NaN, so later
            // content changes resize the element.
            animation.Completed += (s, e) => element.BeginAnimation(FrameworkElement.HeightProperty, null);
            element.BeginAnimation(FrameworkElement.HeightProperty, animation);
        }

        public static void SlideHide(this FrameworkElement element)
        {
            var animation = new DoubleAnimation(element.ActualHeight, 0, SlideDuration);
            animation.Completed += (s, e) =>
            {
                // Set before the animation is removed so the element stays shut instead of
                // returning to its earlier height.
                element.Height = 0;
                element.BeginAnimation(FrameworkElement.HeightProperty, null);
            };
            element.BeginAnimation(FrameworkElement.HeightProperty, animation);
        }
    }
}
