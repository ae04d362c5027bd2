namespace Dominion.Seats
{
    /// <summary>
    /// Exception texts of the scene's life cycle, and the text exported in place of a value whose
    /// kind the report export does not know.
    /// </summary>
    internal static class ImplementationText
    {
        public static string DuplicateInitialization
        {
            get { return "The scene has already been initialized."; }
        }

        public static string NotInitializedYet
        {
            get { return "The scene has not been initialized yet."; }
        }

        public static string UnknownDatum
        {
            get { return "unknown"; }
        }
    }
}
