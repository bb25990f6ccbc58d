namespace RiseOfAges.SimCore;

/// <summary>
/// A tile position on the city grid. Value equality lets tiles be compared and looked up in lists
/// and sets, which road and footprint checks rely on.
/// </summary>
public readonly struct Int2 : IEquatable<Int2>
{
    public Int2(int x, int y)
    {
        X = x;
        Y = y;
    }

    public int X { get; }

    public int Y { get; }

    public bool Equals(Int2 other) => X == other.X && Y == other.Y;

    public override bool Equals(object? obj) => obj is Int2 other && Equals(other);

    public override int GetHashCode() => unchecked((X * 397) ^ Y);

    public static bool operator ==(Int2 a, Int2 b) => a.Equals(b);

    public static bool operator !=(Int2 a, Int2 b) => !a.Equals(b);

    public override string ToString() => $"({X},{Y})";
}
