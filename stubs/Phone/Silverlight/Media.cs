// Stand-in for Silverlight's System.Windows.Media and System.Windows.Media.Animation: brushes, transforms and
// storyboards. A storyboard sets each animation's target property to its To value and raises Completed through the
// dispatcher; no timing.
using System.Collections.Generic;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public class Brush : DependencyObject
    {
        public Transform RelativeTransform { get { return Get<Transform>(); } set { Set(value); } }
    }

    public class SolidColorBrush : Brush
    {
        public Color Color { get { return Get<Color>(); } set { Set(value); } }
    }

    public class ImageSource : DependencyObject
    {
    }

    /// <summary>
    /// Shows a camera's preview; SetSource (Microsoft.Devices) gives it the camera.
    /// </summary>
    public class VideoBrush : Brush
    {
        internal object Source;
    }

    public class Transform : DependencyObject
    {
    }

    public class CompositeTransform : Transform
    {
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double Rotation { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) : this()
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; private set; }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
    }

    [ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        public Storyboard()
        {
            Children = new List<Timeline>();
        }

        public List<Timeline> Children { get; private set; }

        public event EventHandler Completed;

        public static void SetTargetName(Timeline element, string name)
        {
            element.Values["Storyboard.TargetName"] = name;
        }

        public static void SetTargetProperty(Timeline element, string path)
        {
            element.Values["Storyboard.TargetProperty"] = path;
        }

        public void Begin()
        {
            foreach (var animation in Children)
            {
                var double_ = animation as DoubleAnimation;
                object name, property;
                if (double_ == null || double_.To == null || !animation.Values.TryGetValue("Storyboard.TargetName", out name)
                    || !animation.Values.TryGetValue("Storyboard.TargetProperty", out property))
                    continue;
                object target;
                // A target is set only if it is registered by name in Scope and its property is
                // given as a bare name, with any parentheses trimmed. Silverlight also resolves
                // owner-qualified and nested paths such as
                // (UIElement.RenderTransform).(CompositeTransform.Rotation).
                if (Scope != null && Scope.TryGetValue((string)name, out target))
                    target.GetType().GetProperty(((string)property).Trim('(', ')')).SetValue(target, double_.To.Value);
            }
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (Completed != null)
                    Completed(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// This does nothing here. In Silverlight, Stop ends the animations and returns their
        /// target properties to the values they held before Begin.
        /// </summary>
        public void Stop()
        {
        }
    }
}
