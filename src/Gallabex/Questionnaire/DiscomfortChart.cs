/*
 * Exposes the discomfort chart's title and note, read from resources on each access.
 */
using Gallabex.Questionnaire.Properties;

namespace Gallabex.Questionnaire
{
    internal static class DiscomfortChart
    {
        public static string Title => Resources.DiscomfortChartTitle;
        public static string Note => Resources.DiscomfortChartNote;
    }
}
