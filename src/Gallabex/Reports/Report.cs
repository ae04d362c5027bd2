/*
 * Report keeps a fixed list of page sources and renders them into one PDF. WriteTo asks the
 * document source for a document, sets its author and creator to a localized string and its title
 * and subject to the report title. It then inserts one page per source, draws each page in
 * millimetres, and saves the result to the stream.
 */
namespace Gallabex.Reports {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Linq.Expressions;
	using Gallabex.Reports.Properties;
	using PdfSharp.Drawing;
	using PdfSharp.Pdf;

	public sealed class Report : ChartBase, IPageDocument, IEnumerable<IPageSource> {
		readonly ReadOnlyCollection<IPageSource> pages;
		readonly ReportDocumentSource documentSource;
		readonly string title;
		readonly int? pageIndex;

		public Report(string title, IEnumerable<IPageSource> pages, CultureInfo culture, ReportDocumentSource documentSource) : base(culture ?? CultureInfo.CurrentUICulture) {
			this.title = title;
			// ToList copies the sequence, so later changes to the caller's collection do not reach
			// the report.
			this.pages = pages.ToList().AsReadOnly();
			this.documentSource = documentSource;
			// With zero or one page the main index is 0; with two or more it is null.
			this.pageIndex = this.pages.Count > 1 ? default(int?) : 0;
		}

		public string Title => title;

		public string GetTitleText() => ReportFormatting.ToSafeFileName(Title, null);

		public int PageCount => pages.Count;

		public int? GetMainPageIndexOrNull() => pageIndex;
		public IPageSource this[int index] => pages[index];

		IEnumerator<IPageSource> IEnumerable<IPageSource>.GetEnumerator() => pages.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => pages.GetEnumerator();
		public CultureInfo Culture => base.Culture;

		public void WriteTo(Stream stream) {
		  using var document = documentSource.CreateDocument();
			string
				author = Localize(() => Resources.PdfAuthor);
		  document.Info.Author = author;
		  document.Info.Creator = author;
		  document.Info.Title = Title;
		  document.Info.Subject = Title;
		  for(var i = 0; i < pages.Count; ++i) {
			  var page = pages[i];
			  // Pages take consecutive positions from GetFirstPageIndex, so a start of 2 with
			  // three pages gives 2, 3 and 4.
			  var pdfPage = document.InsertPage(documentSource.GetFirstPageIndex() + i);
			  pdfPage.Size = page.GetPageSize();
			  pdfPage.Orientation = page.GetPageOrientation();
			  // Replace draws over any content the page already holds.
			  using var pdfPageGraphics = XGraphics.FromPdfPage(pdfPage, XGraphicsPdfPageOptions.Replace, XGraphicsUnit.Millimeter);
			  page.Draw(pdfPageGraphics, DrawContext.Pdf);
		  }
		  document.Save(stream, false);
		}
	}
}
