/*
 * Maps enum values to display text and back through TextAttribute and Text1Attribute. ToText and
 * ToText1 read one attribute from the value's field and fall back to the value's name. ToEnumValue
 * accepts a name or either attribute text, and throws when nothing matches.
 */
using System;
using System.Reflection;

namespace Elvadex.Common
{
    public static class EnumExtensions
    {
        // Look for the TextAttribute on the given enumeration and return the "Text" property
        // value

        public static string ToText(this System.Enum enumeration)
        {
            // A value with no named member, such as an undefined number or a flags combination
            // like "A, B", finds no member, so the plain ToString text is returned.
            MemberInfo[] Mem = enumeration.GetType().GetMember(enumeration.ToString());

            if (Mem == null || Mem.Length == 0) return enumeration.ToString();

            object[] attributes = Mem[0].GetCustomAttributes(typeof(TextAttribute), false);

            if (attributes.Length == 0) return enumeration.ToString();
            else
                return ((TextAttribute)attributes[0]).Text;
        }

        public static string ToText1(this System.Enum enumeration)
        {
            MemberInfo[] Mem = enumeration.GetType().GetMember(enumeration.ToString());

            if (Mem == null || Mem.Length == 0) return enumeration.ToString();

            object[] attributes = Mem[0].GetCustomAttributes(typeof(Text1Attribute), false);

            if (attributes.Length == 0) return enumeration.ToString();
            else
                return ((Text1Attribute)attributes[0]).Text;
        }


        public static T ToEnumValue<T>(this string enumerationText)
        {
            Type enumType = typeof(T);
            if (!enumType.IsEnum)
                throw new ArgumentException("ToEnumValue<T>(): Must be of enum type", "T");

            // A null string throws here. All matching below is exact and case-sensitive after
            // trimming.
            enumerationText = enumerationText.Trim();

            // let's try to get enum value
            foreach (object val in Enum.GetValues(enumType))
                if (val.ToString() == enumerationText)
                    return (T)val;

            // Names are tried before attribute texts. For each member, TextAttribute is checked
            // before Text1Attribute, and the first member in GetMembers order wins. Example: a
            // member Fast marked Text("High speed") is returned for "  High speed ".
            foreach (MemberInfo mi in enumType.GetMembers())
            {
                var attrs = mi.GetCustomAttributes(typeof(TextAttribute), false);

                if (attrs != null && attrs.Length > 0 && ((TextAttribute)attrs[0]).Text.Equals(enumerationText))
                    return (T)Enum.Parse(enumType, mi.Name);

                attrs = mi.GetCustomAttributes(typeof(Text1Attribute), false);

                if (attrs != null && attrs.Length > 0 && ((Text1Attribute)attrs[0]).Text.Equals(enumerationText))
                    return (T)Enum.Parse(enumType, mi.Name);
            }

            throw new ArgumentException("ToEnumValue<T>(): Invalid text " + enumerationText + " for enum " + enumType.Name, "enumerationText");
        }
    }
}
