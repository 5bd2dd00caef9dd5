/*
 * Fills a MultiSelector with the values of an enum type and converts between a combined flags
 * value and the selected items.
 */
using System;
using System.Linq;

namespace WaveEditor.GTK.Controls.Extensions
{
    public static class MultiSelectorExtensions
    {
        public static void PopulateWith<TEnum>(this MultiSelector selector, TEnum? selection = default(TEnum?))
            where TEnum : struct, IConvertible
        {
            if (!typeof(TEnum)
                .IsEnum)
            {
                throw new ArgumentException("This method can only be used with enums");
            }

            // Every defined value is listed, including any zero-valued member.
            selector.ItemsSource = Enum.GetValues(typeof(TEnum))
                                      .Cast<TEnum>()
                                      .ToList();


            // A null selection gives an empty list. Otherwise the flags value is split into its
            // defined members: with A=1, B=2, C=4, the value A|C selects [A, C]. A zero member
            // always passes HasFlag, so it is always selected.
            selector.SelectedItems = selection.HasValue ? FlatFlags(selection.Value as Enum).Cast<TEnum>()
                                                                                            .ToList() :
                                         new System.Collections.Generic.List<TEnum>();
        }

        public static Enum GetSelectedItemsAsFlags<TEnum>(this MultiSelector selector)
            where TEnum : struct, IConvertible
        {
            if (!typeof(TEnum)
                .IsEnum)
            {
                throw new ArgumentException("This method can only be used with enums");
            }

            // Aggregate without a seed needs at least one selected item and throws on an empty
            // selection. Items are ORed pairwise: A then C gives A|C.
            return selector.SelectedItems.Cast<Enum>()
                                         .Aggregate((a, b) => Or(a, b));
        }

        /// <summary>
        /// Returns each defined member contained in flags, in the order given by Enum.GetValues.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Enum> FlatFlags(this Enum flags)
        {
            if (flags == null)
            {
                return Enumerable.Empty<Enum>();
            }

            return Enum.GetValues(flags.GetType())
                       .Cast<Enum>()
                       .Where(f => flags.HasFlag(f));
        }

        /// <summary>
        /// Both values are widened to 64 bits before ORing. A ulong underlying type goes through
        /// UInt64 so large values don't overflow Int64, and every other type goes through Int64,
        /// which keeps negative values.
        /// </summary>
        private static Enum Or(this Enum a, Enum b)
        {
            if (Enum.GetUnderlyingType(a.GetType())
                == typeof(ulong))
            {
                return (Enum)Enum.ToObject(a.GetType(), Convert.ToUInt64(a) | Convert.ToUInt64(b));
            }
            else
            {
                return (Enum)Enum.ToObject(a.GetType(), Convert.ToInt64(a) | Convert.ToInt64(b));
            }
        }
    }
}
