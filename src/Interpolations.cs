/*
 * Computes eased values between a start and an end at a given moment: the float GetValue does the
 * work, and the Color, Vector2, Vector3 and int overloads call it once per channel or component.
 * It clamps the elapsed time into [0, timeLength] and picks an easing formula by
 * InterpolationTypeId. Each formula works on the absolute distance between the endpoints and gives
 * how far the value has moved along it. A sign flag then adds that to the start or subtracts it,
 * so a falling range uses the same formulas as a rising one. Time defaults to Time.unscaledTime,
 * which the game's time scale does not affect.
 */
using UnityEngine;

/// <summary>
/// Each value selects one case of the switch in the float GetValue.
/// </summary>
public enum InterpolationTypeId
{
   Linear,
   QuadraticEaseIn,
   QuadraticEaseOut,
   QuadraticEaseInOut,
   CubicEaseIn,
   CubicEaseOut,
   CubicEaseInOut,
   QuarticEaseIn,
   QuarticEaseOut,
   QuarticEaseInOut,
   QuinticEaseIn,
   QuinticEaseOut,
   QuinticEaseInOut,
   ElasticEaseIn,
   ElasticEaseOut,
   ElasticEaseInOut,
   BounceEaseIn,
   BounceEaseOut,
   BounceEaseInOut,
   SineEaseIn,
   SineEaseOut,
   SineEaseInOut,
   CircularEaseIn,
   CircularEaseOut,
   CircularEaseInOut,
   ExpotentialEaseIn,
   ExpotentialEaseOut,
   ExpotentialEaseInOut,
   BackEaseIn,
   BackEaseOut,
   BackEaseInOut
}

public static class Interpolations
{
    /// <summary>
    /// All four channels, alpha included, are eased independently with the same type and timing, so
    /// each reaches its own end value at the same moment.
    /// </summary>
    public static Color GetValue(Color startValue, Color endValue, InterpolationTypeId transitionType, float timeStarted, float timeLength, float currentTime = 0f)
    {
        return new Color(
            GetValue(startValue.r, endValue.r, transitionType, timeStarted, timeLength, currentTime),
            GetValue(startValue.g, endValue.g, transitionType, timeStarted, timeLength, currentTime),
            GetValue(startValue.b, endValue.b, transitionType, timeStarted, timeLength, currentTime),
            GetValue(startValue.a, endValue.a, transitionType, timeStarted, timeLength, currentTime)
        );
    }

    public static Vector2 GetValue(Vector2 startValue, Vector2 endValue, InterpolationTypeId transitionType, float timeStarted, float timeLength, float currentTime = 0f)
    {
        return new Vector2(
            GetValue(startValue.x, endValue.x, transitionType, timeStarted, timeLength, currentTime),
            GetValue(startValue.y, endValue.y, transitionType, timeStarted, timeLength, currentTime)
        );
    }

    public static Vector3 GetValue(Vector3 startValue, Vector3 endValue, InterpolationTypeId transitionType, float timeStarted, float timeLength, float currentTime = 0f)
    {
        return new Vector3(
            GetValue(startValue.x, endValue.x, transitionType, timeStarted, timeLength, currentTime),
            GetValue(startValue.y, endValue.y, transitionType, timeStarted, timeLength, currentTime),
            GetValue(startValue.z, endValue.z, transitionType, timeStarted, timeLength, currentTime)
        );
    }
    
    /// <summary>
    /// Passes 0 as the current time, so it always samples Time.unscaledTime. The cast truncates
    /// toward zero, so an eased 2.9 becomes 2 and an eased -2.9 becomes -2.
    /// </summary>
    public static int GetValue(int startValue, int endValue, InterpolationTypeId transitionType, float timeStarted, float timeLength)
    {
        return (int)GetValue((float)startValue, (float)endValue, transitionType, timeStarted, timeLength, 0f);
    }

