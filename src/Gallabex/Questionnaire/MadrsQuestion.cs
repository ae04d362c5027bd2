namespace Gallabex.Questionnaire
{
    /// <summary>
    /// The nine items of the self-rated MADRS, in questionnaire order. Answers are stored under these
    /// names.
    /// </summary>
    public enum MadrsQuestion
    {
        Mood,
        FeelingAnxious,
        Sleep,
        Appetite,
        Concentration,
        PowerToInitiate,
        EmotionalEngagement,
        Pessimism,
        ZestForLife,
    }
}
