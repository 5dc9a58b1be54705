/*
 * One-way binding converter that turns a stream value into a BitmapImage for display; converting
 * back throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.IO;

namespace TopApps.UI
{
	public class ImageConverter : IValueConverter
	{
		public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			BitmapImage b = new BitmapImage();
			
			// The bound value must be an UnmanagedMemoryStream; a value of any other type makes
			// this cast throw InvalidCastException.
			b.SetSource((UnmanagedMemoryStream)value);
			
			return b;
		}

		public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			throw new System.NotSupportedException();
		}
	}
}
