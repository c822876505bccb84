/*
 * Turns a CalibData.LargeFieldDataItem into the Y coordinate of one of its five points, chosen by
 * the converter parameter, and declines conversion back.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace ZalmeFen.Controls.SystemCalib
{
    public class PointPosYConvert : IValueConverter
    {
        public object Convert(object value, Type t, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a LargeFieldDataItem; any other type fails this cast.
            var item = (CalibData.LargeFieldDataItem)value;
            // Only a boxed int 0 to 4 matches, selecting Point1Y to Point5Y (4 gives Point5Y).
            // Strings or other numeric types fall through to the int 0.
            switch (parameter)
            {
                case 0:
                    return item.Point1Y;
                case 1:
                    return item.Point2Y;
                case 2:
                    return item.Point3Y;
                case 3:
                    return item.Point4Y;
                case 4:
                    return item.Point5Y;

            }
            return 0;
        }

        public object ConvertBack(object value, Type t, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
