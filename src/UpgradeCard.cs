/*
 * Fills one upgrade card from an upgrade and its looked-up info, or blanks the card for null. A
 * click applies the stored upgrade if there is one, then closes the upgrade window and tells the
 * level manager a choice was made. Unlock upgrades show unlock text instead of the current and
 * next stat values.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UpgradeCard : MonoBehaviour, IPointerClickHandler
{

    public BMUpgrade Upgrade { get; private set; }

    public TextMeshProUGUI Name;
    public TextMeshProUGUI Description;
    public TextMeshProUGUI Rank;

    public TextMeshProUGUI CurrentStat;
    public TextMeshProUGUI NextStat;
    public TextMeshProUGUI UnlockText;

    public Image NextIcon;
    public Image Icon;
    public Image Card;

    public void Initialize(BMUpgrade upgrade)
    {
        // Blank card: the stat, unlock and next-icon objects are hidden; the card keeps its colour.
        if (upgrade == null)
        {
            Name.text = String.Empty;
            Description.text = String.Empty;
            Rank.text = String.Empty;
            Icon.gameObject.SetActive(false);
            CurrentStat.gameObject.SetActive(false);
            NextStat.gameObject.SetActive(false);
            UnlockText.gameObject.SetActive(false);
            NextIcon.gameObject.SetActive(false);
        }
        else
        {
            var info = UpgradeManager.Instance.GetInfo(upgrade.id);
            Name.text = info.FlavorName;
            Description.text = info.FlavorDescription;
            // Ranks are zero-based here, so rank 0 shows "Rank 1", and unlocks show no rank.
            Rank.text = upgrade.IsUnlock() ? String.Empty : $"Rank {(upgrade.rank + 1)}";
            // GetRarityIndex picks one entry of the config's colour list, which tints both the
            // rank text and the card.
            var color = GameManager.Instance.Config.RarityColors[upgrade.GetRarityIndex()];
            Rank.color = color;
            Card.color = color;

            CurrentStat.text = upgrade.ReportValueAtRank(upgrade.rank);
            // Previews one rank up; for example, rank 2 shows the value at rank 3.
            NextStat.text = upgrade.ReportValueAtRank(upgrade.rank + 1);

            CurrentStat.gameObject.SetActive(!upgrade.IsUnlock());
            NextStat.gameObject.SetActive(!upgrade.IsUnlock());
            UnlockText.gameObject.SetActive(upgrade.IsUnlock());
            NextIcon.gameObject.SetActive(!upgrade.IsUnlock());

            Icon.gameObject.SetActive(true);
            Icon.sprite = SpriteManager.Instance.GetSprite(info.SpriteId);
        }
        Upgrade = upgrade;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A blank card still closes the window and advances the level flow, but applies no
        // upgrade.
        if (Upgrade != null)
        {
           UpgradeManager.Instance.ActivateUpgrade(Upgrade);
        }
        
        WindowManager.Instance.CloseUpgradeWindow();
        LevelManager.Instance.UpgradeSelected();
    }
}
