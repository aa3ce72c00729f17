// Stands in for FluffyUnderware.DevTools, the helper library shipped with Curvy: TimeMeasure (a stopwatch keeping
// its last timings), DTUtility.RandomSign and the Inspector attributes [Positive], [Min] and [Section].
// Min lives here only: UnityEngine defines no MinAttribute in this stand-in, so `[Min]` stays unambiguous in files
// that import both namespaces.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace FluffyUnderware.DevTools
{
    /// <summary>Times a piece of work between Start() and Stop(), keeping the last `size` timings.</summary>
    public class TimeMeasure
    {
        readonly int size;
        /// <summary>
        /// This stub keeps the last timings but has no member to read them, while the DevTools
        /// class reports them, such as the last and the average time.
        /// </summary>
        readonly Queue<long> timings = new Queue<long>();
        readonly Stopwatch watch = new Stopwatch();

        public TimeMeasure(int size)
        {
            this.size = Math.Max(1, size);
        }

        public void Start()
        {
            watch.Restart();
        }

        public void Stop()
        {
            watch.Stop();
            timings.Enqueue(watch.ElapsedTicks);
            while (timings.Count > size)
                timings.Dequeue();
        }
    }

    public static class DTUtility
    {
        /// <summary>-1 or 1 at random, from Unity's random generator (so a seeded run repeats).</summary>
        public static int RandomSign()
        {
            return UnityEngine.Random.value < 0.5f ? -1 : 1;
        }
    }

    /// <summary>Inspector hint: the value must be positive.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class PositiveAttribute : Attribute
    {
    }

    /// <summary>Inspector hint: the value may not go below `MinValue`.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class MinAttribute : Attribute
    {
        public readonly float MinValue;

        public MinAttribute(float minValue)
        {
            MinValue = minValue;
        }
    }

    /// <summary>Inspector hint: starts a titled group of fields.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SectionAttribute : Attribute
    {
        public readonly string Title;

        public SectionAttribute(string title)
        {
            Title = title;
        }
    }
}
