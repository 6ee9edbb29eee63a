/*
 * Scores one AI option from its list of considerations, and can spread that work across frames
 * through the injected task processor. Each recalculation first empties Considerations and lets
 * the subclass refill them in InitConsiderations. It then calculates them in order and stops at
 * the first one that rules the option out. Score and Rank read the calculated considerations, so
 * they are only meaningful once Recalculate returns or the Async from RecalculateAsync completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Fennelia.Utilities;
using Fennelia.Utilities.Collections;
using Fennelia.UtilityAI.Blackboard;
using UnityEngine;
using Zenject;

namespace Fennelia.UtilityAI {
  public abstract class AbstractWeightedAiOption<T> : IAiOption<T>, IDisposable, IAiAbortable, IKnowledgeSource where T : class, IDecisionInput {
    private Stopwatch _calculationStopwatch = new Stopwatch();
    [Inject] private IAsyncTaskProcessor _taskProcessor;
    /// <summary>
    /// Non-null while an abort is pending. CalculateAsync completes it with a payload of true and
    /// clears it when its run ends, so the caller of Abort learns when the work has stopped.
    /// </summary>
    private Async<AiAbortPayload> _abortedAsync;

    public abstract Async Execute();
    protected abstract void InitConsiderations();
    public abstract IAiConsideration Consider(string                description, Func<T, UtilityCalculation> func = null);
    public abstract IAiConsideration ConsiderAsync(string                description, Func<T, Action<UtilityCalculation>, IEnumerator> func = null);
    
    public Action<IAiConsideration> OnConsiderationCalculated { get; set; }

    public bool IsEnabled { get; } = true;
    protected OptionCalculationMode Mode => OptionCalculationMode.Lazy;
    public List<IAiConsideration> Considerations { get; set; } = new List<IAiConsideration>();

    protected IBlackboard Blackboard {
      get;
      private set;
    }

    /// <summary>
    /// Highest SuggestedRank among the considerations that are not indifferent, starting from
    /// AiUtilityRank.Init. If every consideration is indifferent, the rank stays at Init.
    /// </summary>
    public virtual int Rank {
      get {
        var highestRank = AiUtilityRank.Init;

        foreach (var consideration in Considerations)
          if (!consideration.IsIndifferent && consideration.SuggestedRank > highestRank)
            highestRank = consideration.SuggestedRank;

        return highestRank;
      }
    }

    public virtual bool CanExecute => true;
    /// <summary>
    /// This has no setter and no initialiser, so unless a subclass overrides it, it is 0 and the
    /// frame-budget check in CalculateAsync runs after every consideration.
    /// </summary>
    protected virtual float MinConsiderationsPerFrame { get; }

    public virtual float Score {
      get {
        var containsValidConsideration = false;
        var containsImpossibleConsiderations = false;
        var considerationsToUse = new List<IAiConsideration>(Considerations.Count);

        // Only considerations that are not indifferent count. Once one has a Discard base score or
        // a zero multiplier, the list stops growing, because the result will be 0 anyway.
        foreach (var c in Considerations)
          if (!c.IsIndifferent) {
            containsValidConsideration = true;

            if (!containsImpossibleConsiderations)
              if (c.BaseScore == AiUtilityScore.Discard || c.Multiplier == 0)
                containsImpossibleConsiderations = true;
              else
                considerationsToUse.Add(c);
          }

        // Returns 0 both when every consideration is indifferent and when one rules the option
        // out; only the first case logs a warning.
        if (!containsValidConsideration) {
          UnityEngine.Debug.LogWarning("No valid scores from any consideration to use when calculating end score for option");
          return 0f;
        }

        if (containsImpossibleConsiderations) return 0f;

        // Each base score is compensated for the number of considerations in use before the scores
        // are multiplied, and the multipliers are applied afterwards. For example, multipliers of
        // 2 and 0.5 cancel out, leaving just the compensated product.
        var product = considerationsToUse.Product(c => ((AiUtilityScore)c.BaseScore).Compensate(considerationsToUse.Count()));

        foreach (var c in considerationsToUse) product *= c.Multiplier;

        return product;
      }
    }

    /// <summary>
    /// The same test Score uses to return 0. Once it is true, no later consideration can change the
    /// outcome, so calculating them would be wasted.
    /// </summary>
    protected virtual bool BreakEarly(IAiConsideration consideration) {
      return Mode                == OptionCalculationMode.Lazy     && !consideration.IsIndifferent
          && (consideration.Multiplier == 0 || consideration.BaseScore == AiUtilityScore.Discard);
    }

    public void Configure(IBlackboard blackboard) {
      Blackboard = blackboard;
    }

    public virtual void Recalculate() {
      ConfigureConsiderations();

      foreach (var c in Considerations) {
        c.Calculate();

        if (BreakEarly(c)) break;
      }
    }
    
    public virtual Async RecalculateAsync() {
      ConfigureConsiderations();
    
      var allConsiderationsComplete = new Async();
      // The returned Async completes from the processor's callback once CalculateAsync has run to
      // its end, whether by finishing the list, breaking early or being aborted.
      _taskProcessor.ProcessPriority(CalculateAsync(Considerations), () => allConsiderationsComplete.Complete());
      return allConsiderationsComplete;
    }

    /// <summary>
    /// Clearing first stops considerations from an earlier recalculation piling up, because
    /// InitConsiderations adds new ones on every call.
    /// </summary>
    private void ConfigureConsiderations() {
      Considerations.Clear();
      InitConsiderations();
    }

    private IEnumerator CalculateAsync(List<IAiConsideration> considerations) {
      // Completes and clears any abort requested before this run started, so that abort does not
      // stop this run.
      ResetAborted();
      int considerationCalculationCount = 0;
      var frameBudgetInMillis = AsyncBasicReasoner<T>.GetFrameBudgetInMillis();
      _calculationStopwatch.Restart();

      foreach (IAiConsideration c in considerations) {
        if (!IsAborted) {
          var clearance = c.CalculateAsync();

          while (!clearance.IsCompleted) yield return null;

          considerationCalculationCount++;

          // Breaking here skips OnConsiderationCalculated for the consideration that ruled the
          // option out.
          if (BreakEarly(c)) break;
          OnConsiderationCalculated?.Invoke(c);

          // After at least MinConsiderationsPerFrame calculations, if the frame budget is spent,
          // wait one frame and then start a fresh budget and count.
          if (considerationCalculationCount >= MinConsiderationsPerFrame) {
            if (_calculationStopwatch.ElapsedMilliseconds >= frameBudgetInMillis) {
              yield return null;

              _calculationStopwatch.Restart();
              frameBudgetInMillis           = AsyncBasicReasoner<T>.GetFrameBudgetInMillis();
              considerationCalculationCount = 0;
            }
          }
        }
        else {
          break;
        }
      }

      ResetAborted();
    }

    public virtual void Dispose() { }

    private bool IsAborted => _abortedAsync != null;

    private void ResetAborted() {
      _abortedAsync?.Complete(new AiAbortPayload(true));
      _abortedAsync = null;
    }

    /// <summary>
    /// Repeated calls while an abort is pending return the same Async instead of creating another.
    /// </summary>
    public Async<AiAbortPayload> Abort(AbortMode mode = AbortMode.Graceful) {
      if (IsAborted) return _abortedAsync;
      _abortedAsync = new Async<AiAbortPayload>();
      return _abortedAsync;
    }
  }
}
