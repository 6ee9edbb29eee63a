/*
 * Wraps a float that each constructor clamps into 0..1, so scores built through the constructors,
 * conversions and operators stay in that range. The arithmetic operators work on the raw floats
 * and re-clamp the result through Clamped. Named presets supply fixed levels. Equality allows a
 * small tolerance, but ordering compares exact values. The extension class adds clamping, scaling,
 * inversion and curve lookup, and each of these returns a new score.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Fennelia.UtilityAI {
  [Serializable]
  public struct AiUtilityScore : IComparable {
    public const float FloatingPointTolerance = 0.00001f;

    // Declare type and descriptions of available utility scores
    public static readonly AiUtilityScore Always           = new AiUtilityScore(1f);
    public static readonly AiUtilityScore AlmostAlways     = new AiUtilityScore(0.975f);
    public static readonly AiUtilityScore VeryOften        = new AiUtilityScore(0.95f);
    public static readonly AiUtilityScore Often            = new AiUtilityScore(0.75f);
    public static readonly AiUtilityScore Sometimes        = new AiUtilityScore(0.5f);
    public static readonly AiUtilityScore Rarely           = new AiUtilityScore(0.25f);
    public static readonly AiUtilityScore VeryRarely       = new AiUtilityScore(0.1f);
    public static readonly AiUtilityScore AlmostNever      = new AiUtilityScore(0.05f);
    public static readonly AiUtilityScore IfNothingElse    = new AiUtilityScore(0.01f);
    public static readonly AiUtilityScore Discard          = new AiUtilityScore(0f);
    public static AiUtilityScore Never                     => Discard;
    /// <summary>
    /// OptOut and Default copy their source when the static fields initialize in textual order, so
    /// each source field must stay declared above its alias.
    /// </summary>
    public static readonly AiUtilityScore OptOut           = Discard;
    public static readonly AiUtilityScore Default          = Sometimes;

    [SerializeField] private float _value;

    /// <summary>
    /// Out-of-range input is cut: 1.3f stores 1 and -0.2f stores 0. With no argument the score is
    /// 0.
    /// </summary>
    public AiUtilityScore(float value = 0f) {
      _value = Mathf.Clamp01(value);
    }

    public AiUtilityScore(AiUtilityScore value) : this((float)value) { }

    public static AiUtilityScore Clamped(float value) {
      return new AiUtilityScore(Mathf.Clamp01(value));
    }

    /// <summary>
    /// The constructor clamps to 0..1 again after the custom range, so Clamped(1.5f, 0f, 2f) still
    /// yields 1.
    /// </summary>
    public static AiUtilityScore Clamped(float value, float minValue, float maxValue) {
      return new AiUtilityScore(Mathf.Clamp(value, minValue, maxValue));
    }

    /// <summary>
    /// Average, Min and Max run LINQ over the raw floats, which throws on an empty array. The
    /// result is wrapped back into a clamped score.
    /// </summary>
    public static AiUtilityScore Average(params AiUtilityScore[] scores) {
      return new AiUtilityScore(scores.Average(x => x._value));
    }

    public static AiUtilityScore Min(params AiUtilityScore[] scores) {
      return new AiUtilityScore(scores.Min(x => x._value));
    }

    public static AiUtilityScore Max(params AiUtilityScore[] scores) {
      return new AiUtilityScore(scores.Max(x => x._value));
    }

    /// <summary>
    /// Returns a plain float without clamping, so three scores of 0.5 sum to 1.5.
    /// </summary>
    public static float Sum(params AiUtilityScore[] scores) {
      return scores.Sum(x => x._value);
    }

    /// <summary>
    /// Lifts a nonzero score by part of its distance to 1, and that part grows with numFactors: mod
    /// = 1 - 1/n, makeUp = (1 - value) * mod, result = value + makeUp * value. For 0.5 with 2
    /// factors, mod is 0.5, makeUp is 0.25 and the result is 0.625. With 1 factor, mod is 0 and the
    /// value comes back unchanged.
    /// </summary>
    public AiUtilityScore Compensate(int numFactors) {
      if (numFactors < 1) throw new ArgumentOutOfRangeException(nameof(numFactors), "Amount of factors in product must be more than 0");

      if (_value == 0)
        return new AiUtilityScore(0f);
      else {
        var mod   = 1f - 1f / numFactors;
        var makeUp = (1f - _value) * mod;

        return new AiUtilityScore(_value + makeUp * _value);
      }
    }

    /// <summary>
    /// Floats convert implicitly through the clamping constructor, so 1.2f becomes a score of 1.
    /// </summary>
    public static implicit operator AiUtilityScore(float value) {
      return new AiUtilityScore(value);
    }

    /// <summary>
    /// Lets scores go straight into Mathf calls and float arithmetic, as the extension methods
    /// below do.
    /// </summary>
    public static implicit operator float(AiUtilityScore value) {
      return value._value;
    }

    /// <summary>
    /// Unboxes and defers to ==, so two scores closer than FloatingPointTolerance count as equal.
    /// </summary>
    public override bool Equals(object obj) {
      if (obj == null || GetType() != obj.GetType()) return false;

      var other = (AiUtilityScore)obj;
      return this == other;
    }

    public override int GetHashCode() {
      return _value.GetHashCode();
    }

    public static bool operator ==(AiUtilityScore a, AiUtilityScore b) {
      return Math.Abs(a._value - b._value) < FloatingPointTolerance;
    }

    public static bool operator !=(AiUtilityScore a, AiUtilityScore b) {
      return !(a == b);
    }

    /// <summary>
    /// The ordering operators compare the exact floats, without the tolerance used by ==.
    /// </summary>
    public static bool operator >(AiUtilityScore a, AiUtilityScore b) {
      return a._value > b._value;
    }

    public static bool operator <(AiUtilityScore a, AiUtilityScore b) {
      return a._value < b._value;
    }

    public static bool operator >=(AiUtilityScore a, AiUtilityScore b) {
      return a._value >= b._value;
    }

    public static bool operator <=(AiUtilityScore a, AiUtilityScore b) {
      return a._value <= b._value;
    }

    /// <summary>
    /// Results are clamped, so 0.7 + 0.6 gives 1 and 0.2 - 0.5 gives 0.
    /// </summary>
    public static AiUtilityScore operator +(AiUtilityScore a, AiUtilityScore b) {
      return Clamped(a._value + b._value);
    }

    public static AiUtilityScore operator -(AiUtilityScore a, AiUtilityScore b) {
      return Clamped(a._value - b._value);
    }

    public static AiUtilityScore operator *(AiUtilityScore a, float b) {
      return Clamped(a._value * b);
    }

    public static AiUtilityScore operator *(float a, AiUtilityScore b) {
      return Clamped(a * b._value);
    }

    public static AiUtilityScore operator *(AiUtilityScore a, AiUtilityScore b) {
      return Clamped(a._value * b._value);
    }

    /// <summary>
    /// Dividing a positive value by zero gives positive infinity, which the clamp turns into 1.
    /// </summary>
    public static AiUtilityScore operator /(AiUtilityScore a, float b) {
      return Clamped(a._value / b);
    }

    public static AiUtilityScore operator /(float a, AiUtilityScore b) {
      return Clamped(a / b._value);
    }

    public static AiUtilityScore operator /(AiUtilityScore a, AiUtilityScore b) {
      return Clamped(a._value / b._value);
    }

    /// <summary>
    /// P2 prints the value as a percentage with two decimals, so 0.5 shows as 50.00 with a
    /// culture-dependent percent sign.
    /// </summary>
    public override string ToString() {
      return $"{_value:P2}";
    }

    /// <summary>
    /// A null or non-score argument returns 1, which orders this score after it. Otherwise the raw
    /// floats are compared.
    /// </summary>
    public int CompareTo(object obj) {
      if (obj == null || GetType() != obj.GetType()) return 1;

      var other = (AiUtilityScore)obj;
      return _value.CompareTo(other._value);
    }
  }

  public static class AiUtilityScoreExtensionMethods {
    /// <summary>
    /// Ignores the receiver and builds a new score from newValue, clamped to 0..1.
    /// </summary>
    public static AiUtilityScore SetClamped(this AiUtilityScore value, float newValue) {
      return new AiUtilityScore(newValue);
    }

    public static AiUtilityScore Clamp01(this AiUtilityScore value) {
      return new AiUtilityScore(Mathf.Clamp01(value));
    }

    /// <summary>
    /// The given bounds are applied first, and then the constructor clamps to 0..1 again.
    /// </summary>
    public static AiUtilityScore ClampBetween(this AiUtilityScore value, float min, float max) {
      return new AiUtilityScore(Mathf.Clamp(value, min, max));
    }
    
    public static AiUtilityScore ClampBetween(this AiUtilityScore value, AiUtilityScore min, AiUtilityScore max) {
      return new AiUtilityScore(Mathf.Clamp(value, min, max));
    }
    
    public static AiUtilityScore ClampBetween(this float value, AiUtilityScore min, AiUtilityScore max) {
      return new AiUtilityScore(Mathf.Clamp(value, min, max));
    }

    /// <summary>
    /// Maps value linearly into min..max: with min 0.2, max 0.6 and value 0.5 the result is 0.4 *
    /// 0.5 + 0.2 = 0.4. If min exceeds max, the clamped subtraction gives 0 and the result is min.
    /// </summary>
    public static AiUtilityScore ScaleBetween(this AiUtilityScore value, AiUtilityScore min, AiUtilityScore max) {
      return new AiUtilityScore((max - min) * value + min);
    }
    
    public static AiUtilityScore ScaleBetween(this float value, AiUtilityScore min, AiUtilityScore max) {
      return new AiUtilityScore((max - min) * value + min);
    }

    /// <summary>
    /// Mirrors the score around 0.5, so 0.3 becomes 0.7.
    /// </summary>
    public static AiUtilityScore Invert(this AiUtilityScore value) {
      return new AiUtilityScore(1f - (float)value);
    }
    
    /// <summary>
    /// The score goes to Utilities.Curves.Evaluate as a float, and the curve result is clamped back
    /// into 0..1.
    /// </summary>
    public static AiUtilityScore EvaluateCurve(this AiUtilityScore value, Utilities.Curves.Type type) {
      return new AiUtilityScore(Utilities.Curves.Evaluate(value, type));
    }

    /// <summary>
    /// Adds a raw float, which may be negative, and then clamps, so 0.9 plus 0.3 gives 1.
    /// </summary>
    public static AiUtilityScore Add(this AiUtilityScore value, float addition) {
      return new AiUtilityScore((float)value + addition);
    }
  }
}
