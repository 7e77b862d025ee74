using UnityEngine;

public static class SkinManager
{
    /// <summary>
    /// The sprite name of the selected skin for a piece, by default the piece's own
    /// </summary>
    public static string GetSelected(string piece)
    {
        return PlayerPrefs.GetString("skin_" + piece, piece);
    }

    /// <summary>
    /// Counts one more finished match
    /// </summary>
    public static void MatchComplete()
    {
        PlayerPrefs.SetInt("matches_complete", PlayerPrefs.GetInt("matches_complete", 0) + 1);
    }
}
