/*
 * Attached property that renders a small markup string into a TextBlock's inlines. Setting
 * FormattedText on a TextBlock runs the change callback, which clears the existing inlines and
 * adds one Span built by parsing the string as XML inside a wrapping root element. A recursive
 * walk turns text nodes into runs and maps b/strong to bold, em/i to italic, u to underline and
 * code to a monospaced span, nesting as the tags nest.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml;

namespace Gallabex.ExperimentalFeaturesUI
{
    public static class TextBlockFormatter
    {
        public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.RegisterAttached(
            "FormattedText", typeof(string), typeof(TextBlockFormatter), new UIPropertyMetadata(string.Empty, OnFormattedTextChanged));

        public static string GetFormattedText(DependencyObject obj)
        {
            return (string)obj.GetValue(FormattedTextProperty);
        }

        public static void SetFormattedText(DependencyObject obj, string value)
        {
            obj.SetValue(FormattedTextProperty, value);
        }

        private static void OnFormattedTextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not a TextBlock are left untouched.
            if (dependencyObject is TextBlock textBlock)
            {
                // Clearing first keeps the inlines from an earlier value from piling up with the
                // new ones.
                textBlock.Inlines.Clear();
                textBlock.Inlines.Add(ParseText(e.NewValue as string));
            }
        }

        private static Inline ParseText(string text)
        {
            // A null value is treated as empty, which yields an empty Span.
            if (text == null)
                text = string.Empty;

            var xmlDocument = new XmlDocument();
            // With no resolver, the document does not fetch external resources while parsing.
            xmlDocument.XmlResolver = null;
            // The wrapper gives the text a single root, so plain text and sibling tags both parse:
            // "a <b>c</b>" becomes "<Span>a <b>c</b></Span>". Markup that is not well-formed XML,
            // such as a bare "&" or "<", makes LoadXml throw, and nothing here catches it.
            xmlDocument.LoadXml("<Span>" + text + "</Span>");
            var span = new Span();
            // ChildNodes[0] is the wrapping Span element, whose children are walked.
            ExtractTextRecursur(span, xmlDocument.ChildNodes[0]);
            return span;
        }

        /// <summary>
        /// Appends inlines for each child of inputNode to result, recursing into each recognised
        /// element so nested tags such as &lt;b&gt;&lt;i&gt;x&lt;/i&gt;&lt;/b&gt; become a Bold
        /// holding an Italic.
        /// </summary>
        private static void ExtractTextRecursur(Span result, XmlNode inputNode)
        {
            foreach (XmlNode node in inputNode)
            {
                XmlText text;
                XmlElement element;
                // Only XmlText nodes become runs; other node kinds fall through both checks and
                // add nothing.
                if ((text = node as XmlText) != null)
                {
                    result.Inlines.Add(new Run(text.InnerText));
                    continue;
                }
                if ((element = node as XmlElement) != null)
                {
                    // Upper-casing makes tag matching case-insensitive, so <Strong> and <strong>
                    // both map to bold.
                    var name = element.Name.ToUpper();

                    // Elements with any other name match no case and are skipped together with
                    // their contents.
                    switch (name)
                    {
                        case "B":
                        case "STRONG":
                            var boldSpan = new Span();
                            ExtractTextRecursur(boldSpan, node);
                            var bold = new Bold(boldSpan);
                            result.Inlines.Add(bold);
                            break;
                        case "EM":
                        case "I":
                            var emSpan = new Span();
                            ExtractTextRecursur(emSpan, node);
                            var em = new Italic(emSpan);
                            result.Inlines.Add(em);
                            break;
                        case "U":
                            var underlineSpan = new Span();
                            ExtractTextRecursur(underlineSpan, node);
                            var underline = new Underline(underlineSpan);
                            result.Inlines.Add(underline);
                            break;
                        case "CODE":
                            var codeSpan = new Span();
                            ExtractTextRecursur(codeSpan, node);
                            // Children built into this span inherit this font family and the size
                            // of 14 unless they set their own.
                            codeSpan.FontFamily = new FontFamily("Courier New");
                            codeSpan.FontSize = 14;
                            result.Inlines.Add(codeSpan);
                            break;

                    }
                }
            }
        }
    }
}
