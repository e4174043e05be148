/*
 * On enable, sets the z rotation to InitialAngle plus a random angle from AngleRange; the default
 * zero range gives exactly InitialAngle.
 */
using UnityEngine;

public class RandomRotation : MonoBehaviour
{
    public Vector2 AngleRange = Vector2.zero;
    public float InitialAngle = 0.0f;

    [ContextMenu("Apply")]
    public void Apply()
    {
        transform.localRotation = Quaternion.Euler(0f, 0f, InitialAngle + Random.Range(AngleRange.x, AngleRange.y));
    }

    private void OnEnable()
    {
        Apply();
    }
}
