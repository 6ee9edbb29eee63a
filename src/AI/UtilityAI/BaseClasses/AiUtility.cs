/*
 * Defines named constant tiers: float multipliers grouped around Default 1, with OptOut 0 and
 * OptIn 1000, and integer ranks spaced by ten.
 */
using UnityEngine;
using Fennelia.UtilityAI.Blackboard; 

namespace Fennelia.UtilityAI
{
	public static class AiUtilityMultiplier
	{
		// Simplates
		public const float Default = 1;
		public const float OptOut = 0;

		// Float tolerance
		public const float VeryMuchLower = 0.1f;
		public const float MuchLower = 0.25f;
		/// <summary>
		/// Each lower tier and its matching higher tier sum to 2, for example 0.25 and 1.75.
		/// </summary>
		public const float Lower = 0.5f;
		public const float SlightlyLower = 0.75f;
		public const float SlightlyHigher = 1.25f;
		public const float Higher = 1.5f;
		public const float MuchHigher = 1.75f;
		public const float VeryMuchHigher = 1.9f;

		// Arbitrary float that should cover for non bounded situations where it'll make the AI max out
		public const float OptIn = 1000;
	}

	public static class AiUtilityRank {
		public const int WillWin = 100;
		public const int Scripted = 90;
		public const int AvoidLosing = 80;
		public const int VerySignificant = 70;
		public const int Significant = 60;
		public const int SlightlySignificant = 50;
		public const int Medium = 40;
		public const int Insignificant = 30;
		public const int VeryInsignificant = 20;
		public const int IfNothingElse = 10;
		public const int WillLose = 0;
		/// <summary>
		/// Init is -10, below WillLose at 0, so it ranks under every named tier.
		/// </summary>
		public const int Init = -10;
	}
}
