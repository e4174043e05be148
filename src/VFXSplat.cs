/*
 * Splat effect that fades and scales its sprites over its lifetime. Initialize clears every
 * splat's color, and when Randomize is set it leaves only one randomly chosen splat active and
 * remembers it. Each Update counts down the inherited m_duration, maps the elapsed fraction
 * through ColorCurve for alpha and ScaleCurve for uniform scale, and applies the result either to
 * the chosen splat or to all splats. Destroy runs once the time runs out. Splats and
 * SplatTransforms are read by the same index, so SplatTransforms must have at least as many
 * entries as Splats.
 */
using UnityEngine;

public class VFXSplat : VFXBase
{
    public enum RotationMode
    {
        Random,
        Fixed,
        Given
    }
    public SpriteRenderer[] Splats;
    public Transform[] SplatTransforms;

    public AnimationCurve ColorCurve;
    public AnimationCurve ScaleCurve;
    public bool Randomize;
    public RotationMode RotMode;

    private SpriteRenderer m_current;
    private Transform m_currentTransform;

    public override void Initialize()
    {
        base.Initialize();

        foreach (SpriteRenderer sr in Splats)
        {
            // Every splat starts invisible, and Update then sets its alpha from the curve.
            sr.color = Color.clear;
        }

        if (Randomize)
        {
            // The int overload excludes the upper bound, so index falls in 0..Length-1; with no
            // splats nothing is chosen and m_current stays null.
            int index = Random.Range(0, Splats.Length);
            for (int i = 0; i < Splats.Length; ++i)
            {
                SpriteRenderer sr = Splats[i];
                // Deactivating the other transforms hides the unchosen splats, even though their
                // colors are never updated.
                SplatTransforms[i].gameObject.SetActive(index == i);
                if (index == i)
                {
                    m_current = sr;
                    m_currentTransform = SplatTransforms[i];
                }
            }
        }
    }

    public override void SetRotation(float rotation)
    {
        // Fixed mode ignores the requested angle and keeps the prefab's rotation.
        if (RotMode == RotationMode.Fixed)
        {
            return;
        }

        if (RotMode == RotationMode.Random)
        {
            // Random mode also discards the given angle and uses a fresh one between 0 and 360
            // degrees.
            rotation = Random.value * 360;
        }

        transform.rotation = Quaternion.Euler(0f, 0f, rotation);
    }

    private void Update()
    {
        m_duration -= Time.deltaTime;

        // Elapsed fraction from 0 to 1; with m_maxDuration 2 and m_duration 0.5 it gives 1 - 0.25
        // = 0.75.
        float scalar = 1.0f - Mathf.Clamp01(m_duration / m_maxDuration);

        float alpha = ColorCurve.Evaluate(scalar);

        float scale = ScaleCurve.Evaluate(scalar);

        Color color = Color.white;
        color.a = alpha;

        if (Randomize)
        {
            // Guards the case where Randomize found no splat to choose.
            if (m_current != null)
            {
                m_current.color = color;
                m_currentTransform.localScale = Vector3.one * scale;
            }
        }
        else
        {
            for (int i = 0; i < Splats.Length; ++i)
            {
                SpriteRenderer sr = Splats[i];
                Transform trans = SplatTransforms[i];
                sr.color = color;
                trans.localScale = Vector3.one * scale;
            }
        }

        if (m_duration <= 0)
        {
            Destroy();
        }
    }

    protected override void SetSpriteDepth(int depth)
    {
        // Each splat gets its own sort order, starting at depth and rising by one, so later splats
        // draw above earlier ones.
        foreach (SpriteRenderer sr in Splats)
        {
            try
            {
                sr.sortingOrder = depth;
            }
            catch (System.Exception e)
            {
                        Debug.LogWarning($"sortingOrder depth set error: {e.Message}\ntransform.parent: {transform.parent}");
            }
            ++depth;
        }
    }
}
