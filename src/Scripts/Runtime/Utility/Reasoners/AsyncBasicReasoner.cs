/*
 * Chooses one option for a context by asking option providers, in order, for options,
 * recalculating each executable option across frames through the task processor, and picking a
 * winner. LoadDecisions fills the shared _decisions list. Think waits for that list, drops options
 * that cannot execute or are discarded, keeps only the highest rank, and then picks at random
 * among those within Tolerance of the best score. An abort is passed on to the options already
 * gathered and makes Think complete with its abort flag set.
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

namespace Fennelia.UtilityAI {
  public class AsyncBasicReasoner<T> : IAiReasoner<T>, IAiReasoner, IKnowledgeSource, IAiAbortable, IAiReasonerEvents, IAiDebugger {
    /// <summary>
    /// Fraction of one frame's time the reasoner may use for its work.
    /// </summary>
    private const float AiFrameAllowance = 0.9f;

    private readonly List<AiDecisionData> _decisions = new List<AiDecisionData>();
    private readonly IAsyncTaskProcessor _taskProcessor;
    private          Async<AiAbortPayload> _abortedAsync;

    private Stopwatch  _calculationStopwatch;
    private Type       _currentProvider;

    protected AsyncBasicReasoner(IAsyncTaskProcessor taskProcessor, IList<IAiOptionProvider<T>> optionProviders) {
      _taskProcessor      = taskProcessor;
      Providers = optionProviders;
      _calculationStopwatch   = new Stopwatch();
    }

    public bool IsEnabled { get; } = true;

    protected virtual IList<IAiOptionProvider<T>> Providers { get; }
    protected        int                          MinNumOptionsPerFrame { get; set; } = 1;

    public Action OnThinkStart              { get; set; }
    public Action OnThinkEnd                { get; set; }
    public Action OnBeforeDecisionsGathered { get; set; }
    public Action OnBeforeDecisionsRecalculated { get; set; }

    public T Context { get; set; }
    public Action<DecisionShortCircuit> OnShortCircuit { get; set; }

    protected Type  ProviderToBreakOn { get; set; }
    protected float Tolerance         { get; set; }

    /// <summary>
    /// LoadDecisions skips any provider in this set; Restart empties it.
    /// </summary>
    private HashSet<IAiOptionProvider<T>> _exhaustedProviders = new HashSet<IAiOptionProvider<T>>();

    protected IBlackboard Blackboard { get; set; }

    public void Configure(IBlackboard blackboard) {
      Blackboard = blackboard;
    }

    public virtual Async<AiThinkPayload> Think(float tolerance = 0) {
      return Think(Context, tolerance);
    }

    public virtual Async<AiThinkPayload> Think(T context, float tolerance = 0) {
      if (context == null) throw new ArgumentNullException("Context cannot be null when starting Think. Make sure it's set or pass one using overloaded Think");

      Tolerance = tolerance;

      var utilReturn = new Async<AiThinkPayload>();

      OnThinkStart.SafeInvoke();

      GatherDecisionsInternal(context).Wait(decisions => {
        PruneInvalid(decisions);

        var bestDecision = GetBestOption(decisions);

        // When a short-circuit handler is set, it receives the surviving decisions plus the
        // default pick and settles the final choice by completing the Async. ProviderToBreakOn
        // limits this to the case where the last provider LoadDecisions visited has that type;
        // when it is null, the handler runs for any provider.
        if (OnShortCircuit != null) {
          if (ProviderToBreakOn == null || ProviderToBreakOn == _currentProvider) {
            var async = new Async<AiDecisionData>();

            OnShortCircuit(new DecisionShortCircuit(decisions, async, bestDecision));
            async.Wait(decision => CompleteThink(decision, utilReturn));
            return;
          }
        }

        CompleteThink(bestDecision, utilReturn);
      });

      return utilReturn;
    }

    /// <summary>
    /// The decision is null when nothing survived pruning, which gives a payload with a null
    /// option. A pending abort is completed and cleared only after Think's own Async, which leaves
    /// the reasoner free to think again.
    /// </summary>
    private void CompleteThink(AiDecisionData decision, Async<AiThinkPayload> async) {
      async.Complete(new AiThinkPayload(decision?.Option, IsAborted));
      OnThinkEnd.SafeInvoke();

      if (IsAborted) ResetAborted();
    }

    private Async<List<AiDecisionData>> GatherDecisionsInternal(T context) {
      OnBeforeDecisionsGathered?.Invoke();
      
      var asyncToReturn = new Async<List<AiDecisionData>>();
      
      _decisions.Clear();

      _taskProcessor.ProcessPriority(LoadDecisions(context, _decisions), () => {
        // An aborted gather yields an empty list. Otherwise the shared _decisions list itself is
        // handed on, so PruneInvalid in Think removes entries from that field.
        asyncToReturn.Complete(IsAborted ? new List<AiDecisionData>(0) : _decisions);
      });

      return asyncToReturn;
    }

    /// <summary>
    /// Keeps every decision within scoreSpan of the best score. For example, scores of 0.8, 0.75
    /// and 0.6 with a span of 0.1 keep 0.8 and 0.75, because both are at least 0.7.
    /// </summary>
    private List<AiDecisionData> GetBestDecisions(List<AiDecisionData> decisions, float scoreSpan) {
      // Small addition to score span to compensate for floating point rounding issues
      scoreSpan += 0.000001f;

      var best = float.MinValue;

      for (int i = 0; i < decisions.Count; i++)
        if (decisions[i].Option.Score > best)
          best = decisions[i].Option.Score;

      var bestDecisions = new List<AiDecisionData>();

      for (int i = 0; i < decisions.Count; i++)
        if (decisions[i].Option.Score >= best - scoreSpan)
          bestDecisions.Add(decisions[i]);

      return bestDecisions;
    }

    private void PruneInvalid(List<AiDecisionData> decisions) {
      decisions.RemoveAll(x => !x.Option.CanExecute || x.Option.Score == AiUtilityScore.Discard);
    }

    private AiDecisionData GetBestOption(List<AiDecisionData> utilities) {
      if (utilities.Count == 0) return null;

      // Rank is filtered before score, so a lower-ranked option never wins even when its score is
      // higher.
      var highestRankedOptions = GetHighestRanked(utilities);

      if (highestRankedOptions.Count == 0) return null;

      var bestOptions = GetBestDecisions(highestRankedOptions, Tolerance);
      // Ties within the tolerance are broken at random. The candidate list includes the
      // best-scoring decision, since that decision lies within its own span.
      return bestOptions[Utilities.Random.Range(0, bestOptions.Count)];
    }

    private List<AiDecisionData> GetHighestRanked(List<AiDecisionData> decisions) {
      var highestRank = decisions.Max(g => g.Option.Rank);
      return decisions.Where(d => d.Option.Rank == highestRank).ToList();
    }
    
    private bool IsAborted => _abortedAsync != null;

    public Async<AiAbortPayload> Abort(AbortMode mode = AbortMode.Graceful) {
      if (IsAborted) return _abortedAsync;
      // Options already gathered are told to abort before the flag is set, so their own
      // calculation loops stop as well.
      AbortChildren();
      _abortedAsync = new Async<AiAbortPayload>();
      return _abortedAsync;
    }

    private void AbortChildren() {
      foreach (var d in _decisions) d.Option.Abort(AbortMode.Graceful);
    }

    private void ResetAborted() {
      _abortedAsync.Complete(new AiAbortPayload(true));
      _abortedAsync = null;
    }

    private IEnumerator LoadDecisions(T context, IList<AiDecisionData> calculatedDecisions) {
      _calculationStopwatch.Restart();

      // Providers are tried in order. The first one that yields any option whose score is not
      // Discard ends the loop; otherwise its decisions are cleared and the next provider acts as a
      // fallback.
      foreach (var provider in Providers.Where(p => !IsExhausted(p))) {
        // Set before the abort check, so Think sees the type of the last provider visited.
        _currentProvider = provider.GetType();

        if (IsAborted) break;

        var getOptions = provider.GetOptions(context);

        while (!getOptions.IsCompleted) yield return null;
        OnBeforeDecisionsRecalculated.SafeInvoke();
        
        var calculations = new List<Async>();
        int calculationCount = 0;
        var frameBudgetInMillis = GetFrameBudgetInMillis();

        foreach (IAiOption<IDecisionInput> option in getOptions.Result) {
          if(IsAborted) {
            // Aborting part-way through stops every option gathered so far, including those from
            // earlier providers' passes still in the list, before leaving.
            foreach(var aiDecisionData in calculatedDecisions) aiDecisionData.Option.Abort(AbortMode.Graceful);
            yield break;
          }
          
          if (option.CanExecute) {
            calculatedDecisions.Add(new AiDecisionData(option));
        
            // Calculations are only started here and are awaited together below, so several
            // options can calculate over the same frames.
            var recalc = option.RecalculateAsync();
            calculations.Add(recalc);
            calculationCount++;
  
            // Yields a frame only after at least MinNumOptionsPerFrame options have started and
            // the frame budget is spent.
            if (calculationCount >= MinNumOptionsPerFrame) {
              if (_calculationStopwatch.ElapsedMilliseconds >= frameBudgetInMillis) {
                yield return null;
                _calculationStopwatch.Restart();
                frameBudgetInMillis = GetFrameBudgetInMillis();
                calculationCount = 0;
              }
            }
          }
        }

        while (!IsCompleted(calculations)) {
          if (IsAborted) yield break;

          yield return null;
        }

        if (calculatedDecisions.Any(d => d.Option.Score != AiUtilityScore.Discard))
          break;

        calculatedDecisions.Clear();
      }
    }

    private bool IsExhausted(IAiOptionProvider<T> provider) {
      return _exhaustedProviders.Contains(provider);
    }

    private bool IsAllExhausted() {
      return _exhaustedProviders.Count() == Providers.Count();
    }

    private void Exhaust(IAiOptionProvider<T> provider) {
      _exhaustedProviders.Add(provider);
    }

    /// <summary>
    /// Makes every provider eligible again for the next LoadDecisions.
    /// </summary>
    public void Restart() {
      _exhaustedProviders.Clear();
    }

    private bool IsCompleted(IEnumerable<Async> asyncs) {
      return asyncs.All(c => c.IsCompleted);
    }

    /// <summary>
    /// Budget in milliseconds. It uses the target frame rate unless vsync is on or no target is
    /// set, in which case it uses the rounded screen refresh rate divided by the vsync count, with
    /// integer division. For example, a target of 60 gives 1/60 × 1000 × 0.9 = 15 ms, and a 144 Hz
    /// screen with vSyncCount 2 gives 72 frames per second and 12.5 ms.
    /// </summary>
    public static float GetFrameBudgetInMillis() {
      int target = Application.targetFrameRate;

      if (QualitySettings.vSyncCount > 0 || target <= 0)
        target = (int)Math.Round(Screen.currentResolution.refreshRateRatio.value) / Math.Max(QualitySettings.vSyncCount, 1);
      
      return 1.0f / target * 1000.0f * AiFrameAllowance;
    }
  }
}
