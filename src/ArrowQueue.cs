/*
 * Keeps a row of arrow cards matched to the projectile deck and lays out the slots they move to.
 * Start builds the slots, slot 0 from the main-slot prefab, and Initialize must run after it: it
 * recycles the current cards, deals one card per leading deck entry and places the active slots.
 * ShiftCards moves each card one slot forward, AddNewCard fills a slot from the pool, and cards
 * return themselves through Recycle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ArrowQueue : MonoBehaviour
{
    public List<ArrowCard> m_cards = new List<ArrowCard>();
    public List<ArrowCard> m_cardPool = new List<ArrowCard>();
    private List<GameObject> m_targetSlots = new List<GameObject>();
    public GameObject ReloadProgressGroup;
    public Image ReloadProgress;
    public GameObject CardPrefab;
    public GameObject SlotPrefab;
    public GameObject MainSlotPrefab;
    public Color MainSlotColor;
    public Color MainSlotReadyColor;

    private MainArrowSlot m_mainArrowSlot;
    const float spacing = 40f;
    const float firstSlotScale = 2.3f;
    const float inQueueSlotScale = 1.7f;
    private static int cardInstanceCount = 0;

    private void Start()
    {
        for (int i = 0; i < BMUpgrade_ArrowMax.MAX_SLOTS; i++)
        {
            GameObject slot = Instantiate(i == 0 ? MainSlotPrefab : SlotPrefab, transform);
            slot.gameObject.SetActive(false);
            m_targetSlots.Add(slot);
        }

        m_mainArrowSlot = m_targetSlots[0].GetComponent<MainArrowSlot>();
    }

    public void Initialize(int arrowCount, int slotCount)
    {
        Clear();

        for (int i = 0; i < arrowCount; i++)
        {
            AddNewCard(GameManager.Instance.ProjectileDeck[i], i);
        }

        //arrow slots indicating where the upcoming arrows go
        int arrowMax = UpgradeManager.Instance.ArrowMax;
        // For example, with arrowMax 3: 2 * 40 * 1.7 = 136, plus 92, minus 46, minus 34 gives 148,
        // so the first slot starts at -74.
        float totalWidth = (arrowMax - 1) * spacing * inQueueSlotScale + 92;
        totalWidth -= 46;
        if (arrowMax > 1) { totalWidth -= 34; }
        float currentLength = -totalWidth / 2;
        float slotOffset = 20;

        for (int i = 0; i < m_targetSlots.Count; i++)
        {
            GameObject slot = m_targetSlots[i];

            if (i < slotCount)
            {
                slot.gameObject.SetActive(true);

                float localScale = i == 0 ? firstSlotScale : inQueueSlotScale;

                // Each slot advances by its scale times 20 before and after it is placed. With
                // three slots, slot 0 (scale 2.3) sits at -74, slot 1 (scale 1.7) at 6 and slot 2
                // at 74, centred on zero.
                if (i > 0)
                {
                    currentLength += localScale * slotOffset;
                }

                slot.transform.localPosition = new Vector3(currentLength, 0, 0);
                currentLength += localScale * slotOffset;
                slot.transform.localScale = Vector3.one * localScale;
            }
            else
            {
                slot.gameObject.SetActive(false);
            }
        }

        // The reload indicator is placed over the first slot and made the last sibling, so it
        // draws above the siblings created before it.
        ReloadProgressGroup.transform.localPosition = m_targetSlots[0].transform.localPosition;
        ReloadProgressGroup.transform.SetAsLastSibling();
    }

    private ArrowCard MakeCard()
    {
        // The counter is static, so card names stay unique across every queue for the whole run.
        cardInstanceCount++;
        ArrowCard card = Instantiate(CardPrefab, transform).GetComponent<ArrowCard>();
        card.name = "ArrowCard_" + cardInstanceCount;

        return card;
    }

    public void ShiftCards()
    {
        ArrowCard toBeUsed = null;

        foreach (ArrowCard card in m_cards)
        {
            card.Shift();

            if (card.index >= 0) //if it shifted, reassign its target
            {
                card.SetTarget(m_targetSlots[card.index].transform);
            }
            else
            {
                toBeUsed = card; //otherwise, it will be removed
            }
        }

        // The card is removed after the loop because changing m_cards inside foreach would throw.
        // The removed card keeps playing its Used tumble until it recycles itself.
        m_cards.Remove(toBeUsed);
    }

    /// <summary>
    /// Gets a new card and adds it to the right slot
    /// </summary>
    public void AddNewCard(Projectile.ArrowType type, int index)
    {
        ArrowCard card = GetCardInstance();
        card.gameObject.SetActive(true);
        card.SetArrowType(type);
        card.index = index;
        // index must be a valid slot. The arrow type is set first so the icon is ready when the
        // card fades in.
        card.SetState(ArrowCard.State.Queued, m_targetSlots[index].transform);
        m_cards.Add(card);
    }

    public void Recycle(ArrowCard card)
    {
        // Cards reach this method from ArrowCard.SetState(Invisible), so every pooled card is
        // inactive, white and at index -1.
        card.ResetCard();
        card.gameObject.SetActive(false);
        m_cardPool.Add(card);
    }

    public void Clear()
    {
        foreach(ArrowCard card in m_cards)
        {
            // SetState(Invisible) already sends the card to the pool. Cards that left m_cards by
            // shifting are not touched here and recycle themselves when their tumble ends.
            card.SetState(ArrowCard.State.Invisible);
            card.gameObject.SetActive(false);
        }

        m_cards.Clear();
    }

    private ArrowCard GetCardInstance()
    {
        // The oldest pooled card is reused first; a new card is instantiated only when the pool is
        // empty.
        if (m_cardPool.Count > 0)
        {
            ArrowCard card = m_cardPool[0];
            m_cardPool.RemoveAt(0);
            return card;
        }

        return MakeCard();
    }

    private void Update()
    {
        GameManager gm = GameManager.Instance;

        if (ReloadProgress != null)
        {
            var reloadPercent = gm.GetReloadPercent();

            // The reload indicator shows only while the level is running and the reload percent is
            // below 1.
            ReloadProgressGroup.SetActive(!LevelManager.Instance.IsLevelOver() && reloadPercent < 1f);
            ReloadProgress.fillAmount = reloadPercent;
        }
    }
}
