/*
 * WPF one-way value converter that turns a culture, or a culture name, into a BitmapSource of that
 * culture's localized bitmap resource. It releases the intermediate GDI handle once WPF has copied
 * the image.
 */
namespace App.Views
{
	using System;
	using System.Drawing;
	using System.Globalization;
	using System.Runtime.InteropServices;
	using System.Windows.Data;
	using System.Windows.Interop;
	using System.Windows.Media.Imaging;
	using Gallabex.Properties;

	/// <summary>
	/// Icon provider for cultures
	/// </summary>
	public sealed class IconResolutionConverter : IValueConverter
	{
		public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			CultureInfo resourceCulture;

			// An unknown culture name makes GetCultureInfo throw, while any other value type
			// yields null.
			if (value is CultureInfo valueAsCulture)
				resourceCulture = valueAsCulture;
			else if (value is string valueAsString)
				resourceCulture = CultureInfo.GetCultureInfo(valueAsString);
			else
				return null;

			// GetHbitmap creates a new GDI bitmap that the caller owns, and the finally block
			// below frees it after the copy.
			var hBitmap = ((Bitmap)Resources.ResourceManager.GetObject(StringTable.Resolve(1922800920), resourceCulture)!).GetHbitmap();

			try
			{
				return Imaging.CreateBitmapSourceFromHBitmap(
					hBitmap,
					IntPtr.Zero,
					System.Windows.Int32Rect.Empty,
					BitmapSizeOptions.FromEmptyOptions());
			}
			finally
			{
				_ = DeleteObject(hBitmap);
			}
		}

		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr _);

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
