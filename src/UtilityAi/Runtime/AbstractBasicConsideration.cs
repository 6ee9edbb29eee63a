/*
 * Scores a utility-AI consideration by running a calculation function on data built by the
 * subclass's CreateData, then copying the result's score, multiplier, rank and indifference flag
 * into public properties. Calculate runs the synchronous function. CalculateAsync hands the
 * asynchronous function to the injected task processor when one is set, and otherwise falls back
 * to Calculate. Configure stores a blackboard for subclasses to read.
 */
using Fennelia.UtilityAI.Blackboard;
using Fennelia.Utilities;
using System;
using System.Collections;
using Zenject;

namespace Fennelia.UtilityAI
{
    /// <summary>
    /// Basic abstract implementation of the IAiConsideration interface.
    /// Scores are produced by a synchronous or an asynchronous calculation function.
    /// </summary>
    /// <typeparam name="T">data passed to the calculation functions</typeparam>
    public abstract class AbstractBasicConsideration<T> : IAiConsideration, IKnowledgeSource
    {
        /// <summary>
        /// Used only by CalculateAsync, and only when AsyncCalculationFunc is set.
        /// </summary>
        [Inject]
        private readonly IAsyncTaskProcessor _taskProcessor = null;

        private Func<T, UtilityCalculation> _calculation;
        private Func<T, Action<UtilityCalculation>, IEnumerator> _asyncCalculation;

        protected IBlackboard Blackboard { get; set; }

        protected abstract T CreateData();

        public virtual string DebugName
        {
            // Removes every occurrence, so "DistanceConsideration" becomes "Distance"; the setter
            // ignores assigned values.
            get => GetType().Name.Replace("Consideration", string.Empty);
            set { }
        }

        /// <summary>
        /// Stays Discard until a calculation writes a result.
        /// </summary>
        public virtual float BaseScore { get; protected set; } = AiUtilityScore.Discard;
        public virtual int SuggestedRank { get; protected set; } = AiUtilityRank.Medium;
        public virtual float Multiplier { get; protected set; } = AiUtilityMultiplier.Default;
        public bool IsIndifferent { get; protected set; } = false;
        public bool IsEnabled { get; } = true;

        private UtilityCalculation DefaultCalculation(T a) => UtilityCalculation.Indifferent;
        /// <summary>
        /// Falls back to an indifferent result, so Calculate never invokes a null delegate, even
        /// after null is assigned.
        /// </summary>
        public Func<T, UtilityCalculation> CalculationFunc { private get => _calculation ?? DefaultCalculation; set => _calculation = value; }
        public Func<T, Action<UtilityCalculation>, IEnumerator> AsyncCalculationFunc { private get => _asyncCalculation; set => _asyncCalculation = value; }

        public AbstractBasicConsideration(Func<T, UtilityCalculation> func = null)
        {
            // A null argument keeps the default indifferent calculation.
            if (func != null) CalculationFunc = func;
        }

        public AbstractBasicConsideration(Func<T, Action<UtilityCalculation>, IEnumerator> func)
        {
            AsyncCalculationFunc = func;
        }

        public virtual void Calculate()
        {
            var result = CalculationFunc(CreateData());
            BaseScore = result.Score;
            Multiplier = result.Multiplier;
            SuggestedRank = result.Rank;
            IsIndifferent = result.IsIndifferent;
        }

        public virtual Async CalculateAsync()
        {
            var processed = new Async();

            if (AsyncCalculationFunc != null)
            {
                // The coroutine reports its result through the callback, which updates the scores;
                // the returned Async completes only when the processor invokes the completion
                // action.
                _taskProcessor.Process(AsyncCalculationFunc(CreateData(), result =>
                {
                    BaseScore = result.Score;
                    Multiplier = result.Multiplier;
                    SuggestedRank = result.Rank;
                    IsIndifferent = result.IsIndifferent;
                }), () => processed.Complete());
            }
            else
            {
                // The Async is already complete when returned, so callers need no special case for
                // synchronous scoring.
                Calculate();
                processed.Complete();
            }

            return processed;
        }

        public IEnumerator CalculateAsyncInternal()
        {
            // Scores synchronously, then yields once before the enumerator ends.
            Calculate();
            yield return null;
        }

        public void Configure(IBlackboard blackboard)
        {
            this.Blackboard = blackboard;
        }
    }
}
