/*
 * Builds a fixed-size dialog around a LinkLabel that turns each http or https URL in the text into
 * a link carrying the URL as its link data, then sizes the window from the label's preferred size.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace dotNETUtils
{
    /// <summary>
    /// A message box whose text shows its URLs as links; a click opens the link.
    /// </summary>
    public class HyperLinkMessageBox : Form
    {
        public HyperLinkMessageBox(string title, string text)
        {
            LinkLabel lMessage = new LinkLabel();
            lMessage.AutoSize = true;
            lMessage.MaximumSize = new Size(500, 0);
            lMessage.Location = new Point(12, 14);
            lMessage.Text = text;
            // A LinkLabel starts with one link over its whole text, so clearing it first leaves
            // only the URL matches as links.
            lMessage.Links.Clear();
            foreach (Match match in Regex.Matches(text, @"https?://\S+"))
            {
                lMessage.Links.Add(match.Index, match.Length, match.Value);
            }
            lMessage.LinkClicked += (sender, e) => Process.Start((string)e.Link.LinkData);

            Size textSize = lMessage.PreferredSize;
            Button bOk = new Button();
            bOk.Text = "OK";
            bOk.DialogResult = DialogResult.OK;
            bOk.Size = new Size(75, 23);

            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            // Width is the text plus 12 px on each side, at least 200; height adds 66 px: 14 above
            // the text, a 17 px gap, the 23 px button and 12 below it.
            ClientSize = new Size(Math.Max(textSize.Width + 24, 200), textSize.Height + 66);
            bOk.Location = new Point(ClientSize.Width - 87, textSize.Height + 31);
            Controls.Add(lMessage);
            Controls.Add(bOk);
            AcceptButton = bOk;
        }
    }
}
