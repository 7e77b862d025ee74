/// <summary>
/// A piece of a level: where it starts, what it is and whose it is.
/// </summary>
public class PieceRepresentation
{
    public enum ColorType
    {
        White,
        Black
    }

    public enum PieceType
    {
        Pawn,
        Knight,
        Bishop,
        Rook,
        Queen,
        King
    }

    public Square Square { get; private set; }
    public PieceType Piece { get; private set; }
    public ColorType Color { get; private set; }

    public PieceRepresentation(Square square, PieceType piece, ColorType color)
    {
        Square = square;
        Piece = piece;
        Color = color;
    }
}
