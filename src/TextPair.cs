/*
 * Holds two strings fixed at construction and returns them through GetFirst and GetSecond.
 */
using System;

public sealed class TextPair
{
    private readonly String _Line;
    private readonly String _Extended;

    public TextPair(string t, string s) {
        _Line = t;
        _Extended = s;
    }

    public string GetFirst() {
        return _Line;
    }

    public String GetSecond() {
        return _Extended;
    }
}
