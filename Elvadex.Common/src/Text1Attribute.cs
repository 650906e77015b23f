/*
 * Attaches a second display text to an enum member, read by ToText1 and ToEnumValue.
 */
using System;

namespace Elvadex.Common
{
    public class Text1Attribute : Attribute
    {
        public string Text;

        public Text1Attribute(string text)
        {
            Text = text;
        }
    }
}
