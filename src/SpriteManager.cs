/*
 * Singleton set in Awake that looks up sprites by name in one SpriteAtlas; the last instance to
 * wake replaces earlier ones.
 */
using UnityEngine;
using UnityEngine.U2D;

public class SpriteManager : MonoBehaviour
{
    public static SpriteManager Instance { get; private set; }

    public SpriteAtlas Atlas;

    private void Awake()
    {
        Instance = this;
    }

    public Sprite GetSprite(string spriteName)
    {
        return Atlas.GetSprite(spriteName);
    }
}
