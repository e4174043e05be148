/*
 * Eases a pushed object toward a new position, rotation and scale, and can snap it back to where
 * it started. DeltaRock only sets targets, and the owner must call UpdateRock every frame to move
 * the object. An empty sibling made in Awake copies the rock's position and rotation but not its
 * scale, so objects parented to it do not grow with the rock.
 */
using UnityEngine;

public class RockPusher : MonoBehaviour
{
    public string BoulderPrefabKey = "Boulder";
    public bool CanBePushed = true;

    private Vector3 m_origPos;
    private Quaternion m_origRotation;
    private Vector3 m_origScale;

    private Vector3 m_targetPos;
    private Quaternion m_targetRotation;
    private Vector3 m_targetScale;

    private float m_lerpDur;
    private const float lerpSpeed = 0.35f;

    private GameObject m_stickBuddy;

    private void Awake()
    {
        m_origPos = transform.position;
        m_origRotation = transform.rotation;
        m_origScale = transform.localScale;

        // The companion is parented to the rock's own parent, so it shares the rock's space
        // without taking on its scale.
        m_stickBuddy = new GameObject();
        m_stickBuddy.name = string.Format("{0}_stickBuddy", name);
        m_stickBuddy.transform.SetParent(transform.parent);
        m_stickBuddy.transform.localPosition = transform.localPosition;
        m_stickBuddy.transform.localRotation = transform.localRotation;
    }

    public void ResetRock()
    {
        m_targetPos = m_origPos;
        m_targetRotation = m_origRotation;
        m_targetScale = m_origScale;

        transform.position = m_targetPos;
        transform.rotation = m_targetRotation;
        transform.localScale = m_targetScale;
        m_stickBuddy.transform.position = m_targetPos;
        m_stickBuddy.transform.rotation = m_targetRotation;
    }

    public void DeltaRock(Vector3 posDelta, float sizeDelta, float rotation)
    {
        if (!CanBePushed)
        {
            return;
        }

        // Targets are relative to the current pose, so pushes stack; sizeDelta multiplies the
        // scale, so 1.1 makes the object 10% bigger.
        m_lerpDur = 1.5f;
        m_targetPos = transform.position + posDelta;
        m_targetRotation = Quaternion.Euler(0f, 0f, transform.rotation.eulerAngles.z + rotation);
        m_targetScale = transform.localScale * sizeDelta;
    }

    public void UpdateRock()
    {
        if (m_lerpDur > 0)
        {
            m_lerpDur -= Time.deltaTime;

            // For 1.5 seconds after the last push, each call covers 35% of the remaining gap.
            m_stickBuddy.transform.position = transform.position = Vector3.Lerp(transform.position, m_targetPos, lerpSpeed);
            m_stickBuddy.transform.rotation = transform.rotation = Quaternion.Lerp(transform.rotation, m_targetRotation, lerpSpeed);
            transform.localScale = Vector3.Lerp(transform.localScale, m_targetScale, lerpSpeed);
        }
    }

    public Transform GetStickInBuddy()
    {
        return m_stickBuddy.transform;
    }
}
