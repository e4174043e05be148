/*
 * Shows one card per upgrade option and hides the unused cards. It sets a title from the option
 * count and the level, and fades the window in through its CanvasGroup over 0.33 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeWindow : MonoBehaviour
{

    public UpgradeCard[] UpgradeCards;
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI TipText;
    
    public void FadeIn()
    {
        StartCoroutine(FadeInCor());
    }

    IEnumerator FadeInCor()
    {
        var cg = GetComponent<CanvasGroup>();
        float fade = 0;
        cg.alpha = 0;
        float fadeDur = 0.33f;

        // Holds alpha at 0 for one frame before time starts to accumulate.
        yield return null;
        while (fade < fadeDur)
        {
            fade += Time.deltaTime;
            float p = Mathf.Clamp01(fade / fadeDur);
            cg.alpha = p;
            yield return null;
        }
        cg.alpha = 1;
        yield return null;
    }

    public void ShowOptions()
    {
        for (int i = 0; i < UpgradeCards.Length; ++i)
        {
            UpgradeCards[i].gameObject.SetActive(false);
        }

        var options = UpgradeManager.Instance.GetUpgradeOptions();
        // Options beyond the number of cards are dropped, and with no options every card stays
        // hidden.
        int count = Mathf.Min(UpgradeCards.Length, options.Count);
        for (int i = 0; i < count; ++i)
        {
            var upgrade = options[i];
            var card = UpgradeCards[i];
            card.gameObject.SetActive(true);

            card.Initialize(upgrade);
        }

        // Level 1 reads "Choose" and later levels read "Choose Upgrade". An empty option list
        // gives "Upgrades Maxed Out" whatever the level.
        TitleText.text = options.Count > 0 ? LevelManager.Instance.Level == 1 ? "Choose" : "Choose Upgrade" : "Upgrades Maxed Out";

        TipText.text = LevelManager.Instance.CurrentLevelInfo.TipText;
        TipText.gameObject.SetActive(false);
    }

}
