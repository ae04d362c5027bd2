/*
 * Hosts a named list of bindable controls, each adapting a getter and setter pair into properties
 * a view can bind to: a value, an enabled flag and a ControlKind tag. Reads go straight to the
 * getter and are never cached, except in MultilineTextControl, which keeps its own text. Writes
 * call the setter and then raise a change for Value, so the view re-reads what the source actually
 * holds. Most controls implement IRefreshable, whose Refresh assigns Value to itself to push the
 * current source value back through the setter and notify the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

public class ControlHost : ObservableObject, IDisposable
{
	protected readonly string label;
	protected readonly IWorkspaceContext host;
	protected readonly Dispatcher dispatcher;

	private readonly ObservableCollection<ControlBase> _controls = new ObservableCollection<ControlBase>();

	public ControlHost(string name, IWorkspaceContext s)
	{
		this.label = name;
		this.host = s;
		// The dispatcher is resolved once from the context's services and kept for subclasses.
		this.dispatcher = ServiceProviderExtensions.ResolveService<Dispatcher>(s.GetServices());
	}

	/// <summary>
	/// Holds no resources itself; subclasses override this to release their own.
	/// </summary>
	public virtual void Dispose()
	{
	}

	public string Name => label;
	public ObservableCollection<ControlBase> Controls => _controls;

	public interface IRefreshable
	{
		void Refresh();
	}

	/// <summary>
	/// ControlKind is a string tag the view can use to choose a template, for example "Int" for a
	/// slider and "Combobox" for a list.
	/// </summary>
	public abstract class ControlBase : ObservableObject
	{
		public abstract string ControlKind {
			get;
		}
	}

	public sealed class ButtonControl : ControlBase
	{
		private readonly string name;
		private readonly Action action;
		private readonly RelayCommand _command;

		public ButtonControl(string name, Action action)
		{
			this.name = name;
			this.action = action;
			// The command's can-execute check reads IsEnabled, so IsEnabled must raise
			// CanExecuteChanged for a bound button to update.
			this._command = new RelayCommand(() => { Invoke(); }, () => IsEnabled);
		}

		public override string ControlKind => "Action";
		public string Name => name;
		public ICommand Command => _command;

		/// <summary>
		/// An exception from the action is swallowed and only causes a beep, so a failed click
		/// never reaches the caller.
		/// </summary>
		private void Invoke()
		{
			try
			{
				action();
			}
			catch
			{
				System.Console.Beep();
			}
		}

		private bool _isEnabled = true;

		public bool IsEnabled
		{
			get => _isEnabled;
			set
			{
				// CanExecuteChanged is raised only when SetProperty returns true.
				if (SetProperty(value, ref _isEnabled, nameof(IsEnabled)))
					_command.RaiseCanExecuteChanged();
			}
		}
	}

	public sealed class IntegerSliderControl : ControlBase, IRefreshable
	{
		/// <summary>
		/// Min and Max are copied when the control is built, so later changes to the setting's
		/// bounds do not reach the slider.
		/// </summary>
		public static IntegerSliderControl FromRange(BoundedIntSetting setting)
		{
			return new IntegerSliderControl(
				setting.Description,
				() => setting.Value, v => setting.Value = v,
				setting.Min, setting.Max
			);
		}

		public IntegerSliderControl(string name, Func<int> getter, Action<int> setter, int min, int max)
		{
			this.name = name;
			this.getter = getter;
			this.setter = setter;
			this.min = min;
			this.max = max;
		}

		private readonly string name;
		private readonly Func<int> getter;
		private readonly Action<int> setter;
		private int min;
		private int max;

		public override string ControlKind => "Int";
		public string Name => name;

		public int MinValue
		{
			get => min;
			set
			{
				// The bounds setters do not check the current Value against the new range.
				min = value;
				OnPropertyChanged(nameof(MinValue));
				OnPropertyChanged(nameof(LargeChange));
				OnPropertyChanged(nameof(TickFrequency));
			}
		}

		public int MaxValue
		{
			get => max;
			set
			{
				max = value;
				OnPropertyChanged(nameof(MaxValue));
				OnPropertyChanged(nameof(LargeChange));
				OnPropertyChanged(nameof(TickFrequency));
			}
		}

		public int LargeChange
		{
			get
			{
				// One tenth of the range, at least 1: min 0 and max 25 give 2, while min 0 and max
				// 5 give 0, which becomes 1.
				int largeChange = (max - min) / 10;
				return largeChange <= 0 ? 1 : largeChange;
			}
		}

		public int TickFrequency
		{
			get
			{
				// Uses the same formula as LargeChange, so ticks and large steps always match.
				int largeChange = (max - min) / 10;
				return largeChange <= 0 ? 1 : largeChange;
			}
		}

		public int Value
		{
			get => getter();
			set
			{
				try
				{
					// An out-of-range value is rejected before it reaches the setter. It, or any
					// setter exception, only causes a beep.
					if (value < min || value > max)
						throw new ArgumentOutOfRangeException(String.Format("Value for {0} must be in range [{1}; {2}].", name, min, max));

					setter(value);
				}
				catch
				{
					System.Console.Beep();
				}
				// Raised even when the write failed, so the view re-reads the getter and snaps
				// back to the stored value.
				OnPropertyChanged(nameof(Value));
			}
		}

		public bool IsEnabled
		{
			get => _isEnabled;
			set => SetProperty(value, ref _isEnabled, nameof(IsEnabled));
		}

		public void Refresh()
		{
			// Writes the current value back through the range check. A stored value outside min
			// and max therefore beeps here.
			Value = Value;
		}

		private bool _isEnabled = true;
	}

	public sealed class DecimalTextControl : TextControl
	{
		public DecimalTextControl(string name, Func<double> getter, Action<double> setter, double min, double max)
			: base(
				name,
				() => getter().ToString(),
				text =>
				{
					double value;
					// A parse failure or out-of-range value throws. TextControl.Value catches the
					// exception, beeps and re-notifies, so the text box reverts to the getter's
					// formatted value.
					if (!double.TryParse(text, out value) || value < min || value > max)
						throw new ArgumentOutOfRangeException(String.Format("Value for {0} must be in range [{1}; {2}].", name, min, max));

					setter(value);
				})
		{
		}
	}

	public sealed class IntegerTextControl : TextControl
	{
		public IntegerTextControl(string name, Func<int> getter, Action<int> setter, int min, int max)
			: base(
				name,
				() => getter().ToString(),
				text =>
				{
					int value;
					// For example, with min 1 and max 10, "12" and "abc" both throw, while "7"
					// reaches the setter.
					if (!int.TryParse(text, out value) || value < min || value > max)
						throw new ArgumentOutOfRangeException(String.Format("Value for {0} must be in range [{1}; {2}].", name, min, max));

					setter(value);
				})
		{
		}
	}

	public sealed class NullableBoolControl : ControlBase, IRefreshable
	{
		public NullableBoolControl(string name, Func<Nullable<bool>> getter, Action<Nullable<bool>> setter)
		{
			this.name = name;
			this.getter = getter;
			this.setter = setter;
		}

		private readonly string name;
		private readonly Func<Nullable<bool>> getter;
		private readonly Action<Nullable<bool>> setter;

		public static NullableBoolControl FromNullableBool(IDescribedValue<Nullable<bool>> source)
		{
			return new NullableBoolControl(
				source.Description,
				() => source.Value,
				v => source.Value = v
			);
		}

		public override string ControlKind => "Checkbox";
		public string Name => name;

		public Nullable<bool> Value
		{
			get => getter();
			// Unlike the slider and text controls, this setter has no try/catch, so a setter
			// exception reaches the caller and no change is raised.
			set
			{
				setter(value);
				OnPropertyChanged(nameof(Value));
			}
		}

		public bool IsEnabled
		{
			get => _isEnabled;
			set => SetProperty(value, ref _isEnabled, nameof(IsEnabled));
		}

		/// <summary>
		/// Three-state lets the checkbox show and set null as its third state.
		/// </summary>
		public bool IsThreeState => true;

		public void Refresh()
		{
			Value = Value;
		}

		private bool _isEnabled = true;
	}

	public sealed class BoolCheckControl : ControlBase, IRefreshable
	{
		public BoolCheckControl(string name, Func<bool> getter, Action<bool> setter)
		{
			this.name = name;
			this.getter = getter;
			this.setter = setter;
		}

		private readonly string name;
		private readonly Func<bool> getter;
		private readonly Action<bool> setter;

		public static BoolCheckControl FromBool(IDescribedValue<bool> source)
		{
			return new BoolCheckControl(
				source.Description,
				() => { return source.Value; },
				v => { source.Value = v; }
			);
		}

		public override string ControlKind => "Checkbox";
		public string Name => name;

		public bool Value
		{
			get => getter();
			set { setter(value); OnPropertyChanged(nameof(Value)); }
		}

		public bool IsEnabled
		{
			get => _isEnabled;
			set => SetProperty(value, ref _isEnabled, nameof(IsEnabled));
		}

		public bool IsThreeState => false;

		public void Refresh()
		{
			Value = Value;
		}

		private bool _isEnabled = true;
	}

	/// <summary>
	/// Value is the selected index, not the item. Subclasses map it to and from their source
	/// through ReadSelectedIndex and WriteSelectedIndex.
	/// </summary>
	public abstract class ListControl : ControlBase, IRefreshable
	{
		private readonly string name;
		private readonly IReadOnlyList<string> items;

		protected abstract int ReadSelectedIndex();
		protected abstract void WriteSelectedIndex(int value);

		protected ListControl(string name, IReadOnlyList<string> items)
		{
			this.name = name;
			this.items = items;
		}

		public override string ControlKind => "Combobox";
		public string Name => name;

		public IReadOnlyList<string> Items => items;

		public int Value
		{
			get => ReadSelectedIndex();
			set
			{
				WriteSelectedIndex(value);
				OnPropertyChanged(nameof(Value));
			}
		}

		public bool IsEnabled
		{
			get => _isEnabled;
			set => SetProperty(value, ref _isEnabled, nameof(IsEnabled));
		}

		public void Refresh()
		{
			Value = Value;
		}

		private bool _isEnabled = true;
	}

	public class IntegerListControl : ListControl
	{
		private readonly Func<int> getter;
		private readonly Action<int> setter;

		public IntegerListControl(string name, IReadOnlyList<string> items, Func<int> getter, Action<int> setter)
			: base(name, items)
		{
			this.getter = getter;
			this.setter = setter;
		}

		protected override int ReadSelectedIndex()
		{
			return getter();
		}

		protected override void WriteSelectedIndex(int index)
		{
			setter(index);
		}
	}

	public sealed class StructListControl<T0> : IntegerListControl where T0 : struct
	{
		private readonly IReadOnlyList<Tuple<string, T0>> items;

		public StructListControl(
			string name,
			IReadOnlyList<Tuple<string, T0>> items,
			Func<T0> getter,
			Action<T0> setter
		) : base(
			name,
			items.Select(item => item.Item1).ToArray(),
			() =>
			{
				// A linear search compares with Equals and returns the first match's index, or -1
				// when the source value is in no tuple, which leaves nothing selected.
				T0 value = getter();
				for (int k = 0; k < items.Count; ++k)
					if (items[k].Item2.Equals(value))
						return k;
				return -1;
			},
			(int index) =>
			{
				// Indexes outside the list, such as -1 for a cleared selection, are ignored and
				// the source keeps its value.
				if (index < 0)
					return;
				if (index >= items.Count)
					return;
				setter(items[index].Item2);
			})
		{
			this.items = items;
		}
	}

	public sealed class TextListControl : ListControl
	{
		public TextListControl(
			string name,
			IReadOnlyList<string> items,
			Func<string> getter,
			Action<string> setter
		) : base(name, items)
		{
			this.getter = getter;
			this.setter = setter;
		}

		private readonly Func<string> getter;
		private readonly Action<string> setter;

		protected override int ReadSelectedIndex()
		{
			string item = getter();
			// The lookup starts at index 0 and ignores case under the invariant culture, so "Red"
			// selects an item "red".
			return AsyncEnumerableExtensions.IndexOfFrom(Items, item, 0, StringComparer.InvariantCultureIgnoreCase);
		}

		protected override void WriteSelectedIndex(int index)
		{
			// ElementAtOrDefault gives null for an index outside the list, so clearing the
			// selection (-1) passes null to the setter.
			string item = Items.ElementAtOrDefault(index);
			setter(item);
		}
	}

	/// <summary>
	/// Has no getter or setter: the text lives in this object, and the control is not refreshable.
	/// </summary>
	public sealed class MultilineTextControl : ControlBase
	{
		public MultilineTextControl(string name)
		{
			this.name = name;
		}

		private readonly string name;

		public override string ControlKind => "Text";
		public string Name => name;

		private string text;

		public string Text
		{
			get => text;
			set => SetProperty(value, ref text, nameof(Text));
		}

		/// <summary>
		/// The starting height is 100.
		/// </summary>
		private double height = 100.0;

		public double Height
		{
			get => height;
			set => SetProperty(value, ref height, nameof(Height));
		}
	}

	/// <summary>
	/// Also the base of the integer and decimal text controls, which supply parse-and-check setters
	/// that throw on bad input.
	/// </summary>
	public class TextControl : ControlBase, IRefreshable
	{
		public TextControl(string name, Func<string> getter, Action<string> setter)
		{
			this.name = name;
			this.getter = getter;
			this.setter = setter;
		}

		private readonly string name;
		private readonly Func<string> getter;
		private readonly Action<string> setter;

		public static TextControl FromText(IDescribedValue<string> source)
		{
			return new TextControl(
				source.Description,
				() => { return source.Value; },
				v => { source.Value = v; }
			);
		}

		public override string ControlKind => "Text";
		public string Name => name;

		public string Value
		{
			get => getter();
			set
			{
				try
				{
					// Any setter exception, including the range errors from the numeric
					// subclasses, is swallowed with a beep. The change notification below then
					// restores the displayed text from the getter.
					setter(value);
				}
				catch
				{
					System.Console.Beep();
				}
				OnPropertyChanged(nameof(Value));
			}
		}

		public bool IsEnabled
		{
			get => _isEnabled;
			set => SetProperty(value, ref _isEnabled, nameof(IsEnabled));
		}

		public void Refresh()
		{
			Value = Value;
		}

		private bool _isEnabled = true;
	}
}
