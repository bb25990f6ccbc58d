using System.Globalization;

namespace RiseOfAges.SimCore;

/// <summary>
/// Fixed-point number with three decimal places (Raw 1000 is 1.0). The simulation uses it instead of
/// floating point so every machine computes the same bits: all arithmetic is integer, truncates
/// toward zero like the comments in the balance expect, and is checked so an overflow throws
/// rather than wrapping into a plausible wrong value.
/// </summary>
public readonly struct Fix : IEquatable<Fix>, IComparable<Fix>
{
    private const long Scale = 1000;

    public Fix(long raw)
    {
        Raw = raw;
    }

    public long Raw { get; }

    public static Fix Zero => new(0);

    public static Fix One => new(Scale);

    public static Fix FromInt(int value) => new(checked(value * Scale));

    /// <summary>
    /// Truncates toward zero, so 1/3 is 0.333 and -1/3 is -0.333.
    /// </summary>
    public static Fix FromRatio(int numerator, int denominator)
    {
        if (denominator == 0)
        {
            throw new DivideByZeroException();
        }

        return new Fix(checked(numerator * Scale) / denominator);
    }

    /// <summary>
    /// Used only when reading balance files; digits beyond the third decimal are truncated.
    /// </summary>
    public static Fix FromDecimal(decimal value) => new(checked((long)decimal.Truncate(value * Scale)));

    public static Fix Min(Fix a, Fix b) => a.Raw <= b.Raw ? a : b;

    public static Fix Max(Fix a, Fix b) => a.Raw >= b.Raw ? a : b;

    /// <summary>
    /// Rounds down, also for negative values: -0.5 floors to -1.
    /// </summary>
    public int FloorToInt()
    {
        var whole = Raw / Scale;
        if (Raw < 0 && Raw % Scale != 0)
        {
            whole--;
        }

        return checked((int)whole);
    }

    public static Fix operator +(Fix a, Fix b) => new(checked(a.Raw + b.Raw));

    public static Fix operator -(Fix a, Fix b) => new(checked(a.Raw - b.Raw));

    public static Fix operator -(Fix a) => new(checked(-a.Raw));

    /// <summary>
    /// 4 * 1.25 gives 5; the product of the raws is scaled back down with truncation.
    /// </summary>
    public static Fix operator *(Fix a, Fix b) => new(checked(a.Raw * b.Raw) / Scale);

    /// <summary>
    /// 25 / 10 gives 2.5; dividing by zero throws like integer division.
    /// </summary>
    public static Fix operator /(Fix a, Fix b) => new(checked(a.Raw * Scale) / b.Raw);

    public static bool operator <(Fix a, Fix b) => a.Raw < b.Raw;

    public static bool operator >(Fix a, Fix b) => a.Raw > b.Raw;

    public static bool operator <=(Fix a, Fix b) => a.Raw <= b.Raw;

    public static bool operator >=(Fix a, Fix b) => a.Raw >= b.Raw;

    public static bool operator ==(Fix a, Fix b) => a.Raw == b.Raw;

    public static bool operator !=(Fix a, Fix b) => a.Raw != b.Raw;

    public bool Equals(Fix other) => Raw == other.Raw;

    public override bool Equals(object? obj) => obj is Fix other && Equals(other);

    public override int GetHashCode() => Raw.GetHashCode();

    public int CompareTo(Fix other) => Raw.CompareTo(other.Raw);

    /// <summary>
    /// Prints the exact value with invariant digits (12.5, -0.001, 3), as summaries and logs show it.
    /// </summary>
    public override string ToString()
    {
        return (Raw / (decimal)Scale).ToString("0.###", CultureInfo.InvariantCulture);
    }
}
