/*
 * Shows the main menu with Play, an optional Resume, the day reached and, when resuming is
 * possible, a centred row of saved upgrade icons. Both start handlers start the level manager,
 * then GameManager, and hide both buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class MainMenu : MonoBehaviour
{
    public GameObject PlayButton;
    public GameObject ResumeButton;
    public TextMeshProUGUI LevelLabel;

    public List<UpgradeIcon> m_upgradeIcons = new List<UpgradeIcon>();
    public GameObject UpgradeIconContainer;

    public void Show()
    {
        gameObject.SetActive(true);
        PlayButton.SetActive(true);

        // Resume is offered only in Campaign mode, past day 1, and no later than the last level.
        bool hasResume = GameManager.Instance.Config.levelMode == GameConfig.LevelMode.Campaign && GameManager.Instance.PlayerData.levelReached > 1 &&
            GameManager.Instance.PlayerData.levelReached <= LevelManager.Instance.GetLastLevel();

        ResumeButton.SetActive(hasResume);

        int level = GameManager.Instance.PlayerData.levelReached;
        // Any level at or past the last one reads "The Final Day"; earlier levels show "Day"
        // followed by the number.
        string levelText = level >= LevelManager.Instance.GetLastLevel() ? "The Final Day" : $"Day {level}";
        LevelLabel.text = levelText;

        RenderUpgrades(hasResume);
    }

    public void OnClickPlay()
    {
        AudioManager.Click();
        LevelManager.Instance.StartFromMainMenu();
        GameManager.Instance.StartFromBeginning();
        PlayButton.SetActive(false);
        ResumeButton.SetActive(false);
    }

    public void OnClickResume()
    {
        AudioManager.Click();
        LevelManager.Instance.StartFromMainMenu();
        GameManager.Instance.ResumeFromSave();
        PlayButton.SetActive(false);
        ResumeButton.SetActive(false);
    }

    public void RenderUpgrades(bool hasResume)
    {
        // Icons shown before go back to PrefabManager on every call, even when no new icons are
        // drawn.
        foreach (UpgradeIcon i in m_upgradeIcons)
        {
            PrefabManager.Instance.ReleaseInstance("UpgradeIcon", i.gameObject);
        }

        m_upgradeIcons.Clear();

        if (hasResume)
        {
            float dist = 108f;
            // The row is centred on zero: three upgrades start at -108 and step by 108, landing at
            // -108, 0 and 108.
            Vector3 pos = new Vector3(
                -dist * (GameManager.Instance.PlayerData.upgrades.Count - 1) / 2f,
                0f, 
                0f);

            foreach (UpgradeSaveData data in GameManager.Instance.PlayerData.upgrades)
            {
                UpgradeIcon icon = 
                    PrefabManager.Instance.GetInstance("UpgradeIcon").GetComponent<UpgradeIcon>();
                icon.transform.SetParent(UpgradeIconContainer.transform);
                icon.Initialize(data.id, data.rank);
                icon.transform.localScale = Vector3.one;
                icon.transform.localPosition = pos;
                pos.x += dist; //force all upgrades to be in a line, x only

                m_upgradeIcons.Add(icon);

                icon.gameObject.SetActive(true);
            }
        }
    }
}
