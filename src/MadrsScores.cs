/*
 * Stores one integer answer per question, and setting null removes that question's answer. Total
 * is null until every item in MadrsItems.All has an answer.
 */
using System.Collections.Generic;
using System.Linq;

using Gallabex.Questionnaire;

internal sealed class MadrsScores
{
    private readonly IDictionary<MadrsQuestion, int> answers = new Dictionary<MadrsQuestion, int>();

    public int? this[MadrsQuestion question]
    {
        get
        {
            int value;
            if (this.answers.TryGetValue(question, out value))
            {
                return value;
            }

            return null;
        }
        set
        {
            if (value.HasValue)
            {
                this.answers[question] = value.Value;
            }
            else if (this.answers.ContainsKey(question))
            {
                this.answers.Remove(question);
            }
        }
    }

    public int? Total
    {
        get
        {
            foreach (var item in MadrsItems.All)
            {
                if (!this[item.GetQuestion()].HasValue)
                {
                    return null;
                }
            }

            // The sum covers every stored answer, including any stored for a question outside
            // MadrsItems.All.
            return this.answers.Values.Sum();
        }
    }
}
