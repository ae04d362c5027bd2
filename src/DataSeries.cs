using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;

/// <summary>
/// Represents a series of values, each paired with a numeric key.
/// </summary>
/// <typeparam name="TValue"></typeparam>
public sealed class DataSeries<TValue>
{
	#region Fields

	private readonly IReadOnlyList<double> keys;
	private readonly IReadOnlyList<TValue> values;

	#endregion

	/// <summary>
	/// The lists are kept as given and are expected to have equal length. GetCount counts keys
	/// only.
	/// </summary>
	public DataSeries( IReadOnlyList<double> keys, IReadOnlyList<TValue> values )
	{
		this.keys = keys;
		this.values = values;
	}

	/// <summary>
	/// One shared empty instance per value type.
	/// </summary>
	public static readonly DataSeries<TValue> Empty = new DataSeries<TValue>( new double[0], new TValue[0] );

	public int GetCount()
	{
		return GetKeys().Count;
	}

	public IReadOnlyList<double> GetKeys()
	{
		return this.keys;
	}

	public IReadOnlyList<TValue> GetValues()
	{
		return this.values;
	}

	/// <summary>
	/// Creates a series with the same keys and the values projected by the selector.
	/// </summary>
	[Pure]
	public DataSeries<TResult> Map<TResult>( Func<TValue, TResult> selector )
	{
		// ToList runs the selector once per value right away. The result reuses this series' key
		// list.
		List<TResult> mapped = GetValues().Select( selector ).ToList();
		return new DataSeries<TResult>( GetKeys(), mapped );
	}
}