    public static float GetValue(float startValue, float endValue, InterpolationTypeId transitionType, float timeStarted, float timeLength, float currentTime = 0f)
    {
        // Starting from the end value means a transitionType with no case returns the end value.
        float returnValue = endValue;

        // Exactly 0 means "now", so a caller cannot ask for time 0 itself.
        if (currentTime == 0f)
            currentTime = Time.unscaledTime;
        
        float timeElapsed = currentTime - timeStarted;

        // The clamp holds the result at the start before timeStarted and at the end after the
        // duration. For example, if it started at 5 with length 2, a current time of 9 is
        // evaluated as elapsed 2.
        if (timeElapsed >= timeLength)
            timeElapsed = timeLength;

        if (timeElapsed < 0)
            timeElapsed = 0;

        // For example, start 10 and end 4 give change 6 and s -1, so Linear at t 1 and d 2 yields
        // 3, and 10 - 3 = 7. Equal endpoints give change 0, so every case returns the start.
        float change = Mathf.Abs(endValue - startValue);
        float t = timeElapsed;
        float d = timeLength;

        float s = 1; // for making things go from higher to lower

        if (endValue < startValue)
            s = -1;
        
        switch (transitionType)
        {
            case InterpolationTypeId.Linear:
                returnValue = change * t / d;
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.QuadraticEaseIn:
                // Many cases assign to t inside the expression (t /= d), so the later factors see
                // the normalized time u in [0, 1]. This relies on C# evaluating operands left to
                // right.
                returnValue = change * (t /= d) * t;
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.QuadraticEaseOut:
                // -change·u·(u - 2) decelerates: at u 0.5 it has covered 0.75 of the change, and
                // at u 1 all of it.
                returnValue = -change * (t /= d) * (t - 2);
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.QuadraticEaseInOut:
                // Dividing by d/2 maps time to [0, 2]. Below 1 is the accelerating half; from 1
                // on, the decrement shifts t to [0, 1] for the decelerating half. For example, u
                // 0.75 gives t 1.5, then 0.5, and -(0.5·-1.5 - 1)/2 = 0.875 of the change.
                if ((t /= d / 2.0f) < 1)
                {
                    returnValue = (change / 2.0f) * t * t;
                }
                else
                {
                    returnValue = -change / 2.0f * (((--t) * (t - 2)) - 1);
                }
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.CubicEaseIn:
                returnValue = change * (t /= d) * t * t;
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.CubicEaseOut:
                // t becomes u - 1 in [-1, 0], so t³ + 1 climbs from 0 to 1; u 0.5 gives -0.125 + 1
                // = 0.875.
                returnValue = change * ((t = t / d - 1) * t * t + 1);
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.CubicEaseInOut:
                if ((t /= d / 2) < 1)
                {
                    returnValue = change / 2 * t * t * t;
                }
                else
                {
                    // t -= 2 maps the second half to [-1, 0], so (t³ + 2)/2 runs from 0.5 to 1 and
                    // meets the first half at the midpoint.
                    returnValue = change / 2 * ((t -= 2) * t * t + 2);
                }

                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.QuarticEaseIn:
                returnValue = change * (t /= d) * t * t * t;
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.QuarticEaseOut:
                returnValue = -change * ((t = t / d - 1) * t * t * t - 1);
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.QuarticEaseInOut:
                if ((t /= d / 2) < 1)
                {
                    returnValue = change / 2 * t * t * t * t;
                }
                else
                {
                    returnValue = -change / 2 * ((t -= 2) * t * t * t - 2);
                }

                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.QuinticEaseIn:
                returnValue = change * (t /= d) * t * t * t * t;
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.QuinticEaseOut:
                returnValue = change * ((t = t / d - 1) * t * t * t * t + 1);
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.QuinticEaseInOut:
                if ((t /= d / 2) < 1)
                {
                    returnValue = change / 2 * t * t * t * t * t;
                }
                else
                {
                    returnValue = change / 2 * ((t -= 2) * t * t * t * t + 2);
                }

                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.ElasticEaseIn:
                // u exactly 1 returns the full change. Otherwise the swing uses a period, the
                // local named pi, of 0.3·d and an offset si of a quarter of that, inside a
                // 2^(10(u-1)) envelope that grows toward the end.
                if ((t /= d) == 1)
                    returnValue = change;
                else
                {
                    float pi = d * 0.3f;
                    float si = pi / 4;
                    returnValue = -(change * Mathf.Pow(2, 10 * (t -= 1)) * Mathf.Sin(((t * d) - si) * 2 * Mathf.PI / pi));
                }

                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.ElasticEaseOut:
                if ((t /= d) == 1)
                    returnValue = change;
                else
                {
                    float pi = d * 0.3f;
                    float si = pi / 4;
                    returnValue = (change * Mathf.Pow(2, -10 * t) * Mathf.Sin(((t * d) - si) * 2 * Mathf.PI / pi) + change);
                }

                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.ElasticEaseInOut:
                // t runs over [0, 2], and exactly 2 is the end. The period widens to 0.45·d. At t
                // 1 both branches give exactly half the change, because the sine term there is
                // sin(-π/2).
                if ((t /= d / 2) == 2)
                    returnValue = change;
                else
                {
                    float pi = d * (0.3f * 1.5f);
                    float si = pi / 4;

                    if (t < 1)
                        returnValue = -0.5f * (change * Mathf.Pow(2, 10 * (t -= 1)) * Mathf.Sin(((t * d) - si) * 2 * Mathf.PI / pi));
                    else
                        returnValue = change * Mathf.Pow(2, -10 * (t -= 1)) * Mathf.Sin(((t * d) - si) * 2 * Mathf.PI / pi) * 0.5f + change;
                }

                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.BounceEaseIn:
                returnValue = BounceEaseIn(t, d, change);
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.BounceEaseOut:
                returnValue = BounceEaseOut(t, d, change);
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.BounceEaseInOut:
                // Each half replays the bounce at double speed over half the change. The second
                // half is offset by half the change, so at t = d/2 both sides give 0.5·change.
                if (t < d / 2)
                    returnValue = BounceEaseIn(t * 2, d, change) * 0.5f;
                else
                    returnValue = BounceEaseOut(t * 2 - d, d, change) * 0.5f + (change * 0.5f);

                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.SineEaseIn:
                // At t 0 the cosine is 1 and nothing has moved; at t = d it is 0 and the full
                // change is reached.
                returnValue = -change * Mathf.Cos(t / d * (Mathf.PI / 2)) + change;
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.SineEaseOut:
                returnValue = change * Mathf.Sin(t / d * (Mathf.PI / 2));
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.SineEaseInOut:
                returnValue = -change / 2 * (Mathf.Cos(Mathf.PI * t / d) - 1);
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.CircularEaseIn:
                // For positive d the clamp keeps u in [0, 1], so 1 - u² is never negative.
                returnValue = -change * (Mathf.Sqrt(1 - (t /= d) * t) - 1);
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.CircularEaseOut:
                returnValue = change * Mathf.Sqrt(1 - (t = t / d - 1) * t);
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.CircularEaseInOut:
                if ((t /= d / 2) < 1)
                {
                    returnValue = -change / 2 * (Mathf.Sqrt(1 - t * t) - 1);
                }
                else
                {
                    returnValue = (change / 2 * (Mathf.Sqrt(1 - (t -= 2) * t) + 1));
                }

                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.ExpotentialEaseIn:
                // 2^(10(u-1)) is 2^-10, not 0, at u 0, so t 0 is special-cased to land exactly on
                // the start. At u 1 the curve is exactly 1.
                returnValue = (t == 0) ? 0 : change * Mathf.Pow(2, 10 * (t / d - 1));
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.ExpotentialEaseOut:
                returnValue = (t == d) ? 0 + change : change * (-Mathf.Pow(2, -10 * t / d) + 1);
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.ExpotentialEaseInOut:
                if (t == 0)
                {
                    returnValue = 0;
                }
                else if (t == d)
                {
                    returnValue = change;
                }
                else if ((t /= d / 2) < 1)
                {
                    returnValue = change / 2 * Mathf.Pow(2, 10 * (t - 1));
                }
                else
                {
                    returnValue = change / 2 * (-Mathf.Pow(2, -10 * --t) + 2);
                }

                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.BackEaseIn:
                // 2.70158 is 1.70158 + 1, so this is u²((s + 1)u - s) with s 1.70158. It dips
                // below 0 until about u 0.63, then rises to 1.
                returnValue = change * (t /= d) * t * (2.70158f * t - 1.70158f);
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.BackEaseOut:
                returnValue = change * ((t = t / d - 1) * t * (2.70158f * t + 1.70158f) + 1);
                returnValue = startValue + returnValue * s;
                break;

            case InterpolationTypeId.BackEaseInOut:
                // s1 is multiplied by 1.525 inside whichever branch runs, once per call, giving
                // about 2.5949 for both halves.
                float s1 = 1.70158f;

                if ((t /= d / 2) < 1)
                {
                    returnValue = (change / 2 * (t * t * (((s1 *= (1.525f)) + 1) * t - s1)));
                }
                else
                {
                    returnValue = (change / 2 * ((t -= 2) * t * (((s1 *= (1.525f)) + 1) * t + s1) + 2));
                }

                returnValue = startValue + returnValue * s;
                break;
        }

        return returnValue;
    }

