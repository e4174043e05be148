/*
 * Only exposes a SpriteMask reference and has no behaviour of its own.
 */
using UnityEngine;

public class TerrainSplatBuddy : MonoBehaviour
{
    public SpriteMask Mask;
}
