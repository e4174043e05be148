/*
 * Each time the object is enabled, Face shows a random sprite from faces; an empty array leaves
 * the sprite unchanged.
 */
using UnityEngine;

public class RandomFace : MonoBehaviour
{
    public Sprite[] faces;
    public SpriteRenderer Face;

    private void OnEnable()
    {
        Apply();
    }

    [ContextMenu("Apply")]
    public void Apply()
    {
        if (faces.Length > 0)
        {
            Face.sprite = faces[Random.Range(0, faces.Length)];
        }
    }
}
