// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using System.Globalization;

namespace MigraDoc.DocumentObjectModel
{
    /// <summary>
    /// A length, kept in points. A unit made from a null text or a text that is no measure is
    /// empty (not set), so the inherited or default value applies where it is used.
    /// </summary>
    public struct Unit
    {
        private readonly double point;
        private readonly bool isSet;

        private Unit(double point)
        {
            this.point = point;
            isSet = true;
        }

        public double Point => point;

        internal bool IsEmpty => !isSet;

        public static Unit FromPoint(double point)
        {
            return new Unit(point);
        }

        public static implicit operator Unit(string value)
        {
            return Parse(value);
        }

        public static implicit operator Unit(double value)
        {
            return new Unit(value);
        }

        public static implicit operator float(Unit value)
        {
            return (float)value.point;
        }

        /// <summary>
        /// Reads a number with an optional suffix cm, mm, in, pt or pc; a bare number is in points.
        /// </summary>
        private static Unit Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return default(Unit);
            text = text.Trim().ToLowerInvariant();
            double factor;
            switch (text.Length > 2 ? text.Substring(text.Length - 2) : "")
            {
                case "cm": factor = 72 / 2.54; break;
                case "mm": factor = 72 / 25.4; break;
                case "in": factor = 72; break;
                case "pt": factor = 1; break;
                case "pc": factor = 12; break;
                default: factor = 0; break;
            }
            if (factor == 0)
                factor = 1;
            else
                text = text.Substring(0, text.Length - 2).TrimEnd();
            double number;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return default(Unit);
            return new Unit(number * factor);
        }
    }
}
