/*
 * Tracks which Enemy holds a ground slot and tints the slot's sprite to show whether it is taken.
 */
using UnityEngine;

public class GroundSlot : MonoBehaviour
{
    public SpriteRenderer sprite;
    public Color OccupiedSlotColor = Color.cyan;
    public Color EmptySlotColor;

    public Enemy OccupiedBy;

    public void Occupy(Enemy occupant)
    {
        // The current holder is told to leave its slots before the newcomer takes over.
        if (OccupiedBy != null)
        {
            OccupiedBy.ExitOccupiedSlots();
        }
        OccupiedBy = occupant;
        sprite.color = OccupiedSlotColor;
    }

    public void Clear()
    {
        OccupiedBy = null;
        sprite.color = EmptySlotColor;
    }
    public bool IsEmpty()
    {
        return OccupiedBy == null;
    }

    public bool CanOccupy(int slotPriority)
    {
        // A lower number wins: an occupant with priority 3 yields to 1, but an equal priority
        // cannot displace it.
        return IsEmpty() || OccupiedBy.GroundSlotPriority > slotPriority;
    }
}
