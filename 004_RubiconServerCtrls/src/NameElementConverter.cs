/*
 * Binding converter between a value and the matching entry of List, for combo boxes built from
 * NameElement lists. Convert first looks for an entry whose Content equals the value. For enums
 * and primitive numbers it then looks for an entry whose ID equals the numeric value. ConvertBack
 * turns the chosen entry back into the type the binding expects. With no list, no value, or no
 * match, Convert returns null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace RubiconServerCtrls
{
    /// <summary>
    /// Преобразует значение (перечисление, число, ID) в элемент списка с тем же Content или ID и обратно
    /// </summary>
    public class NameElementConverter : IValueConverter
    {
        public List<NameElement> List { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (List == null || value == null)
                return null;

            foreach (NameElement el in List)
                if (el.Content != null && el.Content.Equals(value))
                    return el;

            if (value is Enum || value.GetType().IsPrimitive)
            {
                // Signed values are reinterpreted, so -1 becomes ulong.MaxValue and matches only
                // an ID with all bits set.
                ulong id = unchecked((ulong)System.Convert.ToInt64(value));
                foreach (NameElement el in List)
                    if (el.ID == id)
                        return el;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            NameElement el = value as NameElement;
            if (el == null)
                return Binding.DoNothing;

            // A nullable target is handled as its underlying type, so ushort? is treated as
            // ushort.
            Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (el.Content != null && type.IsInstanceOfType(el.Content))
                return el.Content;
            // Enum.ToObject takes the ID as the enum's numeric value.
            if (type.IsEnum)
                return Enum.ToObject(type, el.ID);
            if (type == typeof(object) || type == typeof(NameElement))
                return el.Content ?? el;
            // Otherwise the ID is converted to the target numeric type. ChangeType throws
            // OverflowException when the value does not fit, for example ID 70000 into ushort.
            return System.Convert.ChangeType(el.ID, type);
        }
    }
}
