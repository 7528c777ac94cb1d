/*
 * Fed progress through Update and cleared by Reset; ETA and ETR are paired with an ETAIsAvailable
 * flag.
 */
using System;

namespace Progression.Extras
{
    public interface IETACalculator
    {
        void Reset();
        void Update(float progress);
        
        bool ETAIsAvailable { get; }
        DateTime ETA { get; }
        TimeSpan ETR { get; }
    }
}
