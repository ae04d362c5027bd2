/*
 * Writes trace output to the console and colours each line by its event type. Both TraceEvent
 * overloads and WriteLine go through Log, which drops events more verbose than the configured
 * level, picks a colour and writes while holding a lock. Write goes through Echo instead, with no
 * filter or colour. Every instance shares one static lock, so lines written at the same time never
 * mix their colours.
 */
using System;
using System.Diagnostics;

/// <summary>
/// A trace listener that writes to the console.
/// </summary>
sealed class ConsoleTraceListener : TraceListener
{
    /// <summary>
    /// Creates the instance.
    /// </summary>
    /// <param name="level">
    /// The maximum event type level that this instance writes.
    /// </param>
    /// <param name="alt">
    /// Determines if the time stamp is written in front of each message.
    /// </param>
    public ConsoleTraceListener(TraceEventType level = TraceEventType.Verbose, bool alt = false)
    {
        _level = level;
        _alt = alt;
    }

    private readonly bool _alt;
    /// <summary>
    /// Log compares this numerically. Critical is 1, Error 2, Warning 4, Information 8 and Verbose
    /// 16, so a level of Warning keeps the first three and drops Information (8 &gt; 4) and
    /// Verbose.
    /// </summary>
    private readonly TraceEventType _level;

    /// <summary>
    /// This is static because the console and its colours belong to the whole process, so every
    /// instance has to take the same lock.
    /// </summary>
    private static readonly object _Sync = new object();

    /// <summary>
    /// Log looks up each type here, so any other type must be dropped by the level filter before
    /// the lookup. With the default Verbose level, activity types are dropped because their values
    /// are larger.
    /// </summary>
    private static readonly System.Collections.Generic.IDictionary<TraceEventType, ConsoleColor> _ColorByEvent =
        new System.Collections.Generic.Dictionary<TraceEventType, ConsoleColor>()
        {
            { TraceEventType.Critical, ConsoleColor.Magenta },
            { TraceEventType.Error, ConsoleColor.Red },
            { TraceEventType.Warning, ConsoleColor.Yellow },
            { TraceEventType.Information, ConsoleColor.White },
            { TraceEventType.Verbose, ConsoleColor.Gray }
        };

    /// <inheritdoc/>
    public override bool IsThreadSafe
    {
        get { return true; }
    }

    /// <inheritdoc/>
    public override void TraceEvent(TraceEventCache cache, string src, TraceEventType type, int i, string message)
    {
        var localTime = cache.DateTime.ToLocalTime();

        Log(localTime, type, message);
    }

    /// <inheritdoc/>
    public override void TraceEvent(TraceEventCache cache, string src, TraceEventType type, int i, string message, params object[] values)
    {
        // The message is formatted with the invariant culture before Log checks the level, so the
        // work is done even for events that get dropped.
        var formatted = string.Format(System.Globalization.CultureInfo.InvariantCulture, message, values);

        var localTime = cache.DateTime.ToLocalTime();

        Log(localTime, type, formatted);
    }

    /// <inheritdoc/>
    public override void Write(string message)
    {
        // This writes raw text with no newline, level check, time stamp or colour.
        Echo(message);
    }

    /// <inheritdoc/>
    public override void WriteLine(string message)
    {
        // A line with no event type is treated as Verbose and stamped with the current local time.
        Log(DateTime.Now, TraceEventType.Verbose, message);
    }

    private void Echo(string message)
    {
        lock (_Sync)
        {
            Console.Write(message);
        }
    }

    private void Log(DateTime time, TraceEventType type, string message)
    {
        if (type > _level)
        {
            return;
        }

        var color = _ColorByEvent[type];

        lock (_Sync)
        {
            var foreground = Console.ForegroundColor;
            var background = Console.BackgroundColor;

            try
            {
                if (_alt)
                {
                    Console.BackgroundColor = color;
                    Console.ForegroundColor = ConsoleColor.Black;
                    // The time is written as hours, minutes, seconds and milliseconds in the event
                    // colour, for example " 14:03:07.250 ".
                    Console.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, " {0:HH:mm:ss.fff} ", time));

                    Console.BackgroundColor = ConsoleColor.Black;
                    Console.Write(" ");
                }

                Console.BackgroundColor = ConsoleColor.Black;
                Console.ForegroundColor = color;
                Console.WriteLine(message);
            }
            finally
            {
                // This runs even if a write throws, so the console's previous colours always come
                // back.
                Console.ForegroundColor = foreground;
                Console.BackgroundColor = background;
            }
        }
    }
}
