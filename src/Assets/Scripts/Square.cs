using UnityEngine;

/// <summary>
/// A square of the board by its coordinates.
/// Two squares are equal when their coordinates are.
/// </summary>
public class Square
{
    public readonly int x;
    public readonly int y;

    public Square(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public Square(Square origin, int dx, int dy) : this(origin.x + dx, origin.y + dy)
    {
    }

    public Vector3 ToVector3()
    {
        return new Vector3(x, y, 0);
    }

    /// <summary>
    /// The square nearest to a position
    /// </summary>
    public static Square FromVector3(Vector3 position)
    {
        return new Square(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y));
    }

    public static bool operator ==(Square a, Square b)
    {
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
        {
            return ReferenceEquals(a, b);
        }
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(Square a, Square b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return this == obj as Square;
    }

    public override int GetHashCode()
    {
        return x * 7919 + y;
    }
}
