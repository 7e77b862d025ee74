using UnityEngine;

public static class SkinContainer
{
    /// <summary>
    /// The sprite at folder/name in Resources, else the fallback
    /// </summary>
    public static Sprite GetSprite(string folder, string name, Sprite fallback)
    {
        Sprite sprite = Resources.Load<Sprite>(folder + "/" + name);
        return sprite != null ? sprite : fallback;
    }
}
