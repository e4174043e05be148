/*
 * Plain value bundle holding a count, a float value and a string payload.
 */
using UnityEngine;

public struct ActivationInfo
{
    public int count;
    public float value;
    public string data;
}
