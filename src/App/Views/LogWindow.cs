using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace App.Views;

public sealed class LogWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector
{
	internal System.Windows.Controls.TextBox logTextBox;

	private bool contentLoaded;

	private static double lastWidth = System.Windows.SystemParameters.PrimaryScreenWidth / 2.0;

	private static double lastHeight = System.Windows.SystemParameters.PrimaryScreenHeight / 2.0;

	private static LogWindow instance;

	private LogWindow()
	{
		InitializeComponent();
		base.Width = lastWidth;
		base.Height = lastHeight;
		base.Title = Gallabex.Utilities.Wpf.Properties.Resources.LogWindowTitle;
		base.Loaded += OnLoaded;
	}

	public static void ShowLogWindow(System.Windows.Window owner)
	{
		if (instance != null)
		{
			if (instance.Owner == owner)
			{
				if (instance.WindowState == System.Windows.WindowState.Minimized)
				{
					instance.WindowState = System.Windows.WindowState.Normal;
				}
				instance.Activate();
			}
			else
			{
				instance.Close();
			}
		}
		if (instance == null)
		{
			instance = new LogWindow
			{
				Owner = owner,
				DataContext = new DispatchingMessageLog(owner?.Dispatcher ?? System.Windows.Threading.Dispatcher.CurrentDispatcher)
			};
			instance.Show();
		}
	}

	private DispatchingMessageLog GetLog()
	{
		return (DispatchingMessageLog)base.DataContext;
	}

	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		logTextBox.Text = GetLog().Messages;
		logTextBox.CaretIndex = logTextBox.Text.Length;
		GetLog().SubscribeMessages(OnMessagesChanged);
	}

	protected override void OnClosing(CancelEventArgs e)
	{
		GetLog().Dispose();
		instance = null;
		lastWidth = this.ActualWidth;
		lastHeight = this.ActualHeight;
		base.OnClosing(e);
	}

	private void OnMessagesChanged(object sender, EventArgs e)
	{
		if (!(logTextBox.Text == GetLog().Messages))
		{
			int caretIndex = logTextBox.CaretIndex;
			bool flag = logTextBox.CaretIndex == logTextBox.Text.Length;
			double verticalOffset = logTextBox.VerticalOffset;
			double horizontalOffset = logTextBox.HorizontalOffset;
			logTextBox.Text = GetLog().Messages;
			if (flag)
			{
				logTextBox.ScrollToEnd();
				logTextBox.CaretIndex = logTextBox.Text.Length;
			}
			else
			{
				logTextBox.ScrollToVerticalOffset(verticalOffset);
				logTextBox.ScrollToHorizontalOffset(horizontalOffset);
				logTextBox.CaretIndex = caretIndex;
			}
		}
	}

	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	[DebuggerNonUserCode]
	public void InitializeComponent()
	{
		if (!contentLoaded)
		{
			contentLoaded = true;
			System.Uri resourceLocator = new System.Uri(StringTable.Resolve(1922778758), System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocator);
		}
	}

	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	[DebuggerNonUserCode]
	[EditorBrowsable(EditorBrowsableState.Never)]
	void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
	{
		if (connectionId == 1)
		{
			logTextBox = (System.Windows.Controls.TextBox)target;
		}
		else
		{
			contentLoaded = true;
		}
	}
}
