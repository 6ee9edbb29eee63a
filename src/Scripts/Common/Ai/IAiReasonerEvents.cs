/*
 * Declares four settable parameterless callbacks; assigning one replaces any handler unless
 * callers combine delegates with +=.
 */
namespace SongsOfConquest.Common.Ai
{
    using System;

    public interface IAiReasonerEvents
    {
        Action OnThinkStart { get; set; }
        Action OnThinkEnd { get; set; }

        Action OnBeforeDecisionsGathered { get; set; }
        Action OnBeforeDecisionsRecalculated { get; set; }
    }
}
