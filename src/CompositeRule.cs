/*
 * Runs a list of frame rules as one rule. Begin passes the placement to each rule. CheckFrame and
 * GetFinalResult ask the rules in insertion order and return the first failure, or success when
 * none fails or the list is empty. Every pass walks an array copied under the list's lock, so
 * rules added or removed through GetRules during a pass take effect only on the next pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Combines several rules; the first failing rule decides the result.
/// </summary>
internal sealed class CompositeRule : IFrameRule
{
    private readonly RuleList rules = new RuleList();

    public CompositeRule()
    {
    }

    public CompositeRule(IEnumerable<IFrameRule> items)
    {
        foreach (var item in items)
            rules.Add(item);
    }

    /// <summary>
    /// Returns the live list, not a copy, so callers can add rules later; adding a null rule
    /// through it throws.
    /// </summary>
    public ICollection<IFrameRule> GetRules()
    {
        return rules;
    }

    public void Begin(Placement placement)
    {
        foreach (var rule in rules.Snapshot())
            rule.Begin(placement);
    }

    public ExerciseResult CheckFrame(TrackingSession session)
    {
        foreach (var rule in rules.Snapshot())
        {
            var result = rule.CheckFrame(session);
            // Rules after the first failing one are not asked about this frame.
            if (result.IsFailure())
                return result;
        }
        return ExerciseResult.Success;
    }

    public ExerciseResult GetFinalResult()
    {
        foreach (var rule in rules.Snapshot())
        {
            var result = rule.GetFinalResult();
            if (result.IsFailure())
                return result;
        }
        return ExerciseResult.Success;
    }

    private sealed class RuleList : SynchronizedCollection<IFrameRule>
    {
        public IFrameRule[] Snapshot()
        {
            lock (SyncRoot)
            {
                return this.ToArray();
            }
        }

        protected override void InsertItem(int index, IFrameRule item)
        {
            if (item == null)
                throw new ArgumentNullException(StringTable.Resolve(1922772834));
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, IFrameRule item)
        {
            if (item == null)
                throw new ArgumentNullException(StringTable.Resolve(1922772823));
            base.SetItem(index, item);
        }
    }
}
