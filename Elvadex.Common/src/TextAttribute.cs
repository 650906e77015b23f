/*
 * Attaches a display text to an enum member, read by ToText and ToEnumValue.
 */
using System;

namespace Elvadex.Common
{
    public class TextAttribute : Attribute
    {
        public string Text;

        public TextAttribute(string text)
        {
            Text = text;
        }
    }
}
