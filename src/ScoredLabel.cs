/*
 * Pairs a fixed score with text produced on demand. Text invokes the stored factory on every read,
 * so its result is never cached.
 */
using System;

internal sealed class ScoredLabel {
    private readonly int score;
    private readonly Func<string> textFactory;
    internal ScoredLabel(int score, Func<string> textFactory) {
        this.score = score;
        this.textFactory = textFactory;
    }
    public int Score {
        get {
            return score;
        }
    }
    public string Text {
        get {
            return textFactory();
        }
    }
}
