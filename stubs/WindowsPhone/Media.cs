// Stand-in for the Windows Phone 7 runtime (Silverlight): brushes, images, storyboards and visual
// states, headless: nothing is drawn or animated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
    }

    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
    }

    public class ImageSource : DependencyObject
    {
    }

    public class Transform : DependencyObject
    {
    }

    public class RotateTransform : Transform
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        /// <summary>
        /// Reads the stream and takes the pixel size from its PNG or JPEG header.
        /// </summary>
        public void SetSource(Stream streamSource)
        {
            // Only the pixel size is taken, and no pixels are decoded, unlike Silverlight's
            // BitmapSource.
            var data = new MemoryStream();
            streamSource.CopyTo(data);
            byte[] b = data.ToArray();
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                PixelWidth = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                PixelHeight = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
                return;
            }
            if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                // Walks the segments to the frame header (SOF0..SOF15 but DHT, JPG and DAC).
                for (int i = 2; i + 9 < b.Length && b[i] == 0xFF; i += 2 + ((b[i + 2] << 8) | b[i + 3]))
                {
                    int marker = b[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        PixelHeight = (b[i + 5] << 8) | b[i + 6];
                        PixelWidth = (b[i + 7] << 8) | b[i + 8];
                        return;
                    }
                }
            }
            throw new Exception("Unspecified error: the image is neither PNG nor JPEG.");
        }
    }

    public class BitmapImage : BitmapSource
    {
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject
    {
    }

    /// <summary>
    /// Begin and Stop draw nothing; a visual state applies its discrete key frames at once.
    /// </summary>
    [ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        public Storyboard()
        {
            Children = new List<Timeline>();
        }

        public List<Timeline> Children { get; private set; }

        public void Begin()
        {
        }

        public void Stop()
        {
        }
    }

    public class DoubleAnimation : Timeline
    {
    }

    [ContentProperty("KeyFrames")]
    public class ObjectAnimationUsingKeyFrames : Timeline
    {
        public ObjectAnimationUsingKeyFrames()
        {
            KeyFrames = new List<ObjectKeyFrame>();
        }

        public List<ObjectKeyFrame> KeyFrames { get; private set; }
    }

    public class ObjectKeyFrame : DependencyObject
    {
        public object Value { get; set; }
    }

    public class DiscreteObjectKeyFrame : ObjectKeyFrame
    {
    }
}

namespace System.Windows
{
    using System.Windows.Media.Animation;

    [ContentProperty("States")]
    public class VisualStateGroup : DependencyObject
    {
        public VisualStateGroup()
        {
            States = new List<VisualState>();
        }

        public List<VisualState> States { get; private set; }

        /// <summary>
        /// Values stay as set when another state is entered later, unlike Silverlight, which stops
        /// the old state's storyboard so the animated values return; only
        /// ObjectAnimationUsingKeyFrames entries take effect, so a DoubleAnimation changes nothing.
        /// </summary>
        internal void Apply(VisualState state, FrameworkElement scope)
        {
            if (state.Storyboard == null)
                return;
            foreach (var animation in state.Storyboard.Children)
            {
                var frames = animation as ObjectAnimationUsingKeyFrames;
                if (frames == null || frames.KeyFrames.Count == 0)
                    continue;
                var target = (DependencyObject)scope.FindName((string)animation.Attached["Storyboard.TargetName"]);
                string property = ((string)animation.Attached["Storyboard.TargetProperty"]).Trim('(', ')');
                property = property.Substring(property.LastIndexOf('.') + 1);
                Markup.XamlLoader.SetProperty(target, property, frames.KeyFrames[frames.KeyFrames.Count - 1].Value);
            }
        }
    }

    [ContentProperty("Storyboard")]
    public class VisualState : DependencyObject
    {
        public string Name { get; set; }
        public Storyboard Storyboard { get; set; }
    }

    public class VisualStateManager : DependencyObject
    {
        private const string GroupsKey = "VisualStateManager.VisualStateGroups";

        public static IList GetVisualStateGroups(FrameworkElement obj)
        {
            object groups;
            if (!obj.Attached.TryGetValue(GroupsKey, out groups))
                obj.Attached[GroupsKey] = groups = new List<VisualStateGroup>();
            return (IList)groups;
        }

        /// <summary>
        /// Applies the named state of the groups on the control's root element.
        /// </summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            // Only a UserControl's Content is searched, so any other control gives false, unlike
            // Silverlight, which also uses the groups on a templated control's template root;
            // useTransitions is ignored.
            var root = control is UserControl ? ((UserControl)control).Content as FrameworkElement : null;
            if (root == null)
                return false;
            foreach (VisualStateGroup group in GetVisualStateGroups(root))
                foreach (var state in group.States)
                    if (state.Name == stateName)
                    {
                        group.Apply(state, control);
                        return true;
                    }
            return false;
        }
    }
}
