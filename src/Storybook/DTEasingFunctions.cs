/*
 * Turns a chosen easing curve into a function that blends between two numbers, and gives that
 * function's slope as well. GetEasingFunction and GetEasingFunctionDerivative each pick a
 * normalized curve through a switch (GetCurve or GetCurveDerivative) and wrap it in a closure that
 * scales it to start..end. The private helpers work on the normalized t alone. The constants are
 * shared between each curve and its slope, so the two switches must stay paired case by case.
 * Nothing is stored between calls, and each request builds a new delegate.
 */
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// The usual easing curves (Penner's family, with iTween's spring). An EasingFunc maps
    /// value in 0..1 to start..end; the derivative form gives the rate of change of that mapping
    /// with respect to value.
    /// </summary>
    public static class DTEasingFunctions
    {
        /// <summary>
        /// Members are numbered from 0 in this order, so inserting or reordering them changes which
        /// curve a stored number selects. Linear has no case of its own in either switch and
        /// reaches the identity curve through default.
        /// </summary>
        public enum Functions
        {
            EaseInQuad = 0,
            EaseOutQuad,
            EaseInOutQuad,
            EaseInCubic,
            EaseOutCubic,
            EaseInOutCubic,
            EaseInQuart,
            EaseOutQuart,
            EaseInOutQuart,
            EaseInQuint,
            EaseOutQuint,
            EaseInOutQuint,
            EaseInSine,
            EaseOutSine,
            EaseInOutSine,
            EaseInExpo,
            EaseOutExpo,
            EaseInOutExpo,
            EaseInCirc,
            EaseOutCirc,
            EaseInOutCirc,
            Linear,
            Spring,
            EaseInBounce,
            EaseOutBounce,
            EaseInOutBounce,
            EaseInBack,
            EaseOutBack,
            EaseInOutBack,
            EaseInElastic,
            EaseOutElastic,
            EaseInOutElastic,
        }

        /// <summary>
        /// value is not clamped, so most curves keep extrapolating outside 0..1. ExpoInOut and the
        /// three elastic curves pin their results to 0 at or below 0 and to 1 at or above 1. ExpoIn
        /// pins only the low end and ExpoOut only the high end.
        /// </summary>
        public delegate float EasingFunc(float start, float end, float value);

        /// <summary>
        /// A normalized curve: every one in this class gives 0 at t = 0 and 1 at t = 1 (up to float
        /// rounding), so start and end are reached exactly at the two ends of value.
        /// </summary>
        private delegate float Curve(float t);

        /// <summary>
        /// With this amount EaseInBack dips to about -0.1 near t ≈ 0.42, where 3(s+1)t² − 2st
        /// crosses zero, so the value first moves a tenth of the span away from end.
        /// </summary>
        private const float BACK_OVERSHOOT = 1.70158f;
        /// <summary>
        /// The in-out halves run the back curve on doubled time, so the larger amount keeps the dip
        /// at the same depth: BackInOut bottoms out around -0.1 at t ≈ 0.24.
        /// </summary>
        private const float BACK_IN_OUT_OVERSHOOT = BACK_OVERSHOOT * 1.525f;
        /// <summary>
        /// 7.5625 is 2.75², so the first parabola BOUNCE_FACTOR·t² reaches exactly 1 at t = 1/2.75
        /// ≈ 0.364, where the first bounce starts.
        /// </summary>
        private const float BOUNCE_FACTOR = 7.5625f;
        private const float BOUNCE_DIVISOR = 2.75f;
        /// <summary>
        /// The elastic phase grows by 10·t·ELASTIC_FREQUENCY, so one wobble takes 0.3 of t. The
        /// in-out phase grows by 20·t·ELASTIC_IN_OUT_FREQUENCY, so one wobble takes 0.225 of t.
        /// </summary>
        private const float ELASTIC_FREQUENCY = 2.0f * Mathf.PI / 3.0f;
        private const float ELASTIC_IN_OUT_FREQUENCY = 2.0f * Mathf.PI / 4.5f;
        /// <summary>
        /// Natural log of 2, needed because d/dt 2^(k·t) = k·ln2·2^(k·t) in the exponential and
        /// elastic slopes.
        /// </summary>
        private const float LN2 = 0.6931472f;

        /// <summary>
        /// start + (end - start) * curve(value) for the chosen curve.
        /// </summary>
        public static EasingFunc GetEasingFunction(Functions easingFunction)
        {
            // The curve is looked up once here and captured, so the returned delegate runs no
            // switch per call.
            Curve curve = GetCurve(easingFunction);
            // Example: EaseInQuad with start 10, end 20 and value 0.5 gives 10 + 10·0.25 = 12.5.
            return (start, end, value) => start + (end - start) * curve(value);
        }

        /// <summary>
        /// (end - start) * curve'(value): how fast the eased value moves as value advances.
        /// </summary>
        public static EasingFunc GetEasingFunctionDerivative(Functions easingFunction)
        {
            Curve derivative = GetCurveDerivative(easingFunction);
            // Example: EaseInQuad with start 10, end 20 and value 0.5 gives 10·2·0.5 = 10 units
            // per unit of value. When value is elapsed / duration, divide by duration to get units
            // per second.
            return (start, end, value) => (end - start) * derivative(value);
        }

        private static Curve GetCurve(Functions easingFunction)
        {
            switch (easingFunction)
            {
                case Functions.EaseInQuad: return t => PowerIn(t, 2);
                case Functions.EaseOutQuad: return t => PowerOut(t, 2);
                case Functions.EaseInOutQuad: return t => PowerInOut(t, 2);
                case Functions.EaseInCubic: return t => PowerIn(t, 3);
                case Functions.EaseOutCubic: return t => PowerOut(t, 3);
                case Functions.EaseInOutCubic: return t => PowerInOut(t, 3);
                case Functions.EaseInQuart: return t => PowerIn(t, 4);
                case Functions.EaseOutQuart: return t => PowerOut(t, 4);
                case Functions.EaseInOutQuart: return t => PowerInOut(t, 4);
                case Functions.EaseInQuint: return t => PowerIn(t, 5);
                case Functions.EaseOutQuint: return t => PowerOut(t, 5);
                case Functions.EaseInOutQuint: return t => PowerInOut(t, 5);
                case Functions.EaseInSine: return t => 1.0f - Mathf.Cos(t * Mathf.PI * 0.5f);
                case Functions.EaseOutSine: return t => Mathf.Sin(t * Mathf.PI * 0.5f);
                case Functions.EaseInOutSine: return t => 0.5f * (1.0f - Mathf.Cos(t * Mathf.PI));
                case Functions.EaseInExpo: return ExpoIn;
                case Functions.EaseOutExpo: return ExpoOut;
                case Functions.EaseInOutExpo: return ExpoInOut;
                case Functions.EaseInCirc: return t => 1.0f - Mathf.Sqrt(Mathf.Max(0.0f, 1.0f - t * t));
                case Functions.EaseOutCirc: return t => Mathf.Sqrt(Mathf.Max(0.0f, 1.0f - (t - 1.0f) * (t - 1.0f)));
                case Functions.EaseInOutCirc: return CircInOut;
                case Functions.Spring: return Spring;
                case Functions.EaseInBounce: return t => 1.0f - BounceOut(1.0f - t);
                case Functions.EaseOutBounce: return BounceOut;
                case Functions.EaseInOutBounce: return BounceInOut;
                case Functions.EaseInBack: return BackIn;
                case Functions.EaseOutBack: return BackOut;
                case Functions.EaseInOutBack: return BackInOut;
                case Functions.EaseInElastic: return ElasticIn;
                case Functions.EaseOutElastic: return ElasticOut;
                case Functions.EaseInOutElastic: return ElasticInOut;
                // Linear and any number outside the enum land here as the identity curve.
                default: return t => t;
            }
        }

        /// <summary>
        /// Each case must be the derivative of the same case in GetCurve. A member added to only
        /// one switch falls to default in the other, so its curve and slope no longer match.
        /// </summary>
        private static Curve GetCurveDerivative(Functions easingFunction)
        {
            switch (easingFunction)
            {
                case Functions.EaseInQuad: return t => PowerInDerivative(t, 2);
                case Functions.EaseOutQuad: return t => PowerOutDerivative(t, 2);
                case Functions.EaseInOutQuad: return t => PowerInOutDerivative(t, 2);
                case Functions.EaseInCubic: return t => PowerInDerivative(t, 3);
                case Functions.EaseOutCubic: return t => PowerOutDerivative(t, 3);
                case Functions.EaseInOutCubic: return t => PowerInOutDerivative(t, 3);
                case Functions.EaseInQuart: return t => PowerInDerivative(t, 4);
                case Functions.EaseOutQuart: return t => PowerOutDerivative(t, 4);
                case Functions.EaseInOutQuart: return t => PowerInOutDerivative(t, 4);
                case Functions.EaseInQuint: return t => PowerInDerivative(t, 5);
                case Functions.EaseOutQuint: return t => PowerOutDerivative(t, 5);
                case Functions.EaseInOutQuint: return t => PowerInOutDerivative(t, 5);
                case Functions.EaseInSine: return t => 0.5f * Mathf.PI * Mathf.Sin(t * Mathf.PI * 0.5f);
                case Functions.EaseOutSine: return t => 0.5f * Mathf.PI * Mathf.Cos(t * Mathf.PI * 0.5f);
                case Functions.EaseInOutSine: return t => 0.5f * Mathf.PI * Mathf.Sin(t * Mathf.PI);
                // This is the slope of the unpinned 2^(10(t−1)): 10·ln2 ≈ 6.93 at t = 1 and about
                // 0.0068 at t = 0.
                case Functions.EaseInExpo: return t => 10.0f * LN2 * Mathf.Pow(2.0f, 10.0f * (t - 1.0f));
                case Functions.EaseOutExpo: return t => 10.0f * LN2 * Mathf.Pow(2.0f, -10.0f * t);
                case Functions.EaseInOutExpo: return ExpoInOutDerivative;
                // At t = 1 the true slope is infinite; SafeSqrt floors the root at 0.001, so this
                // returns 1000 instead.
                case Functions.EaseInCirc: return t => t / SafeSqrt(1.0f - t * t);
                case Functions.EaseOutCirc: return t => (1.0f - t) / SafeSqrt(1.0f - (t - 1.0f) * (t - 1.0f));
                case Functions.EaseInOutCirc: return CircInOutDerivative;
                case Functions.Spring: return SpringDerivative;
                case Functions.EaseInBounce: return t => BounceOutDerivative(1.0f - t);
                case Functions.EaseOutBounce: return BounceOutDerivative;
                // Chain rule on 0.5·(1 − BounceOut(1 − 2t)) and 0.5·(1 + BounceOut(2t − 1)). The
                // 0.5 and the factor 2 cancel, which leaves the bare BounceOutDerivative.
                case Functions.EaseInOutBounce: return t => t < 0.5f ? BounceOutDerivative(1.0f - 2.0f * t) : BounceOutDerivative(2.0f * t - 1.0f);
                // Derivative of (s+1)t³ − s·t². It is negative for t below about 0.42, while the
                // value moves back past start.
                case Functions.EaseInBack: return t => 3.0f * (BACK_OVERSHOOT + 1.0f) * t * t - 2.0f * BACK_OVERSHOOT * t;
                case Functions.EaseOutBack: return BackOutDerivative;
                case Functions.EaseInOutBack: return BackInOutDerivative;
                case Functions.EaseInElastic: return ElasticInDerivative;
                case Functions.EaseOutElastic: return ElasticOutDerivative;
                case Functions.EaseInOutElastic: return ElasticInOutDerivative;
                default: return t => 1.0f;
            }
        }

        // Powers: in is t^n, out mirrors it, in-out joins the two halves at 0.5.

        private static float PowerIn(float t, int power)
        {
            return Mathf.Pow(t, power);
        }

        private static float PowerOut(float t, int power)
        {
            // Mirror of PowerIn: for power 2, t = 0.5 gives 1 − 0.25 = 0.75.
            return 1.0f - Mathf.Pow(1.0f - t, power);
        }

        private static float PowerInOut(float t, int power)
        {
            if (t < 0.5f)
            {
                // The factor 2^(power−1) makes both halves give 0.5 at t = 0.5. For power 3, t =
                // 0.25 gives 4·0.015625 = 0.0625.
                return Mathf.Pow(2.0f, power - 1) * Mathf.Pow(t, power);
            }
            return 1.0f - 0.5f * Mathf.Pow(2.0f - 2.0f * t, power);
        }

        private static float PowerInDerivative(float t, int power)
        {
            return power * Mathf.Pow(t, power - 1);
        }

        private static float PowerOutDerivative(float t, int power)
        {
            return power * Mathf.Pow(1.0f - t, power - 1);
        }

        private static float PowerInOutDerivative(float t, int power)
        {
            if (t < 0.5f)
            {
                // Both branches give a slope of exactly power at t = 0.5, the steepest point, for
                // example 3 for the cubic.
                return power * Mathf.Pow(2.0f, power - 1) * Mathf.Pow(t, power - 1);
            }
            return power * Mathf.Pow(2.0f - 2.0f * t, power - 1);
        }

        // Exponential: exactly 0 and 1 at the ends.

        private static float ExpoIn(float t)
        {
            // Without the pin, t = 0 would give 2^-10 ≈ 0.001 instead of 0.
            return t <= 0.0f ? 0.0f : Mathf.Pow(2.0f, 10.0f * (t - 1.0f));
        }

        private static float ExpoOut(float t)
        {
            return t >= 1.0f ? 1.0f : 1.0f - Mathf.Pow(2.0f, -10.0f * t);
        }

        private static float ExpoInOut(float t)
        {
            if (t <= 0.0f)
            {
                return 0.0f;
            }
            if (t >= 1.0f)
            {
                return 1.0f;
            }
            // At t = 0.5 both halves give 0.5, and the slope there peaks at 10·ln2 ≈ 6.93.
            if (t < 0.5f)
            {
                return 0.5f * Mathf.Pow(2.0f, 20.0f * t - 10.0f);
            }
            return 1.0f - 0.5f * Mathf.Pow(2.0f, -20.0f * t + 10.0f);
        }

        private static float ExpoInOutDerivative(float t)
        {
            if (t < 0.5f)
            {
                return 10.0f * LN2 * Mathf.Pow(2.0f, 20.0f * t - 10.0f);
            }
            return 10.0f * LN2 * Mathf.Pow(2.0f, -20.0f * t + 10.0f);
        }

        // Circular.

        private static float CircInOut(float t)
        {
            if (t < 0.5f)
            {
                // Mathf.Max keeps the root argument from going below zero, through rounding or for
                // t outside 0..1, where Sqrt would return NaN.
                return 0.5f * (1.0f - Mathf.Sqrt(Mathf.Max(0.0f, 1.0f - 4.0f * t * t)));
            }
            float u = 2.0f * t - 2.0f;
            return 0.5f * (Mathf.Sqrt(Mathf.Max(0.0f, 1.0f - u * u)) + 1.0f);
        }

        private static float CircInOutDerivative(float t)
        {
            if (t < 0.5f)
            {
                // At t = 0.5 the root is 0 from both sides, so SafeSqrt caps this steepest slope
                // at 1000.
                return 2.0f * t / SafeSqrt(1.0f - 4.0f * t * t);
            }
            float u = 2.0f * t - 2.0f;
            return -u / SafeSqrt(1.0f - u * u);
        }

        /// <summary>
        /// Square root kept away from zero, so the circular slopes stay finite at the ends.
        /// </summary>
        private static float SafeSqrt(float value)
        {
            // A floor of 1e-6 under the root gives a divisor of at least 0.001, so within 0..1 the
            // circular slopes stay at or below 1000.
            return Mathf.Sqrt(Mathf.Max(value, 1e-6f));
        }

        // Spring (iTween): overshoots and settles on 1.

        private static float Spring(float t)
        {
            // The phase t·π·(0.2 + 2.5t³) speeds up as t grows, and (1 − t)^2.2 fades the wobble
            // to nothing at t = 1. For t above 1, Pow of a negative base returns NaN. At t = 0.5
            // the wave is about 0.657.
            float wave = Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1.0f - t, 2.2f) + t;
            // The gain 1 + 1.2(1 − t) lifts the early part. At t = 0.5 the result is 0.657·1.6 ≈
            // 1.05, already past end.
            return wave * (1.0f + 1.2f * (1.0f - t));
        }

        private static float SpringDerivative(float t)
        {
            // This is the same phase as in Spring, expanded to π(0.2t + 2.5t⁴) so that
            // phaseDerivative can be read off term by term.
            float phase = Mathf.PI * (0.2f * t + 2.5f * t * t * t * t);
            float phaseDerivative = Mathf.PI * (0.2f + 10.0f * t * t * t);
            float decay = Mathf.Pow(1.0f - t, 2.2f);
            float decayDerivative = -2.2f * Mathf.Pow(1.0f - t, 1.2f);
            float wave = Mathf.Sin(phase) * decay + t;
            float waveDerivative = Mathf.Cos(phase) * phaseDerivative * decay + Mathf.Sin(phase) * decayDerivative + 1.0f;
            float gain = 2.2f - 1.2f * t;
            // Product rule on wave·gain, with gain' = −1.2.
            return waveDerivative * gain - 1.2f * wave;
        }

        // Bounce.

        private static float BounceOut(float t)
        {
            // The fall from 0 is followed by three parabolas of the same factor. Each starts and
            // ends at 1 and dips to 0.75, 0.9375 and 0.984375, so each bounce is a quarter the
            // height of the one before.
            if (t < 1.0f / BOUNCE_DIVISOR)
            {
                return BOUNCE_FACTOR * t * t;
            }
            if (t < 2.0f / BOUNCE_DIVISOR)
            {
                t -= 1.5f / BOUNCE_DIVISOR;
                return BOUNCE_FACTOR * t * t + 0.75f;
            }
            if (t < 2.5f / BOUNCE_DIVISOR)
            {
                t -= 2.25f / BOUNCE_DIVISOR;
                return BOUNCE_FACTOR * t * t + 0.9375f;
            }
            t -= 2.625f / BOUNCE_DIVISOR;
            return BOUNCE_FACTOR * t * t + 0.984375f;
        }

        private static float BounceOutDerivative(float t)
        {
            if (t < 1.0f / BOUNCE_DIVISOR)
            {
                // The slope flips sign at each impact: at t = 1/2.75 it is 5.5 just before and
                // −2.75 just after.
                return 2.0f * BOUNCE_FACTOR * t;
            }
            if (t < 2.0f / BOUNCE_DIVISOR)
            {
                return 2.0f * BOUNCE_FACTOR * (t - 1.5f / BOUNCE_DIVISOR);
            }
            if (t < 2.5f / BOUNCE_DIVISOR)
            {
                return 2.0f * BOUNCE_FACTOR * (t - 2.25f / BOUNCE_DIVISOR);
            }
            return 2.0f * BOUNCE_FACTOR * (t - 2.625f / BOUNCE_DIVISOR);
        }

        private static float BounceInOut(float t)
        {
            if (t < 0.5f)
            {
                // Each half runs BounceOut on doubled time and is scaled by 0.5, so the halves
                // meet at 0.5 when t = 0.5.
                return 0.5f * (1.0f - BounceOut(1.0f - 2.0f * t));
            }
            return 0.5f * (1.0f + BounceOut(2.0f * t - 1.0f));
        }

        // Back: pulls back past the start (or overshoots the end) before settling.

        private static float BackIn(float t)
        {
            return t * t * ((BACK_OVERSHOOT + 1.0f) * t - BACK_OVERSHOOT);
        }

        private static float BackOut(float t)
        {
            float u = t - 1.0f;
            // This mirrors BackIn about (0.5, 0.5), so it overshoots to about 1.1 near t ≈ 0.58.
            return 1.0f + u * u * ((BACK_OVERSHOOT + 1.0f) * u + BACK_OVERSHOOT);
        }

        private static float BackOutDerivative(float t)
        {
            float u = t - 1.0f;
            return 3.0f * (BACK_OVERSHOOT + 1.0f) * u * u + 2.0f * BACK_OVERSHOOT * u;
        }

        private static float BackInOut(float t)
        {
            if (t < 0.5f)
            {
                float v = 2.0f * t;
                // v is the doubled time, so the first half is a halved BackIn with the larger
                // amount, and the second half mirrors it. Both halves give 0.5 at t = 0.5.
                return 0.5f * v * v * ((BACK_IN_OUT_OVERSHOOT + 1.0f) * v - BACK_IN_OUT_OVERSHOOT);
            }
            float u = 2.0f * t - 2.0f;
            return 0.5f * (u * u * ((BACK_IN_OUT_OVERSHOOT + 1.0f) * u + BACK_IN_OUT_OVERSHOOT) + 2.0f);
        }

        private static float BackInOutDerivative(float t)
        {
            if (t < 0.5f)
            {
                // 12(S+1)t² − 4St is 3(S+1)v² − 2Sv with v = 2t; the doubling and the halving
                // cancel.
                return 12.0f * (BACK_IN_OUT_OVERSHOOT + 1.0f) * t * t - 4.0f * BACK_IN_OUT_OVERSHOOT * t;
            }
            float u = 2.0f * t - 2.0f;
            return 3.0f * (BACK_IN_OUT_OVERSHOOT + 1.0f) * u * u + 2.0f * BACK_IN_OUT_OVERSHOOT * u;
        }

        // Elastic: exactly 0 and 1 at the ends.

        private static float ElasticIn(float t)
        {
            if (t <= 0.0f || t >= 1.0f)
            {
                // The formula already gives 1 at t = 1, but at t = 0 it gives about −0.0005, so
                // the pin makes that end exact.
                return t <= 0.0f ? 0.0f : 1.0f;
            }
            return -Mathf.Pow(2.0f, 10.0f * t - 10.0f) * Mathf.Sin((10.0f * t - 10.75f) * ELASTIC_FREQUENCY);
        }

        private static float ElasticInDerivative(float t)
        {
            float amplitude = Mathf.Pow(2.0f, 10.0f * t - 10.0f);
            float phase = (10.0f * t - 10.75f) * ELASTIC_FREQUENCY;
            // Product rule on −2^(10t−10)·sin(phase): the amplitude contributes 10·ln2 and the
            // phase contributes 10·ELASTIC_FREQUENCY.
            return -amplitude * (10.0f * LN2 * Mathf.Sin(phase) + 10.0f * ELASTIC_FREQUENCY * Mathf.Cos(phase));
        }

        private static float ElasticOut(float t)
        {
            if (t <= 0.0f || t >= 1.0f)
            {
                return t <= 0.0f ? 0.0f : 1.0f;
            }
            // At t = 0 the formula gives sin(−π/2) + 1 = 0, so the pin matters for values outside
            // 0..1.
            return Mathf.Pow(2.0f, -10.0f * t) * Mathf.Sin((10.0f * t - 0.75f) * ELASTIC_FREQUENCY) + 1.0f;
        }

        private static float ElasticOutDerivative(float t)
        {
            float amplitude = Mathf.Pow(2.0f, -10.0f * t);
            float phase = (10.0f * t - 0.75f) * ELASTIC_FREQUENCY;
            return amplitude * (-10.0f * LN2 * Mathf.Sin(phase) + 10.0f * ELASTIC_FREQUENCY * Mathf.Cos(phase));
        }

        private static float ElasticInOut(float t)
        {
            if (t <= 0.0f || t >= 1.0f)
            {
                return t <= 0.0f ? 0.0f : 1.0f;
            }
            // Both halves share this phase. At t = 0.5 it is −π/2, so each half gives 0.5 and the
            // curve is continuous there.
            float phase = (20.0f * t - 11.125f) * ELASTIC_IN_OUT_FREQUENCY;
            if (t < 0.5f)
            {
                return -0.5f * Mathf.Pow(2.0f, 20.0f * t - 10.0f) * Mathf.Sin(phase);
            }
            return 0.5f * Mathf.Pow(2.0f, -20.0f * t + 10.0f) * Mathf.Sin(phase) + 1.0f;
        }

        private static float ElasticInOutDerivative(float t)
        {
            float phase = (20.0f * t - 11.125f) * ELASTIC_IN_OUT_FREQUENCY;
            if (t < 0.5f)
            {
                float amplitude = Mathf.Pow(2.0f, 20.0f * t - 10.0f);
                return -0.5f * amplitude * (20.0f * LN2 * Mathf.Sin(phase) + 20.0f * ELASTIC_IN_OUT_FREQUENCY * Mathf.Cos(phase));
            }
            float decay = Mathf.Pow(2.0f, -20.0f * t + 10.0f);
            // decay is the amplitude of the second half; its slope contributes −20·ln2 and the
            // phase contributes 20·ELASTIC_IN_OUT_FREQUENCY.
            return 0.5f * decay * (-20.0f * LN2 * Mathf.Sin(phase) + 20.0f * ELASTIC_IN_OUT_FREQUENCY * Mathf.Cos(phase));
        }
    }
}
