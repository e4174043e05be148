using UnityEngine;

/// <summary>
/// Keeps a flame turned to Rotation (degrees around z) every frame. With GlobalRotationOffset the
/// angle is in world space, so the flame keeps one orientation however its parent turns;
/// without it the angle is relative to the parent, so the flame turns with it.
/// </summary>
public class VFXFireAnimator : MonoBehaviour
{
    public bool GlobalRotationOffset = false;
    public float Rotation = 0f;

    /// <summary>
    /// Runs after the parent has moved in Update, so the flame ends each frame at its angle.
    /// </summary>
    void LateUpdate()
    {
        if (GlobalRotationOffset)
        {
            transform.rotation = Quaternion.Euler(0f, 0f, Rotation);
        }
        else
        {
            transform.localRotation = Quaternion.Euler(0f, 0f, Rotation);
        }
    }
}
