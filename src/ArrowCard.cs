/*
 * Animates one card in the on-screen arrow queue. While Queued, the card eases toward its target
 * slot's position and scale and fades in. Shift lowers its index, and once the index is below zero
 * the card switches to Used, a short fading tumble with random velocity and spin. When the tumble
 * ends the card goes Invisible, and SetState hands it to the queue's pool through WindowManager,
 * where ResetCard readies it for reuse.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArrowCard : MonoBehaviour
{
    public Image Icon;
    public Transform m_target;
    public int index = 0; //Position in the queue
    public Projectile.ArrowType arrowType;
    public State m_state = State.Invisible;
    public string m_spriteId;

    private float m_freeFallTimer;
    private Vector3 m_freeFallVel;
    private float m_freeFallRotRate;
    private float m_freeFallRot;
    private float m_freeFallDur = 0.33f;
    private float m_freeFallScaleRate = 0.5f;

    public enum State
    {
        Invisible,
        Queued,
        Used
    }

    public void Update()
    {
        // Each frame covers 15% of the remaining gap, so the easing depends on frame rate: a
        // 100-unit gap shrinks to 85, then 72.25, and never fully closes.
        if (m_state == State.Queued)
        {
            Vector3 position = transform.localPosition;
            Vector3 toTarget = m_target.localPosition - position;
            position = position + toTarget * 0.15f;
            transform.localPosition = position;

            Icon.color = Color.Lerp(Icon.color, Color.white, 0.15f);

            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.Lerp(transform.localScale, m_target.localScale, 0.15f);
        }
        else if (m_state == State.Used)
        {
            m_freeFallTimer -= Time.deltaTime;

            if (m_freeFallTimer < 0f)
            {
                Icon.color = Color.clear;
                SetState(State.Invisible);
            }
            else
            {
                // Alpha falls linearly with the time left; for example, 0.165 s left of 0.33 gives
                // half opacity.
                float percent = m_freeFallTimer / m_freeFallDur;

                Color col = Color.white;
                col.a = percent;
                Icon.color = col;

                Vector3 position = transform.localPosition;
                // Gravity lowers the vertical velocity by 9.8 per second, about 0.16 per frame at
                // 60 fps. The velocity is then added to the position once per frame, without
                // scaling by time.
                m_freeFallVel.y -= 9.8f * Time.deltaTime;
                m_freeFallRot += m_freeFallRotRate * Time.deltaTime;
                position = position + m_freeFallVel;
                transform.localPosition = position;

                transform.localRotation = Quaternion.Euler(0f, 0f, m_freeFallRot);

                var scale = transform.localScale;
                scale += Vector3.one * m_freeFallScaleRate * Time.deltaTime;
                transform.localScale = scale;
            }
        }
        else
        {
            Icon.color = Color.clear;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// targetTrans defaults to null, so entering Used or Invisible also clears m_target. Queued
    /// needs a real target, because it snaps to that target straight away.
    /// </summary>
    public void SetState(State state, Transform targetTrans = null)
    {
        m_state = state;
        SetTarget(targetTrans);

        if (m_state == State.Used)
        {
            m_freeFallTimer = m_freeFallDur;
            m_freeFallRot = 0f;
            m_freeFallRotRate = Random.Range(100f, 150f);
            // The launch velocity always points left (x from -1.5 to -1.1) and up (y from 0.5 to
            // 1).
            m_freeFallVel = new Vector3(Random.Range(-1.5f, -1.1f), Random.Range(.5f, 1f), 0f);
        }
        else if (m_state == State.Queued)
        {
            Icon.color = Color.clear;
            transform.localPosition = m_target.transform.localPosition;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }
        else if (m_state == State.Invisible)
        {
            WindowManager.Instance.arrowQueue.Recycle(this);
        }
    }

    public void SetTarget(Transform trans)
    {
        m_target = trans;
    }

    public void SetArrowType (Projectile.ArrowType type)
    {
        arrowType = type;
        SetIcon(Projectile.GetSpriteIconName(type));
    }

    public void SetIcon (string spriteId)
    {
        m_spriteId = spriteId;
        Icon.sprite = SpriteManager.Instance.GetSprite(spriteId);
    }

    public void Shift()
    {
        // Index 0 is the front slot; dropping below it means the card has been fired and starts
        // its tumble.
        index--;

        if (index < 0)
        {
            SetState(State.Used);
        }
    }

    public void ResetCard()
    {
        index = -1;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
        Icon.color = Color.white;
    }
}
