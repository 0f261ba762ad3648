/*
 * Parameters over a date range, and SplitParameter, which cuts From..To (both days included) into
 * consecutive pieces of at most span each, in order; From after To gives none.
 */
using System;
using System.Collections.Generic;

namespace XmlMapperFatturePaAbstractProgram
{
    public interface ISplittable<T>
    {
        DateTime From { get; }
        DateTime To { get; }
    }

    public static class SplittableExtensions
    {
        public static IEnumerable<TResult> SplitParameter<T, TResult>(this T main, TimeSpan span, Func<T, DateTime, DateTime, TResult> create) where T : ISplittable<T>
        {
            for (var from = main.From; from <= main.To; from += span)
            {
                var to = from + span - TimeSpan.FromTicks(1);
                yield return create(main, from, to < main.To ? to : main.To);
            }
        }
    }
}
