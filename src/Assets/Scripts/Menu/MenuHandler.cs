/// <summary>
/// What the menu chose for the game to join.
/// </summary>
public class MenuHandler
{
    public static string RoomToJoin;
    public static bool RoomVisibility = true;
}
