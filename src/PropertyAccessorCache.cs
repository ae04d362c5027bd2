/*
 * Caches reflection data for T0's public instance properties, built once per type argument: for
 * each property, getter and setter delegates wrapped in non-generic adapters, plus selected
 * data-annotation attributes. The static constructor builds the value transform and one
 * PropertyMetadata per property, and the static accessors only read those prepared results.
 * CreateGetter and CreateSetter turn accessor methods into open-instance delegates, so callers can
 * read and write through object without knowing the property type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

/// <summary>
/// Returns T0 properties with their accessors and custom attributes
/// </summary>
internal sealed class PropertyAccessorCache<T0>
{
	/// <summary>
	/// Filled once by the static constructor and never replaced. Its order is whatever
	/// Type.GetProperties returns, and reflection does not guarantee that order.
	/// </summary>
	private static readonly PropertyMetadata[] _PropertyItemArray;
	private static readonly IValueTransform _IFactory;

	/// <summary>
	/// Runs once per closed T0, before first use. If any delegate cannot be bound here, the type
	/// initializer fails and every later use of this T0 throws TypeInitializationException.
	/// </summary>
	static PropertyAccessorCache()
	{
		_IFactory = CreateFactory();
		var _PropertyInfoArray = typeof(T0).GetProperties(BindingFlags.Public | BindingFlags.Instance);
		_PropertyItemArray = new PropertyMetadata[_PropertyInfoArray.Length];
		for (int i = 0; i < _PropertyInfoArray.Length; i++)
		{
			_PropertyItemArray[i] = new PropertyMetadata(_PropertyInfoArray[i]);
		}
	}

	/// <summary>
	/// Returns the public instance properties
	/// </summary>
	public static IReadOnlyList<PropertyMetadata> GetProperties2() => _PropertyItemArray;

	/// <summary>
	/// Returns a property by name
	/// </summary>
	public static PropertyMetadata FindProperty(string propertyName) => _PropertyItemArray.FirstOrDefault(w => w.Name == propertyName);

	/// <summary>
	/// Returns the value transform
	/// </summary>
	public static IValueTransform GetSelfAccessor() => _IFactory;

	private static IValueTransform CreateFactory()
	{
		// Value types get a transform with no delegate, so Transform returns its input unchanged.
		if (typeof(T0).IsValueType)
		{
			return new IdentityTransform((Func<T0, object>)null);
		}
		else
		{
			// For reference types, a non-public instance method named by the resolved string-table
			// entry is bound with a null target, so the delegate's first argument becomes the
			// instance.
			var _MethodInfo = typeof(T0).GetMethod(StringTable.Resolve(1922792470), BindingFlags.Instance | BindingFlags.NonPublic);
			// The delegate is built as Func<T0, return type> and cast to Func<T0, object>, which
			// delegate variance allows only for a reference return type. Transform casts the
			// result back to T0.
			return new IdentityTransform((Func<T0, object>)Delegate.CreateDelegate(typeof(Func<,>).MakeGenericType(typeof(T0), _MethodInfo.ReturnType), null, _MethodInfo));
		}
	}

	private static IPropertyGetter CreateGetter(PropertyInfo propertyInfo)
	{
		//create method getter
		var _GetMethodInfo = propertyInfo.GetGetMethod(true);
		// GetGetMethod(true) also finds a non-public get accessor, and the open-instance delegate
		// takes the object as its argument, so one delegate serves every instance.
		var _MethodDelegate = Delegate.CreateDelegate(typeof(Func<,>).MakeGenericType(typeof(T0), propertyInfo.PropertyType), null, _GetMethodInfo);
		// GetterAdapter is nested in the generic class, so its definition takes two type
		// arguments: T0 first, then the property type.
		return (IPropertyGetter)Activator.CreateInstance(typeof(PropertyAccessorCache<>.GetterAdapter<>).MakeGenericType(typeof(T0), propertyInfo.PropertyType), new object[] { _MethodDelegate });
	}

	private static IPropertySetter CreateSetter(PropertyInfo propertyInfo)
	{
		// Properties without a set accessor get a null setter, so callers must check GetSetter()
		// before using it.
		if (propertyInfo.SetMethod == null) return null;
		// Create SetMethod
		var _SetMethodInfo = propertyInfo.GetSetMethod(true);
		var _MethodDelegate = Delegate.CreateDelegate(typeof(Action<,>).MakeGenericType(typeof(T0), propertyInfo.PropertyType), null, _SetMethodInfo);
		return (IPropertySetter)Activator.CreateInstance(typeof(PropertyAccessorCache<>.SetterAdapter<>).MakeGenericType(typeof(T0), propertyInfo.PropertyType), new object[] { _MethodDelegate });
	}

	/// <summary>
	/// Transforms a value
	/// </summary>
	public interface IValueTransform
	{
		T0 Transform(T0 value);
	}

	/// <summary>
	/// Reads a property value
	/// </summary>
	public interface IPropertyGetter
	{
		object Get(T0 value);
	}

	/// <summary>
	/// Writes a property value
	/// </summary>
	public interface IPropertySetter
	{
		void Set(T0 value, object parameterValue);
	}

	private sealed class SetterAdapter<T1> : IPropertySetter
	{
		private readonly Action<T0, T1> _MemberPropertySetter;
		public SetterAdapter(Action<T0, T1> MemberPropertySetter) => _MemberPropertySetter = MemberPropertySetter;
		/// <summary>
		/// Casting from object to T1 throws InvalidCastException for a wrong type, and
		/// NullReferenceException for null when T1 is a non-nullable value type.
		/// </summary>
		public void Set(T0 value, object parameterValue) => _MemberPropertySetter(value, (T1)parameterValue);
	}

	private sealed class GetterAdapter<T1> : IPropertyGetter
	{
		private readonly Func<T0, T1> _MemberPropertyGetter;
		public GetterAdapter(Func<T0, T1> MemberPropertyGetter) => _MemberPropertyGetter = MemberPropertyGetter;
		/// <summary>
		/// A value-type property result is boxed here to fit the object return type.
		/// </summary>
		public object Get(T0 value) => _MemberPropertyGetter(value);
	}

	private sealed class IdentityTransform : IValueTransform
	{
		private readonly Func<T0, object> _Create;
		public IdentityTransform(Func<T0, object> Create) => _Create = Create;

		public T0 Transform(T0 value)
		{
			if (_Create == null) return value;
			return (T0)_Create(value);
		}
	}

	public sealed class PropertyMetadata
	{
		private readonly string _Name;
		private readonly PropertyInfo _PropertyInfo;
		private readonly IPropertyGetter _Getter;
		private readonly IPropertySetter _Setter;
		private readonly DisplayAttribute _DisplayAttribute;
		private readonly RequiredAttribute _RequiredAttribute;
		private readonly StringLengthAttribute _StringLengthAttribute;
		private readonly RegularExpressionAttribute _RegularExpressionAttribute;
		private readonly DataTypeAttribute _DataTypheAbstract;
		private readonly CompareAttribute _CompareAttribute;


		internal PropertyMetadata(PropertyInfo propertyInfo)
		{
			_Name = propertyInfo.Name;
			_PropertyInfo = propertyInfo;

			//create getter and setter
			_Getter = CreateGetter(propertyInfo);
			_Setter = CreateSetter(propertyInfo);

			// Only the first attribute of each kind is kept, and the field is null when the
			// property has none.
			_DisplayAttribute = propertyInfo.GetCustomAttributes(true).OfType<DisplayAttribute>().FirstOrDefault();
			_RequiredAttribute = propertyInfo.GetCustomAttributes(true).OfType<RequiredAttribute>().FirstOrDefault();
			_StringLengthAttribute = propertyInfo.GetCustomAttributes(true).OfType<StringLengthAttribute>().FirstOrDefault();
			_RegularExpressionAttribute = propertyInfo.GetCustomAttributes(true).OfType<RegularExpressionAttribute>().FirstOrDefault();
			_DataTypheAbstract = propertyInfo.GetCustomAttributes(true).OfType<DataTypeAttribute>().FirstOrDefault();
			_CompareAttribute = propertyInfo.GetCustomAttributes(true).OfType<CompareAttribute>().FirstOrDefault();
		}

		/// <summary>
		/// Gets the name
		/// </summary>
		public string Name => _Name;

		/// <summary>
		/// Gets the PropertyInfo
		/// </summary>
		public PropertyInfo GetPropertyInfo() => _PropertyInfo;

		/// <summary>
		/// Gets the getter
		/// </summary>
		public IPropertyGetter GetGetter() => _Getter;

		/// <summary>
		/// Gets the setter
		/// </summary>
		public IPropertySetter GetSetter() => _Setter;

		/// <summary>
		/// Gets attribute display
		/// </summary>
		public DisplayAttribute GetDisplayAttribute() => _DisplayAttribute;

		/// <summary>
		/// Gets attribute required
		/// </summary>
		public RequiredAttribute GetRequiredAttribute() => _RequiredAttribute;

		/// <summary>
		/// Gets attribute string length
		/// </summary>
		public StringLengthAttribute GetStringLengthAttribute() => _StringLengthAttribute;

		/// <summary>
		/// Gets attribute regular expression
		/// </summary>
		public RegularExpressionAttribute GetRegularExpressionAttribute() => _RegularExpressionAttribute;

		/// <summary>
		/// Gets attribute data type
		/// </summary>
		public DataTypeAttribute GetDataTypeAttribute() => _DataTypheAbstract;

		/// <summary>
		/// Gets attribute compare
		/// </summary>
		public CompareAttribute GetCompareAttribute() => _CompareAttribute;

		/// <summary>
		/// Gets display name
		/// </summary>
		public string GetDisplayName()
		{
			var _DisplayAttribute = GetDisplayAttribute();
			if (_DisplayAttribute != null)
			{
				// GetName returns the attribute's Name, or a localized string when ResourceType is
				// set. A null result falls back to the property name, as does a missing attribute.
				var value = _DisplayAttribute.GetName();
				if (value != null)
				{
					return value;
				}
			}

			return Name;
		}
	}
}
