/*
 * Option contract: considerations added through Consider or ConsiderAsync, Rank and Score, sync
 * and async Recalculate, CanExecute-gated Execute, plus abort and disposal. T is covariant, so an
 * option over a derived input fits IAiOption<IDecisionInput>.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fennelia.Utilities;

namespace Fennelia.UtilityAI
{
	public interface IAiOption<out T> : IDisposable, IAiAbortable where T: IDecisionInput
	{
		List<IAiConsideration> Considerations { get; set; }
		
		public int Rank { get; }
		public float Score { get; }

		bool CanExecute { get; }

		Async Execute();
		Async RecalculateAsync();
		void Recalculate();
		
		IAiConsideration Consider(string description, Func<T, UtilityCalculation> func = null);
		IAiConsideration ConsiderAsync(string description, Func<T, Action<UtilityCalculation>, IEnumerator> func = null);
	}
}
