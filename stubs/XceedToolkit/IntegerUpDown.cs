// Stand-in for Xceed.Wpf.Toolkit.IntegerUpDown (Xceed's Extended WPF Toolkit): a text box holding a whole
// number in Value (null while the text is no number), kept within Minimum..Maximum; Up/Down keys step it by one.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int?), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Minimum and Maximum are plain int properties here, so XAML cannot bind them; in the
        /// toolkit they are nullable dependency properties.
        /// </summary>
        public int Minimum { get; set; } = int.MinValue;

        public int Maximum { get; set; } = int.MaxValue;

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IntegerUpDown control = (IntegerUpDown)d;
            string text = e.NewValue == null ? string.Empty : e.NewValue.ToString();
            if (control.Text != text)
            {
                control.Text = text;
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            int value;
            int? newValue = int.TryParse(Text, out value) ? Math.Max(Minimum, Math.Min(Maximum, value)) : (int?)null;
            if (Value != newValue)
            {
                Value = newValue;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if ((e.Key == Key.Up || e.Key == Key.Down) && Value.HasValue)
            {
                long value = (long)Value.Value + (e.Key == Key.Up ? 1 : -1);
                Value = (int)Math.Max(Minimum, Math.Min(Maximum, value));
                e.Handled = true;
            }
        }
    }
}
