/*
 * Every frame, sets each effect's ParentScale to twice the x local scale, so a scale of 0.5 gives
 * 1.
 */
using UnityEngine;
using UnityEngine.VFX;

public class TracerScaleHelper : MonoBehaviour
{
    public VisualEffect[] vfxs;

    private void Update()
    {
        foreach (var v in vfxs)
        {
            v.SetFloat("ParentScale", transform.localScale.x * 2f);
        }
    }
}
