using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;

public static class FormattedTextHelper
{
    public static readonly DependencyProperty FormattedTextProperty =
        DependencyProperty.RegisterAttached("FormattedText", typeof(string), typeof(FormattedTextHelper),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsMeasure, OnFormattedTextChanged));

    public static void SetFormattedText(TextBlock textBlock, string text)
    {
        textBlock.SetValue(FormattedTextProperty, text);
    }

    public static string GetFormattedText(TextBlock textBlock)
    {
        return (string)textBlock.GetValue(FormattedTextProperty);
    }

    private static void OnFormattedTextChanged(DependencyObject textBlockObj, DependencyPropertyChangedEventArgs e)
    {
        TextBlock textBlock = textBlockObj as TextBlock;
        if (textBlock == null)
            return;

        // Null is treated as empty, giving an empty Span.
        string text = (string)e.NewValue ?? string.Empty;
        // One Span with the WPF namespace lets the markup use inline elements like Bold directly;
        // xml:space keeps spaces and line breaks.
        text = string.Format("<Span xml:space='preserve' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>{0}</Span>", text);

        // Cleared first, so malformed markup throws and leaves the block empty.
        textBlock.Inlines.Clear();

        using (XmlReader xr = XmlReader.Create(new System.IO.StringReader(text)))
        {
            Span span = (Span)XamlReader.Load(xr);
            textBlock.Inlines.Add(span);
        }
    }
}
