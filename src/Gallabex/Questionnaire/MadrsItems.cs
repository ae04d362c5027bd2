using System.Collections.Generic;
using Gallabex.Questionnaire.Properties;

namespace Gallabex.Questionnaire
{
    /// <summary>
    /// The MADRS questionnaire: its items with their answers (scored 0, 2, 4 and 6) and the result
    /// bands of the total score.
    /// </summary>
    internal static class MadrsItems
    {
        /// <summary>
        /// Nine items of at most 6 points each give a top total of 9 x 6 = 54, the upper bound of
        /// the red band. Adding an item raises that top, so the last band must grow with it.
        /// </summary>
        public static readonly IReadOnlyList<QuestionViewModel> All = new[]
        {
            new QuestionViewModel(MadrsQuestion.Mood, () => Resources.MadrsMoodQuestionText,
                new ScoredLabel(0, () => Resources.MadrsMoodAnswer0),
                new ScoredLabel(2, () => Resources.MadrsMoodAnswer2),
                new ScoredLabel(4, () => Resources.MadrsMoodAnswer4),
                new ScoredLabel(6, () => Resources.MadrsMoodAnswer6)),
            new QuestionViewModel(MadrsQuestion.FeelingAnxious, () => Resources.MadrsFeelingAnxiousQuestionText,
                new ScoredLabel(0, () => Resources.MadrsFeelingAnxiousAnswer0),
                new ScoredLabel(2, () => Resources.MadrsFeelingAnxiousAnswer2),
                new ScoredLabel(4, () => Resources.MadrsFeelingAnxiousAnswer4),
                new ScoredLabel(6, () => Resources.MadrsFeelingAnxiousAnswer6)),
            new QuestionViewModel(MadrsQuestion.Sleep, () => Resources.MadrsSleepQuestionText,
                new ScoredLabel(0, () => Resources.MadrsSleepAnswer0),
                new ScoredLabel(2, () => Resources.MadrsSleepAnswer2),
                new ScoredLabel(4, () => Resources.MadrsSleepAnswer4),
                new ScoredLabel(6, () => Resources.MadrsSleepAnswer6)),
            new QuestionViewModel(MadrsQuestion.Appetite, () => Resources.MadrsAppetiteQuestionText,
                new ScoredLabel(0, () => Resources.MadrsAppetiteAnswer0),
                new ScoredLabel(2, () => Resources.MadrsAppetiteAnswer2),
                new ScoredLabel(4, () => Resources.MadrsAppetiteAnswer4),
                new ScoredLabel(6, () => Resources.MadrsAppetiteAnswer6)),
            new QuestionViewModel(MadrsQuestion.Concentration, () => Resources.MadrsConcentrationQuestionText,
                new ScoredLabel(0, () => Resources.MadrsConcentrationAnswer0),
                new ScoredLabel(2, () => Resources.MadrsConcentrationAnswer2),
                new ScoredLabel(4, () => Resources.MadrsConcentrationAnswer4),
                new ScoredLabel(6, () => Resources.MadrsConcentrationAnswer6)),
            new QuestionViewModel(MadrsQuestion.PowerToInitiate, () => Resources.MadrsPowerToInitiateQuestionText,
                new ScoredLabel(0, () => Resources.MadrsPowerToInitiateAnswer0),
                new ScoredLabel(2, () => Resources.MadrsPowerToInitiateAnswer2),
                new ScoredLabel(4, () => Resources.MadrsPowerToInitiateAnswer4),
                new ScoredLabel(6, () => Resources.MadrsPowerToInitiateAnswer6)),
            new QuestionViewModel(MadrsQuestion.EmotionalEngagement, () => Resources.MadrsEmotionalEngagementQuestionText,
                new ScoredLabel(0, () => Resources.MadrsEmotionalEngagementAnswer0),
                new ScoredLabel(2, () => Resources.MadrsEmotionalEngagementAnswer2),
                new ScoredLabel(4, () => Resources.MadrsEmotionalEngagementAnswer4),
                new ScoredLabel(6, () => Resources.MadrsEmotionalEngagementAnswer6)),
            new QuestionViewModel(MadrsQuestion.Pessimism, () => Resources.MadrsPessimismQuestionText,
                new ScoredLabel(0, () => Resources.MadrsPessimismAnswer0),
                new ScoredLabel(2, () => Resources.MadrsPessimismAnswer2),
                new ScoredLabel(4, () => Resources.MadrsPessimismAnswer4),
                new ScoredLabel(6, () => Resources.MadrsPessimismAnswer6)),
            new QuestionViewModel(MadrsQuestion.ZestForLife, () => Resources.MadrsZestForLifeQuestionText,
                new ScoredLabel(0, () => Resources.MadrsZestForLifeAnswer0),
                new ScoredLabel(2, () => Resources.MadrsZestForLifeAnswer2),
                new ScoredLabel(4, () => Resources.MadrsZestForLifeAnswer4),
                new ScoredLabel(6, () => Resources.MadrsZestForLifeAnswer6)),
        };

        /// <summary>
        /// Green, yellow, brown and red; together they cover the totals 0 to 54.
        /// </summary>
        public static readonly IReadOnlyList<ResultBand> ResultIntervals = new[]
        {
            new ResultBand(0, 12, () => Resources.MadrsResultGreenLevel),
            new ResultBand(13, 19, () => Resources.MadrsResultYellowLevel),
            new ResultBand(20, 34, () => Resources.MadrsResultBrownLevel),
            new ResultBand(35, 54, () => Resources.MadrsResultRedLevel),
        };
    }
}
