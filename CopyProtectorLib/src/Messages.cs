/*
 * Shows modal message boxes with a fixed title and icon, Error or Info; each static method waits
 * until the user closes the box before returning.
 */
using System.Windows.Forms;

namespace CopyProtectorLib
{
    public class Messages
    {
        public Messages()
        {
        }

        public static void Error(string msg)
        {
            MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Returns the button the user clicked, so callers can branch on choices such as Yes or No
        /// from the buttons they passed.
        /// </summary>
        public static DialogResult Error(string msg, MessageBoxButtons buttons)
        {
            return MessageBox.Show(msg, "Error", buttons, MessageBoxIcon.Error);
        }

        public static void Info(string msg)
        {
            MessageBox.Show(msg, "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult Info(string msg, MessageBoxButtons buttons)
        {
            return MessageBox.Show(msg, "Info", buttons, MessageBoxIcon.Information);
        }
    }
}
