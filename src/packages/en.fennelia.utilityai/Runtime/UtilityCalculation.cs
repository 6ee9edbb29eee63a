/*
 * Holds one utility result: a score, a multiplier, a rank and an indifferent flag. Each setter
 * checks Immutable and throws InvalidOperationException when it is true, so the shared presets
 * below stay fixed once built.
 */
using System;
using Fennelia.Utilities;

namespace Fennelia.UtilityAI
{
	public class UtilityCalculation
	{
		/// <summary>
		/// These presets are single shared instances. Because they are built immutable, any attempt
		/// to change one throws instead of altering it for every holder.
		/// </summary>
		public static readonly UtilityCalculation Indifferent = new UtilityCalculation(AiUtilityScore.Default, AiUtilityMultiplier.Default, AiUtilityRank.Init, immutable: true, indifferent:true);
		public static readonly UtilityCalculation PriorityScripted = new UtilityCalculation(AiUtilityScore.Always, AiUtilityMultiplier.OptIn, AiUtilityRank.Scripted, immutable: true);
		public static readonly UtilityCalculation ThrowAway = new UtilityCalculation(AiUtilityScore.Discard, AiUtilityMultiplier.OptOut, AiUtilityRank.Init, immutable: true);


		private float _score;
		private float _multiplier;
		private int _rank;
		private bool _indifferent;

		/// <summary>
		/// Get-only, so it can be set only in the constructor and never changes afterward.
		/// </summary>
		public bool Immutable { get; }

		public float Score
		{
			get => this._score;
			set
			{
				if (Immutable)
				{
					throw new InvalidOperationException("Utility calculation set as immutable but a modification of Score was attempted");
				}
				this._score = value;
			}
		}

		public float Multiplier
		{
			get => this._multiplier;
			set
			{
				if (Immutable)
				{
					throw new InvalidOperationException("Utility calculation set as immutable but a modification of Multiplier was attempted");
				}
				this._multiplier = value;
			}
		}

		public int Rank
		{
			get => this._rank;
			set
			{
				if (Immutable)
				{
					throw new InvalidOperationException("Utility calculation set as immutable but a modification of Rank was attempted");
				}
				this._rank = value;
			}
		}

		public bool IsIndifferent
		{
			get => _indifferent;
			set
			{
				if (Immutable)
				{
					throw new InvalidOperationException("Utility calculation set as immutable but a modification of Rank was attempted");
				}
				_indifferent = value;
			}
		}

		/// <summary>
		/// Immutable is assigned last because each setter above checks it. Assigning it first would
		/// make building an immutable instance throw at the first setter.
		/// </summary>
		public UtilityCalculation(AiUtilityScore score, float multiplier = AiUtilityMultiplier.Default, int rank = AiUtilityRank.Medium, bool immutable = false, bool indifferent = false)
		{
			Score = score;
			Multiplier = multiplier;
			Rank = rank;
			IsIndifferent = indifferent;
			Immutable = immutable;
		}
	}
}
