/*
 * Exposes one style from the application's resources; the lookup runs on the first read of
 * DefaultStyle, and later reads reuse that cached result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace App.Views;

internal sealed class ResourceStyles
{
	private static readonly Lazy<System.Windows.Style> defaultStyle = new Lazy<System.Windows.Style>(() => (System.Windows.Style)System.Windows.Application.Current.FindResource((object)StringTable.Resolve(1922816852)));

	public static System.Windows.Style DefaultStyle => ResourceStyles.defaultStyle.Value;
}
