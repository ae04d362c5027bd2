/*
 * Presents a MadrsScores total for display, together with the index of the result band it falls
 * in, the band boundaries as chart ticks, and the band labels taken from
 * MadrsItems.ResultIntervals.
 */
using System.Collections.Generic;
using System.Linq;
using Gallabex.Questionnaire;

internal sealed class ScoreSummary : ObservableObject
{
	private readonly MadrsScores _scores;
	private readonly IReadOnlyList<string> _resultDescriptions;
	/// <summary>
	/// Five ticks: the first band's lower bound followed by the upper bounds of the first four
	/// bands.
	/// </summary>
	private readonly IReadOnlyList<int> _scoreTicks = new[]
	{
		MadrsItems.ResultIntervals[0].GetLowerBound(),
		MadrsItems.ResultIntervals[0].GetUpperBound(),
		MadrsItems.ResultIntervals[1].GetUpperBound(),
		MadrsItems.ResultIntervals[2].GetUpperBound(),
		MadrsItems.ResultIntervals[3].GetUpperBound()
	};

	public ScoreSummary(MadrsScores scores)
	{
		_scores = scores;
		_resultDescriptions = MadrsItems.ResultIntervals.Select(band => band.GetLabel()).ToArray();
	}

	public int Score => _scores.Total.Value;

	public int ResultIndex
	{
		get
		{
			int i = 0;
			// Walks the bands upward until it finds one whose upper bound is at least the score,
			// so a score equal to a band's upper bound stays in that band.
			while (Score > MadrsItems.ResultIntervals[i].GetUpperBound())
			{
				i++;
			}

			return i;
		}
	}

	public IReadOnlyList<int> ScoreTicks
	{
		get
		{
			return _scoreTicks;
		}
	}

	public IReadOnlyList<string> ResultDescriptions
	{
		get
		{
			return _resultDescriptions;
		}
	}
}
