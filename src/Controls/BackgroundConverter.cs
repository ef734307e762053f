/*
 * Gives each ListBox row a background brush that depends on the row's position in its owning
 * ListBox, so rows alternate between two tints.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace AirScreenPCClient.Controls
{
    public class BackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ListBoxItem lbi = (ListBoxItem)value; // Current container being styled
            ListBox lb = ItemsControl.ItemsControlFromItemContainer(lbi) as ListBox;

            // obtain zero based index of current list box item
            int index = lb.ItemContainerGenerator.IndexFromContainer(lbi);

            // Even indexes (0, 2, 4…) get alpha 0x26 and odd indexes get 0x4c with the same RGB,
            // so every second row is more opaque.
            if (index % 2 == 0)
                return new SolidColorBrush(Color.FromArgb(0x26, 0x31, 0xbd, 0xe5));
            else
                return new SolidColorBrush(Color.FromArgb(0x4c, 0x31, 0xbd, 0xe5));
        }
        /// <summary>
        /// Returns the input unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
