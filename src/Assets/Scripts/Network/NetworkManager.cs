/// <summary>
/// Connects to Photon first if not yet connected, then asks to join the named room, creating it
/// with the given visibility if needed.
/// </summary>
public static class NetworkManager
{
    public const string GameVersion = "1.0";

    public static void JoinOrCreateRoom(string room, bool visible)
    {
        if (!PhotonNetwork.connected)
        {
            PhotonNetwork.ConnectUsingSettings(GameVersion);
        }
        PhotonNetwork.JoinOrCreateRoom(room, new RoomOptions { IsVisible = visible }, TypedLobby.Default);
    }
}
