/*
 * On enable, scales uniformly by a random factor from ScaleRange; the default range gives a scale
 * of 1.
 */
using UnityEngine;

public class RandomScale : MonoBehaviour
{
    public Vector2 ScaleRange = Vector2.one;

    [ContextMenu("Apply")]
    public void Apply()
    {
        transform.localScale = Vector3.one * Random.Range(ScaleRange.x, ScaleRange.y);
    }

    private void OnEnable()
    {
        Apply();
    }
}
