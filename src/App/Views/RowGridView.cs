using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace App.Views;

public sealed class RowGridView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
{
	private readonly Lazy<System.Windows.Style> evenRowStyle;

	private readonly Lazy<System.Windows.Style> oddRowStyle;

	private System.Windows.Controls.Grid grid;

	private bool contentLoaded;

	public RowGridView()
	{
		InitializeComponent();
		evenRowStyle = new Lazy<System.Windows.Style>(LoadEvenRowStyle);
		oddRowStyle = new Lazy<System.Windows.Style>(LoadOddRowStyle);
		base.DataContextChanged += OnDataContextChanged;
	}

	private TrackingPointSet GetPointSet()
	{
		return (TrackingPointSet)base.DataContext;
	}

	private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		grid.BeginInit();
		int i = 0;
		if (GetPointSet() != null)
		{
			foreach (TrackingPointSet.TrackingPointItem item in GetPointSet().GetPoints())
			{
				if (grid.RowDefinitions.Count <= i)
				{
					AddRow(i);
				}
				FillRow(i, item);
				i++;
			}
		}
		while (i < grid.RowDefinitions.Count)
		{
			grid.RowDefinitions[i++].Height = new System.Windows.GridLength(0.0);
		}
		grid.EndInit();
	}

	private void AddRow(int row)
	{
		grid.RowDefinitions.Add(new RowDefinition
		{
			Height = System.Windows.GridLength.Auto
		});
		Rectangle rectangle = new Rectangle
		{
			Style = ((row % 2 == 0) ? evenRowStyle.Value : oddRowStyle.Value)
		};
		System.Windows.Controls.Grid.SetRow(rectangle, row);
		System.Windows.Controls.Grid.SetColumnSpan(rectangle, 4);
		grid.Children.Add(rectangle);
		TextBlock textBlock = new TextBlock
		{
			HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
			Padding = new System.Windows.Thickness(2.0, 1.0, 2.0, 1.0)
		};
		System.Windows.Controls.Grid.SetRow(textBlock, row);
		System.Windows.Controls.Grid.SetColumn(textBlock, 0);
		grid.Children.Add(textBlock);
		TextBlock textBlock2 = new TextBlock
		{
			HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
			Padding = new System.Windows.Thickness(2.0, 1.0, 2.0, 1.0)
		};
		System.Windows.Controls.Grid.SetRow(textBlock2, row);
		System.Windows.Controls.Grid.SetColumn(textBlock2, 1);
		grid.Children.Add(textBlock2);
		TextBlock textBlock3 = new TextBlock
		{
			HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
			Padding = new System.Windows.Thickness(2.0, 1.0, 2.0, 1.0)
		};
		System.Windows.Controls.Grid.SetRow(textBlock3, row);
		System.Windows.Controls.Grid.SetColumn(textBlock3, 2);
		grid.Children.Add(textBlock3);
		TextBlock textBlock4 = new TextBlock
		{
			HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
			Padding = new System.Windows.Thickness(2.0, 1.0, 2.0, 1.0)
		};
		System.Windows.Controls.Grid.SetRow(textBlock4, row);
		System.Windows.Controls.Grid.SetColumn(textBlock4, 3);
		grid.Children.Add(textBlock4);
	}

	private void FillRow(int row, TrackingPointSet.TrackingPointItem point)
	{
		grid.RowDefinitions[row].Height = System.Windows.GridLength.Auto;
		System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<TextBlock>((IEnumerable)grid.Children), t => System.Windows.Controls.Grid.GetRow(t) == row && System.Windows.Controls.Grid.GetColumn(t) == 0).Text = point.Name;
		TextBlock textBlock = System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<TextBlock>((IEnumerable)grid.Children), t => System.Windows.Controls.Grid.GetRow(t) == row && System.Windows.Controls.Grid.GetColumn(t) == 1);
		double num = point.GetX();
		textBlock.Text = num.ToString(StringTable.Resolve(1922824584));
		TextBlock textBlock2 = System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<TextBlock>((IEnumerable)grid.Children), t => System.Windows.Controls.Grid.GetRow(t) == row && System.Windows.Controls.Grid.GetColumn(t) == 2);
		num = point.GetY();
		textBlock2.Text = num.ToString(StringTable.Resolve(1922824584));
		TextBlock textBlock3 = System.Linq.Enumerable.First(System.Linq.Enumerable.OfType<TextBlock>((IEnumerable)grid.Children), t => System.Windows.Controls.Grid.GetRow(t) == row && System.Windows.Controls.Grid.GetColumn(t) == 3);
		num = point.GetZ();
		textBlock3.Text = num.ToString(StringTable.Resolve(1922824584));
	}

	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	[DebuggerNonUserCode]
	public void InitializeComponent()
	{
		if (!contentLoaded)
		{
			contentLoaded = true;
			System.Uri resourceLocator = new System.Uri(StringTable.Resolve(1922824703), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocator);
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
	{
		if (connectionId == 1)
		{
			grid = (System.Windows.Controls.Grid)target;
		}
		else
		{
			contentLoaded = true;
		}
	}

	private System.Windows.Style LoadEvenRowStyle()
	{
		return (System.Windows.Style)this.FindResource((object)StringTable.Resolve(1922824645));
	}

	private System.Windows.Style LoadOddRowStyle()
	{
		return (System.Windows.Style)this.FindResource((object)StringTable.Resolve(1922824241));
	}
}
