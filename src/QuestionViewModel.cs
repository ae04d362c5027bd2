/*
 * Wraps one MadrsQuestion for display. The title is the enum's display name, the text comes from a
 * delegate that is invoked on every read, and the answers are the scored labels given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using Gallabex.Questionnaire;

sealed class QuestionViewModel
{
    private readonly MadrsQuestion _q;

    private readonly Func<string> _f;

    private readonly ScoredLabel[] _a;

    internal QuestionViewModel(MadrsQuestion q, Func<string> f, params ScoredLabel[] a)
    {
        _q = q;

        _f = f;

        _a = a;
    }

    public MadrsQuestion GetQuestion()
    {
        MadrsQuestion result = _q;
        return result;
    }

    public string Title
    {
        get
        {
            String result = EnumHelper.GetEnumDisplayName(_q, null);
            return result;
        }
    }

    public string Text
    {
        get
        {
            // The delegate runs on each access, so the returned text can differ between reads and
            // is never cached here.
            String result = _f();
            return result;
        }
    }

    public IReadOnlyList<ScoredLabel> Answers
    {
        get
        {
            // The array given at construction is returned as is, behind the read-only interface.
            ScoredLabel[] result = _a;
            return result;
        }
    }
}
