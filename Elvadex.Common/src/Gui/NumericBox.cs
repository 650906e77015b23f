/*
 * Rejects typed text holding any character other than a digit, period or minus sign, checking each
 * text composition before the box receives it.
 */
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace Elvadex.Common.Gui {
    /// <summary>
    /// Numeric entry box.
    /// </summary>
    public class NumericBox : TextBox
    {
        public NumericBox()
            : base()
        {
            this.PreviewTextInput += NumericBox_PreviewTextInput;
        }

        private void NumericBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled stops the text from being inserted.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }
    }
}