    private static float BounceEaseIn(float timeElapsed, float timeLength, float value)
    {
        // Runs BounceEaseOut backwards in time and subtracts it from the full value, so the
        // bounces come at the start.
        return value - BounceEaseOut(timeLength - timeElapsed, timeLength, value);
    }

    private static float BounceEaseOut(float timeElapsed, float timeLength, float value)
    {
        // Normalized time is split at 1/2.75, 2/2.75 and 2.5/2.75 into one rising arc and three
        // shrinking bounces, each 7.5625·(u - offset)² plus a base. At u 1 the last arc gives
        // 7.5625·(0.125/2.75)² + 0.984375 = 1, the full value.
        if ((timeElapsed /= timeLength) < (1 / 2.75f))
        {
            return value * (7.5625f * timeElapsed * timeElapsed);
        }
        else if (timeElapsed < (2 / 2.75f))
        {
            return value * (7.5625f * (timeElapsed -= (1.5f / 2.75f)) * timeElapsed + 0.75f);
        }
        else if (timeElapsed < (2.5 / 2.75f))
        {
            return value * (7.5625f * (timeElapsed -= (2.25f / 2.75f)) * timeElapsed + 0.9375f);
        }
        else
        {
            return value * (7.5625f * (timeElapsed -= (2.625f / 2.75f)) * timeElapsed + 0.984375f);
        }
    }
}
