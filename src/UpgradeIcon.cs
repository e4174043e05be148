/*
 * Shows an upgrade's sprite, found through its info's SpriteId, and shows its rank as plain text.
 * The stored id and rank are used only during this setup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UpgradeIcon : MonoBehaviour
{
    public Image Icon;
    public TextMeshProUGUI Rank;
    

    private string m_upgradeId;
    private int m_rank;

    public void Initialize(string upgradeId, int rank)
    {
        m_upgradeId = upgradeId;
        m_rank = rank;

        var info = UpgradeManager.Instance.GetInfo(m_upgradeId);
        Icon.sprite = SpriteManager.Instance.GetSprite(info.SpriteId);
        Rank.text = m_rank.ToString();
    }
}
