/*
 * Turns a MadrsScores set into key/value text and back. Writing emits one pair for each item in
 * MadrsItems.All, keyed by the question's enum name, with an empty value for an unanswered item.
 * Reading applies only pairs whose key names a listed question.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Gallabex.Questionnaire;

internal static class MadrsScoreSerializer
{
    public static void WriteMadrsScores(this MadrsScores v, TextWriter s)
    {
        var rule = MadrsItems.All;
        var parts = rule.Select(q => new KeyValuePair<string, string>(q.GetQuestion().ToString(), Format(v[q.GetQuestion()]))).ToList();
        KeyValueFile.WriteKeyValues(s, parts);
    }

    private static string Format(int? v)
    {
        if (!v.HasValue)
        {
            return string.Empty;
        }
        return v.Value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns true with null for empty input, so an empty value clears the score; only text that
    /// fails to parse returns false.
    /// </summary>
    private static bool TryParse(string s, out int? v)
    {
        v = null;
        if (string.IsNullOrEmpty(s))
        {
            return true;
        }
        int x;
        if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out x))
        {
            v = x;
            return true;
        }
        return false;
    }

    public static void ReadScores(this MadrsScores v, TextReader s)
    {
        foreach (KeyValuePair<string, string> pair in KeyValueFile.ReadKeyValues(s))
        {
            MadrsQuestion mad;
            // The match ignores case, and keys that name no question are skipped.
            if (!System.Enum.TryParse(pair.Key, true, out mad))
            {
                continue;
            }
            int? n;
            // A value that fails to parse leaves the existing score as it was.
            if (MadrsItems.All.FirstOrDefault(q => q.GetQuestion() == mad) != null && TryParse(pair.Value, out n))
            {
                v[mad] = n;
            }
        }
    }
}
