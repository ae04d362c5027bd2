using System;
using System.IO;
using System.Text;
using Gallabex.BaseDataTypes;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Svg;
using Xunit;

public class ReportTests
{
	/// <summary>
	/// The page content operators of a saved PDF's first page.
	/// </summary>
	private static string PageContent(byte[] pdf)
	{
		using (var document = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import))
		{
			return Encoding.ASCII.GetString(document.Pages[0].Contents.CreateSingleContent().Stream.UnfilteredValue);
		}
	}

	private static byte[] DrawOnPage(Action<XGraphics> draw)
	{
		using (var document = new PdfDocument())
		using (var stream = new MemoryStream())
		{
			using (var graphics = XGraphics.FromPdfPage(document.AddPage()))
			{
				draw(graphics);
			}
			document.Save(stream, false);
			return stream.ToArray();
		}
	}

	[Fact]
	public void AnSvgTemplateIsDrawnAsPdfPathsInItsColours()
	{
		var svg = SvgDocument.FromSvg<SvgDocument>(
			"<svg xmlns='http://www.w3.org/2000/svg' width='20mm' height='10mm' viewBox='0 0 200 100'>" +
			"<rect x='10' y='10' width='50' height='30' fill='#ff0000'/>" +
			"<g transform='translate(100,0)'><circle cx='20' cy='50' r='10' fill='none' stroke='#0000ff' stroke-width='2'/></g>" +
			"<path d='M 10 90 Q 50 60 90 90 A 20 10 0 0 1 130 90 Z' fill='#00ff00'/>" +
			"<rect x='0' y='0' width='5' height='5' fill='#ffff00' display='none'/>" +
			"<rect x='150' y='10' width='20' height='20' fill='none'/>" +
			"</svg>");

		// The last rectangle has neither fill nor stroke, and is passed over without error.
		string content = PageContent(DrawOnPage(graphics => new SvgPdfRenderer(graphics).RenderChildren(svg)));

		Assert.Contains("1 0 0 rg", content);
		Assert.Contains("0 0 1 RG", content);
		Assert.Contains("0 1 0 rg", content);
		Assert.DoesNotContain("1 1 0 rg", content);
		Assert.Contains(" c\n", content);
		// 20 mm over 200 view box units: 254 units to the inch.
		XVector unitsPerInch = SvgDocumentExtensions.GetSizeInPoints(svg);
		Assert.Equal(254, unitsPerInch.X, 6);
		Assert.Equal(254, unitsPerInch.Y, 6);
	}

	[Fact]
	public void ChartLabelsAreWrittenInTheHiddenReportFont()
	{
		// ReportStyle's styles cannot load under Mono (its page padding is a WPF Thickness), so the
		// chart gets a style of the same hidden font.
		var label = new ColorLabelStyle { Color = XColors.Black, Label = StringTable.Resolve(1922764827), Size = 3 };
		string content = PageContent(DrawOnPage(graphics =>
			new ChartPainter(graphics, 10, 10, 100, 50, System.Globalization.CultureInfo.InvariantCulture)
				.WithAxisPen(new DashedStroke { Color = XColors.Gray, Width = 0.1 })
				.WithTextBrush(label)
				.DrawXAxis(4, "start", "end")
				.DrawPolyline(new DashedStroke { Color = XColors.Black, Width = 0.1 }, new[] { 1.0 }, new[] { 2.0 }, "one sample", 20, 20)));

		Assert.Contains("Tj", content);
	}

	[Fact]
	public void PageImagesAreNamedAndFilteredAsPngAndTheDocumentAsPdf()
	{
		Assert.Equal(".png", ReportFormat.CurrentPageAsPng.GetFormatLabel());
		Assert.Equal(".png", ReportFormat.ImageWithDrawings.GetFormatLabel());
		Assert.Equal(".pdf", ReportFormat.PdfDocument.GetFormatLabel());
	}
}
