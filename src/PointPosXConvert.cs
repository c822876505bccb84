/*
 * Turns a CalibData.LargeFieldDataItem into the X coordinate of one of its five points, chosen by
 * the converter parameter; conversion back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace ZalmeFen.Controls.SystemCalib
{
    public class PointPosXConvert : IValueConverter
    {
        public object Convert(object value, Type t, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = (CalibData.LargeFieldDataItem)value;
            // Parameter must be a boxed int from 0 to 4, mapped to Point1X through Point5X (2
            // gives Point3X). A string such as "2", or any other value, matches no case and the
            // int 0 is returned.
            switch (parameter)
            {
                case 0:
                    return item.Point1X;
                case 1:
                    return item.Point2X;
                case 2:
                    return item.Point3X;
                case 3:
                    return item.Point4X;
                case 4:
                    return item.Point5X;

            }
            return 0;
        }

        public object ConvertBack(object value, Type t, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning UnsetValue gives the binding no value to write back to the item.
            return DependencyProperty.UnsetValue;
        }
    }
}
