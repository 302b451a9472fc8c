/*
 * Collects static helpers for a fixed-step frame model, stepping values toward targets, time
 * formatting and arc interpolation. Time steps come from a constant 1/60 second scaled by
 * Time.timeScale rather than from measured frame time. FormatTicks writes TextMeshPro rich text
 * into one shared StringBuilder through Append, which uses NumberLength and Digit to emit digits
 * as single chars. CircularLerp turns both endpoints into angle and radius around a centre with
 * GetRotation, interpolates those values and converts back with GetVectorFromAngle;
 * PartialCircularLerp blends that result with a straight lerp.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;

public static class Utilities
{
    public static int frameCount = 0;

    /// <summary>
    /// A constant 1/60 s scaled by timeScale, so it is 0 while paused and 1/120 at timeScale 0.5,
    /// regardless of the real frame rate.
    /// </summary>
    public static float deltaTime
    {
        get
        {
            return 1f/60 * Time.timeScale;
        }
    }
    
    public static float unscaledDeltaTime
    {
        get
        {
            return 1f/60;
        }   
    }

    /// <summary>
    /// deltaTime times 60 works out to Time.timeScale itself: 1 at normal speed and 0.5 at half
    /// speed.
    /// </summary>
    public static float fs
    {
        get
        {
            return deltaTime * 60; 
        }
    }

    /// <summary>
    /// Returns 0 while paused; otherwise the result is velocity * multiplier plus the magnitude of
    /// (multiplier - 1) / 2 * diff. Example: velocity 10, prevVelocity 6 and multiplier 3 give diff
    /// 4, (9 - 3) / 2 = 3 and 3 * 4 / 3 = 4, so the result is 30 + 4 = 34. With multiplier 1 the
    /// extra term is 0. Because of Mathf.Abs the term is added even for negative velocities: -10,
    /// -6 and 3 give -30 + 4 = -26.
    /// </summary>
    public static float GetFrameVelocity(float velocity, float prevVelocity, float multiplier = 1) 
    {
        if (Time.timeScale == 0) return 0;
        float diff = velocity - prevVelocity;
        
        return (velocity * multiplier) + Mathf.Abs((((multiplier*multiplier) - multiplier)/2) * (diff/multiplier));
    }
    
    public static Vector2 GetFrameVelocity(Vector2 velocity, Vector2 prevVelocity, float multiplier)
    {
        return new Vector2(
            GetFrameVelocity(velocity.x, prevVelocity.x, multiplier),
            GetFrameVelocity(velocity.y, prevVelocity.y, multiplier)
            );
    }
    
    /// <summary>
    /// Moves val toward target by at most amount and stops on target instead of passing it: 5
    /// toward 2 by 2 gives 3, and 3 toward 2 by 2 gives 2.
    /// </summary>
    public static float Approach(this float val, float target, float amount)
    {
        return (val > target) ? Mathf.Max(val - amount, target) : Mathf.Min(val + amount, target);
    }
    
    public static int Approach(this int val, int target, int amount)
    {
        return (val > target) ? Mathf.Max(val - amount, target) : Mathf.Min(val + amount, target);
    }
    
    /// <summary>
    /// The vector overloads step each axis independently, so a diagonal move can change every
    /// component by the full amount in one call.
    /// </summary>
    public static Vector2 Approach(Vector2 val, Vector2 target, float amount)
    {
        return new Vector2(Approach(val.x, target.x, amount),
                           Approach(val.y, target.y, amount));
    }

    public static Vector3 Approach(Vector3 val, Vector3 target, float amount)
    {
        return new Vector3(Approach(val.x, target.x, amount),
                           Approach(val.y, target.y, amount),
                           Approach(val.z, target.z, amount));
    }
    
    public static Vector2Int Approach(Vector2Int val, Vector2Int target, int amount)
    {
        return new Vector2Int(Approach(val.x, target.x, amount),
                              Approach(val.y, target.y, amount));
    }
    
    public static Vector2 Approach(Vector2 val, Vector2 target, Vector2 amount)
    {
        return new Vector2(Approach(val.x, target.x, amount.x),
                           Approach(val.y, target.y, amount.y));
    }
    
    public static Vector2Int Approach(Vector2Int val, Vector2Int target, Vector2Int amount)
    {
        return new Vector2Int(Approach(val.x, target.x, amount.x),
                              Approach(val.y, target.y, amount.y));
    }

    /// <summary>
    /// Drops the fraction toward zero: 2.7 gives 2 and -2.7 gives -2, where Mathf.Floor alone would
    /// give -3.
    /// </summary>
    public static float RoundDirection(float n)
    {
        return Mathf.Floor(Mathf.Abs(n)) * Mathf.Sign(n);
    }

    public static int RoundDirectionToInt(float n)
    {
        return (int)RoundDirection(n);
    }

    /// <summary>
    /// Shared buffer for FormatTicks and Append. Each FormatTicks call clears it and returns this
    /// same instance, so the caller has to read the text before the next call.
    /// </summary>
    static StringBuilder sb = new StringBuilder();
    
    /// <summary>
    /// Produces h:mm:ss.mmm, with hours shown only when there is at least one. Hours come from
    /// TotalHours, so 25 hours show as 25 rather than wrapping. The milliseconds and the colons get
    /// the given size and color tags, and mono wraps each number in an mspace tag so the digits
    /// keep a fixed width. Without tags, 1 h 2 min 3.045 s gives 1:02:03.045, and 3.045 s gives
    /// 00:03.045.
    /// </summary>
    public static StringBuilder FormatTicks(
        long ticks, 
        bool mono = false,
        string milliStart = "<size=-5><color=#aaaaaa>", 
        string milliEnd = "</color></size>",
        string colon = "<size=-3><color=#aaaaaa>:</color></size>"
    )
    {
        TimeSpan t = new TimeSpan(ticks);
        sb.Clear();
        
        int hours = (int) Math.Floor(t.TotalHours);
        if (hours > 0)
        {
            if (mono) sb.Append("<mspace=0.42em>");
            Append(hours, 1);
            if (mono) sb.Append("</mspace>");
            sb.Append(colon);
        }
        if (mono) sb.Append("<mspace=0.42em>");
        Append(t.Minutes, 2);
        if (mono) sb.Append("</mspace>");
        sb.Append(colon);
        if (mono) sb.Append("<mspace=0.42em>");
        Append(t.Seconds, 2);
        if (mono) sb.Append("</mspace>");
        sb.Append(milliStart);
        sb.Append(".");
        if (mono) sb.Append("<mspace=0.42em>");
        Append(t.Milliseconds, 3);
        if (mono) sb.Append("</mspace>");
        sb.Append(milliEnd);

       return sb;
    }

    /// <summary>
    /// Pads with zeros up to minDigits, then writes digits from the most significant down; value 7
    /// with minDigits 2 writes 0 and then 7. The value is expected to be zero or positive.
    /// </summary>
    static void Append(int value, int minDigits = 2)
    {
        int length = NumberLength(value);
        if (length < minDigits)
        {
            for (int i = length; i < minDigits; i++)
            {
                sb.Append('0');
            }
        }
        for(int i = 0; i < length; i++)
    	{
    		int d = Digit(value, length-i); 
    		d += 48; // Unicode b10
    		sb.Append((char)d);
    	}
    }

    /// <summary>
    /// Counts decimal digits as floor(log10) + 1, so 345 gives 3; 0 is handled first because its
    /// log10 is negative infinity.
    /// </summary>
    public static int NumberLength(int number)
    {
        if (number == 0) return 1;
        return (int)Mathf.Log10(number) + 1;
    }
    
    /// <summary>
    /// position counts from 1 at the ones place: Digit(345, 2) is 345 / 10 % 10 = 4.
    /// </summary>
    public static int Digit(int number,int position)
    {
        return (number/((int)(Mathf.Pow(10,position-1))))%10;
    }

    /// <summary>
    /// Angle in degrees of the direction from pos2 to pos1: adding 180 to Atan2 of pos1-to-pos2
    /// flips the direction and shifts the range to 0..360. CircularLerp passes the centre as pos2,
    /// which gives each endpoint's angle around the centre.
    /// </summary>
    private static float GetRotation(Vector2 pos1, Vector2 pos2) {
        return Mathf.Atan2(pos2.y - pos1.y, pos2.x - pos1.x) * Mathf.Rad2Deg + 180;
    }

    private static Vector2 GetVectorFromAngle(float angle, float len) {
        float cos = len * Mathf.Cos(angle * Mathf.Deg2Rad);
        float sin = len * Mathf.Sin(angle * Mathf.Deg2Rad);
        return new Vector2(cos, sin);
    }

    /// <summary>
    /// circular 0 gives the straight lerp between a and b, 1 gives the arc from CircularLerp, and
    /// values in between mix the two.
    /// </summary>
    public static Vector2 PartialCircularLerp(Vector2 a, Vector2 b, Vector2 around, float t, float circular) {
        Vector2 cl = CircularLerp(a, b, around, t);
        return Vector2.Lerp(Vector2.Lerp(a, b, t), cl, circular);
    }
    
    /// <summary>
    /// Interpolates the angle with Mathf.LerpAngle, which takes the shorter way round, and the
    /// radius linearly. Example: a (1,0), b (0,1), centre at the origin and t 0.5 give angles 360
    /// and 90; LerpAngle moves 45 degrees forward to 405, the radius stays 1, and the result is
    /// about (0.707, 0.707).
    /// </summary>
    public static Vector2 CircularLerp(Vector2 a, Vector2 b, Vector2 around, float t) {
        float a1 = GetRotation(a, around), a2 = GetRotation(b, around);
        
        float rotation = Mathf.LerpAngle(a1, a2, t);

        float d1 = Vector2.Distance(a, around);
        float d2 = Vector2.Distance(b, around);
        float dist = Mathf.Lerp(d1, d2, t);
        
        var v = GetVectorFromAngle(rotation, dist);
        return around + v;
    }
}
