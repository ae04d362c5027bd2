/*
 * Extension methods that turn numbers into culture-formatted strings: angles as whole degrees with
 * a degree sign, ratios scaled by 100 with a resource label appended, and whole values with a kg
 * suffix.
 */
using Gallabex.Reports.Properties;
using System;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

internal static class NumberFormatting
{
	public static int ToRoundedInt(this double d)
	{
		// Converts through AngleConverter.ToDegrees, then rounds half to even, so 2.5 becomes 2.
		return (int)Math.Round(AngleConverter.ToDegrees(d));
	}

	public static string FormatInt(this int i, CultureInfo u)
	{
		return i.ToString(u) + "°";
	}

	public static string FormatDouble(this double d, CultureInfo u)
	{
		return d.ToRoundedInt().FormatInt(u);
	}

	public static string FormatPercent(this double d, int digits, CultureInfo u)
	{
		// Scales by 100 and rounds to the requested digits, so 0.1234 with digits 1 gives 12.3.
		double value = Math.Round(d * 100.0, digits);
		string value2 = EnumHelper.GetMemberDisplayName((Expression<Func<string>>)(() => Resources.CmLabel), u);
		int num;
		// Only 0, 1 or 2 digits are formatted. Any other count reaches the NotSupportedException.
		if ((num = digits) != 0)
		{
			if (num == 1)
			{
				return string.Format(u, "{0:f1}{1}", value, value2);
			}
			if (num == 2)
			{
				return string.Format(u, "{0:f2}{1}", value, value2);
			}
		}
		else
		{
			// The cast cannot drop a fraction here because the value was already rounded to zero
			// digits.
			return string.Format(u, "{0}{1}", (int)value, value2);
		}
		throw new NotSupportedException();
	}

	public static string FormatRoundedWhole(this double d, CultureInfo u)
	{
		return ((int)Math.Round(d)).ToString(u) + " kg";
	}

	public static string FormatWhole(this int i, CultureInfo u)
	{
		return i.ToString(u) + " kg";
	}
}
