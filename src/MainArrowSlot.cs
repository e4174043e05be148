/*
 * Applies one colour to every image in HighlightImages, tinting the whole highlight at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainArrowSlot : MonoBehaviour
{
    public Image[] HighlightImages;

    public void SetColor(Color color)
    {
        foreach(var img in HighlightImages)
        {
            img.color = color;
        }
    }
}
