/*
 * Builds three font families once, at type initialization, from one shared resource URI and three
 * family names. It exposes them read-only, so every caller gets the same instances.
 */
using System.Windows.Media;

namespace App.Views
{
    public static class AppFonts
    {
        static readonly FontFamily primaryFont = new FontFamily(new System.Uri(StringTable.Resolve(1922780060)), StringTable.Resolve(1922765713));
        static readonly FontFamily secondaryFont = new FontFamily(new System.Uri(StringTable.Resolve(1922780060)), StringTable.Resolve(1922780120));
        static readonly FontFamily iconFont = new FontFamily(new System.Uri(StringTable.Resolve(1922780060)), StringTable.Resolve(1922779711));

        public static FontFamily PrimaryFont { get { return AppFonts.primaryFont; } }
        public static FontFamily SecondaryFont { get { return AppFonts.secondaryFont; } }
        public static FontFamily IconFont { get { return AppFonts.iconFont; } }
    }
}
