// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using System.Collections.Generic;

namespace MigraDoc.DocumentObjectModel
{
    /// <summary>
    /// Paragraph settings; a value left unset is taken from the style chain.
    /// </summary>
    public sealed class ParagraphFormat : DocumentObject
    {
        internal Font font = new Font();
        internal ParagraphAlignment? alignment;
        internal Unit lineSpacing;
        internal LineSpacingRule? lineSpacingRule;
        internal Unit spaceBefore;
        internal Unit spaceAfter;
        internal List<TabStop> tabStops = new List<TabStop>();

        public Font Font => font;

        public ParagraphAlignment Alignment
        {
            get { return alignment ?? ParagraphAlignment.Left; }
            set { alignment = value; }
        }

        public Unit LineSpacing
        {
            get { return lineSpacing; }
            set { lineSpacing = value; }
        }

        public LineSpacingRule LineSpacingRule
        {
            get { return lineSpacingRule ?? LineSpacingRule.Single; }
            set { lineSpacingRule = value; }
        }

        public Unit SpaceBefore
        {
            get { return spaceBefore; }
            set { spaceBefore = value; }
        }

        public Unit SpaceAfter
        {
            get { return spaceAfter; }
            set { spaceAfter = value; }
        }

        public void AddTabStop(Unit position)
        {
            AddTabStop(position, TabAlignment.Left);
        }

        public void AddTabStop(Unit position, TabAlignment alignment)
        {
            tabStops.Add(new TabStop(position, alignment));
        }
    }
}
