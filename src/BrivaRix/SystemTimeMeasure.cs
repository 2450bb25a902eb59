/*
 * Times a list of items of type T that are run through a caller-supplied action, and tracks how
 * often that run happens. PerformAction times the action on each item and adds the elapsed
 * nanoseconds into a per-item total. When the Debug:Timing setting is on, every 600th run prints
 * per-item averages and then zeroes the totals. A short queue of recent run timestamps feeds
 * UpdatesPerSecond.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using BrivaRix.Systems;
using Microsoft.Extensions.Configuration;

namespace BrivaRix;

#nullable disable

using ProfileTup = System.ValueTuple<double, string>;

public class SystemTimeMeasure<T>
{
    /// <summary>
    /// systems and times are parallel lists: times[i] is the accumulated nanoseconds for
    /// systems[i], and Add appends to both together.
    /// </summary>
    private List<T> systems;
    private List<double> times;

    private string name;
    /// <summary>
    /// Number of PerformAction calls since the last Reset; StatEntry divides the totals by it to
    /// get an average per call.
    /// </summary>
    private long reps;
    private WorldProvider wp;
    /// <summary>
    /// Holds at most updateRateContextWindow timestamps, the newest at the tail and the oldest at
    /// the head.
    /// </summary>
    private Queue<DateTime> updateTimes;

    private int updateRateContextWindow;

    public SystemTimeMeasure(WorldProvider wp, string name, int updateRateContextWindow = 5)
    {
        this.wp = wp;
        this.name = name;
        systems = new List<T>();
        times = new List<double>();
        reps = 0;
        this.updateRateContextWindow = updateRateContextWindow;
        updateTimes = new Queue<DateTime>();
    }

    public void Add(T t)
    {
        systems.Add(t);
        times.Add(0);
    }

    public void Reset()
    {
        for (int i = 0; i < times.Count; i++)
        {
            times[i] = 0;
        }

        reps = 0;
    }

    public void PerformAction(Action<T> action)
    {
        for (int i = 0; i < systems.Count; i++)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            action(systems[i]);
            sw.Stop();
            // Nanoseconds accumulate across calls; they are turned into per-call microsecond
            // averages only when printing.
            times[i] += sw.Elapsed.TotalNanoseconds;
        }

        reps += 1;

        // The check runs after reps is incremented, so the print happens on calls 600, 1200 and so
        // on, and Reset then restarts the averaging window.
        if (reps % 600 == 0 && wp.Config.GetValue<bool>("Debug:Timing"))
        {
            PrintStatistics();
            Reset();
        }

        updateTimes.Enqueue(DateTime.Now);
        // Trims the queue from the head so only the newest timestamps stay in the window.
        while (updateTimes.Count > updateRateContextWindow)
        {
            updateTimes.Dequeue();
        }
    }

    /// <summary>
    /// Divides the number of intervals by the span of the window. For example, 5 timestamps
    /// spanning 0.1 s give 4 / 0.1 = 40. The result is truncated to an int, and fewer than two
    /// timestamps give 0.
    /// </summary>
    public int UpdatesPerSecond()
    {
        if (updateTimes.Count <= 1)
        {
            return 0;
        }

        var diff = updateTimes.Last() - updateTimes.Peek();
        double diffS = diff.TotalSeconds;
        double ups = (updateTimes.Count - 1) / diffS;
        return (int) ups;
    }

    private void StatEntry(StringBuilder sb, string title, double value)
    {
        int totalWidth = 25;
        int extra = Math.Max(0, totalWidth - title.Length);
        sb.Append(title);
        sb.Append(":");
        sb.RepeatAppend(" ", extra);
        // Turns total nanoseconds into an average in microseconds per call, printed in an
        // 8-character field with two decimals.
        sb.Append(String.Format("{0,8:F2}",value / reps / 1000));
        sb.Append("µs\n");
    }

    public void PrintStatistics()
    {
        List<ProfileTup> s = new List<ProfileTup>();
        for (int i = 0; i < systems.Count; i++)
        {
            s.Add((times[i], systems[i].GetType().Name));
        }

        // Tuples sort by time first, then by name, so sorting and then reversing lists the slowest
        // items first.
        s.Sort();
        s.Reverse();
        StringBuilder sb = new StringBuilder();
        sb.Append("======= ").Append(name).Append("-Systems Timing =======");
        // Records the header's length so the closing row of '=' is just as wide.
        int begin = sb.Length;
        sb.Append("\n");
        double total = 0;
        foreach (ProfileTup p in s)
        {
            total += p.Item1;
        }

        StatEntry(sb, "Total", total);
        foreach (ProfileTup p in s)
        {
            string friendlyName = p.Item2;
            StatEntry(sb,friendlyName, p.Item1);
        }
        sb.RepeatAppend("=", begin);
        Console.WriteLine(sb.ToString());
    }
    
}

/// <summary>
/// Appends str amt times; an amt of zero or less appends nothing.
/// </summary>
static class SBExtenxion {
    public static void RepeatAppend(this StringBuilder sb, string str, int amt) {
        for (int i = 0; i < amt; i++) {
            sb.Append(str);
        }
    }
}
