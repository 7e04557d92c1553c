// Stand-in for Xceed.Wpf.Toolkit.WatermarkTextBox: a TextBox that shows its Watermark as a
// grey hint while it is empty and has no focus.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            "Watermark", typeof(object), typeof(WatermarkTextBox),
            new PropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).ShowWatermark()));

        private Brush background;
        private bool showing;

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            ShowWatermark();
        }

        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            ShowWatermark();
        }

        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            ShowWatermark();
        }

        /// <summary>The hint is drawn as the box's background.</summary>
        private void ShowWatermark()
        {
            bool show = Watermark != null && string.IsNullOrEmpty(Text) && !IsKeyboardFocused;
            if (show == showing)
            {
                return;
            }
            if (show)
            {
                background = Background;
                var hint = new TextBlock { Text = Watermark.ToString(), Foreground = Brushes.Gray, Margin = new Thickness(3, 1, 0, 0) };
                Background = new VisualBrush(hint) { AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top, Stretch = Stretch.None };
            }
            else
            {
                Background = background;
            }
            showing = show;
        }
    }
}
