/*
 * Places an object at a random height below its starting local position each time it is enabled.
 * In Always mode it moves again at random intervals drawn from ChangeFrequency.
 */
using UnityEngine;

public class GroundPointRandomizer : MonoBehaviour
{
    public Vector2 Range = new Vector2(-1f, 1f);
    Vector3 m_origPos;
    float m_changeDur;
    public Vector2 ChangeFrequency = new Vector2(2f, 3f);
    public RandomMode FrequencyOffsetMode;

    public enum RandomMode
    {
        AtStart,
        Always
    }

    void Awake()
    {
        m_origPos = transform.localPosition;
    }

    void OnEnable()
    {
        RandomizePos();
    }

    void RandomizePos()
    {
        var pos = m_origPos;
        // Only y is replaced, drawn between the negated Range values; x and z keep their values
        // and the original y is dropped.
        pos.y = Random.Range(-Range.x, -Range.y);
        transform.localPosition = pos;
    }

    void Update()
    {
        if (FrequencyOffsetMode != RandomMode.Always)
        {
            return;
        }

        // The timer starts at zero, so in Always mode the first Update randomizes again straight
        // after OnEnable.
        m_changeDur -= Time.deltaTime;
        if (m_changeDur <= 0f)
        {
            m_changeDur = Random.Range(ChangeFrequency.x, ChangeFrequency.y);
            RandomizePos();
        }
    }

}
