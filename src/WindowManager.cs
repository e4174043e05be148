/*
 * Singleton UI controller for fades, on-screen texts, the damage vignette and the game's windows.
 * Awake publishes Instance and sizes the canvas scaler and camera to the screen's aspect ratio.
 * Setter methods mostly store target colors or alphas, and Update eases the images and texts
 * toward them each frame; SetFadeColorInstant is the one that skips the easing. The damage
 * vignette combines a short flash set by ReportDamage with a steady tint that grows as
 * LevelManager reports low HP.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class WindowManager : MonoBehaviour
{
    public Camera GameCamera;
    public CanvasScaler canvasScaler;
    public TextMeshProUGUI DebugText;
    public GameObject Overlay;
    public TextMeshProUGUI GameOverText;
    public TextMeshProUGUI LevelText;
    public TextMeshProUGUI NarrativeText;
    public TextMeshProUGUI TipText;
    public GameObject NarrativeContinueButton;
    public UpgradeWindow upgradeWindow;
    public MainMenu mainMenu;
    public GameCompleteWindow gameCompleteWindow;
    public ArrowQueue arrowQueue;
    public SettingsWindow SettingsWindow;
    public GameplayHud GameplayHud;

    public static WindowManager Instance { get; private set; }
    public Image FadeImage;
    public Image DamageVignette;

    private Color m_fadeColor = Color.black;
    private Color m_gameOverTextColor = Color.clear;
    private float m_levelTextAlpha;

    /// <summary>
    /// Seconds left in the current damage flash; it counts down from damageCooldownMax.
    /// </summary>
    private float m_damageVignetteCooldown;
    private Color LastDamageColor;
    const float damageCooldownMax = 1.0f;
    public Image Vignette;

    private void Awake()
    {
        Instance = this;
        Overlay.SetActive(true);
        DamageVignette.gameObject.SetActive(false);
        FadeImage.color = m_fadeColor;
        // The image is set to opaque black, then the target is set to clear, so Update fades the
        // scene in from black.
        SetFadeColor(Color.clear);
        // The float cast avoids integer division; 1920x1080 gives about 1.7778, which takes the
        // wider branch.
        if ((float)Screen.width/Screen.height >= 1.777f)
        {
            //wider
            canvasScaler.matchWidthOrHeight = 1;
            GameCamera.orthographicSize = 5f;
        }
        else
        {
            //narrower i.e. taller/narrower 
            canvasScaler.matchWidthOrHeight = 0;
            GameCamera.orthographicSize = 6.55f;
        }

        // This also calls LevelManager.Instance.ContinueFromNarrativeText, so
        // LevelManager.Instance must already exist when Awake runs.
        HideNarrativeContinueButton();
    }

    private void Update()
    {
        // Each frame closes 10% of the remaining gap to the target, giving an eased rather than
        // linear fade.
        FadeImage.color = Color.Lerp(FadeImage.color, m_fadeColor, 0.1f);
        GameOverText.color = Color.Lerp(GameOverText.color, m_gameOverTextColor, 0.25f);

        // Only alpha is targeted, and RGB keeps the current value, so level, narrative and tip
        // text all fade to the shared m_levelTextAlpha.
        Color targetLevelTextColor = LevelText.color;
        targetLevelTextColor.a = m_levelTextAlpha;
        var targetNarrativeTextColor = NarrativeText.color;
        targetNarrativeTextColor.a = m_levelTextAlpha;
        var targetTipTextColor = TipText.color;
        targetTipTextColor.a = m_levelTextAlpha;
        LevelText.color = Color.Lerp(LevelText.color, targetLevelTextColor, 0.15f);
        NarrativeText.color = Color.Lerp(NarrativeText.color, targetNarrativeTextColor, 0.15f);
        TipText.color = Color.Lerp(TipText.color, targetTipTextColor, 0.15f);

        // Vignette follows the eased fade color, not the raw target.
        Vignette.color = FadeImage.color;
        StepDamageVignette();
    }


    public void ReportDamage(int damageTaken)
    {
        const float maxDamageDetect = 20;
        // The int divided by the float gives a float; 10 damage gives Clamp01(0.5), so ratio is
        // 0.83, and 20 or more gives 1.
        float ratio = Mathf.Lerp(0.66f, 1f, Mathf.Clamp01(damageTaken/maxDamageDetect));
        LastDamageColor = Color.Lerp(Color.clear, GameManager.Instance.Config.DamageColor, ratio);
        // Each hit restarts a full one-second flash.
        m_damageVignetteCooldown = damageCooldownMax;
    }

    private void StepDamageVignette()
    {
        const float damageDangerLevel = 0.4f;
        // Once the level is over, HP counts as full, so only a flash still running keeps the
        // vignette on.
        float hp = LevelManager.Instance.IsLevelOver()? 1f : LevelManager.Instance.GetHpPercent();
        bool active = m_damageVignetteCooldown > 0 || hp <= damageDangerLevel;
        if (active) 
        {
            // Below 40% HP the resting alpha rises linearly; at hp 0.2 it is Lerp(0, 0.75, 0.5) =
            // 0.375, and at hp 0.4 or above it is 0.
            float alphaTargetDuringCriticalHp = Mathf.Lerp(0, 0.75f,  Mathf.Clamp01(1 - hp/damageDangerLevel));
            DamageVignette.gameObject.SetActive(true);
            //lerp alpha
            m_damageVignetteCooldown -= Time.deltaTime;
            if (m_damageVignetteCooldown < 0)
            {
                m_damageVignetteCooldown = 0;
            }
            Color clearRed = GameManager.Instance.Config.DamageColor;
            clearRed.a = 0;
            // Right after a hit the cooldown is 1, so targetLerp is 1; it then decays toward the
            // critical-HP floor, for example 0.375 + 0.625 × 0.5 at half cooldown.
            float targetLerp = Mathf.Lerp(alphaTargetDuringCriticalHp, 1, Mathf.Clamp01(m_damageVignetteCooldown/damageCooldownMax));
            // Blends from a fully transparent DamageColor toward the color of the last hit.
            DamageVignette.color = Color.Lerp(clearRed, LastDamageColor, targetLerp);
        }
        else
        {
            DamageVignette.gameObject.SetActive(false);
        }
    }
    
    public void SetFadeColorInstant(Color color)
    {
        // This sets the target and the current color together, so Update has nothing left to ease.
        FadeImage.color = m_fadeColor = color;
        Vignette.color = color;
    }

    public void SetFadeColor(Color color)
    {
        m_fadeColor = color;
    }

    public void SetGameOverText(string text, Color color)
    {
        GameOverText.text = text;
        m_gameOverTextColor = color;
    }

    public void SetGameOverTextColor(Color color)
    {
        m_gameOverTextColor = color;
    }
    public void SetLevelText(string text, float alpha)
    {
        LevelText.text = text;
        m_levelTextAlpha = alpha;
    }

    public void SetNarrativeText(string text, string tipText = "")
    {
        NarrativeText.text = text;
        // An empty tip leaves the tip line blank instead of showing a lone "Tip: ".
        TipText.text = string.IsNullOrEmpty(tipText) ? string.Empty : "Tip: " + tipText;

        // The continue button appears if either the narrative text or the tip has content.
        NarrativeContinueButton.SetActive(!string.IsNullOrEmpty(text) || !string.IsNullOrEmpty(tipText));
    }

    public void HideNarrativeContinueButton()
    {
        NarrativeContinueButton.SetActive(false);
        LevelManager.Instance.ContinueFromNarrativeText();
    }

    public bool NarrativeContinueButtonVisible()
    {
        return NarrativeContinueButton.activeSelf;
    }

    public void SetLevelTextColor(float alpha)
    {
        m_levelTextAlpha = alpha;
    }

    public void ShowUpgradeWindow()
    {
        // The window object is activated before FadeIn and ShowOptions run on it.
        upgradeWindow.gameObject.SetActive(true);
        upgradeWindow.FadeIn();
        upgradeWindow.ShowOptions();
    }
    public bool UpgradeWindowVisible()
    {
        return upgradeWindow.gameObject.activeSelf;
    }
    public void CloseUpgradeWindow()
    {
        upgradeWindow.gameObject.SetActive(false);
    }

    public void HideArrowQueue()
    {
        arrowQueue.gameObject.SetActive(false);
    }
    public void InitializeArrowQueue(int arrowCount, int slotCount)
    {
        arrowQueue.gameObject.SetActive(true);
        arrowQueue.Initialize(arrowCount, slotCount);
    }

    public void ShowMainMenu()
    {
        DebugText.text = "";
        mainMenu.Show();
        // This uses the static GameplayHud.Instance rather than the GameplayHud field.
        GameplayHud.Instance.ClearUprades();
    }

    public void ShowGameComplete(string stats)
    {
        gameCompleteWindow.gameObject.SetActive(true);
        gameCompleteWindow.StatsText.text = stats;
    }

    public void OpenSettings()
    {
        SettingsWindow.Open();
        GameManager.Instance.Pause();
        // The toggle is refreshed from GameManager's actual pause state rather than assumed, and
        // the same is done in CloseSettings.
        GameplayHud.TogglePause.SetState(GameManager.Instance.IsPaused(), false);
    }

    public void CloseSettings()
    {
        SettingsWindow.Close();
        GameManager.Instance.Unpause();
        GameplayHud.TogglePause.SetState(GameManager.Instance.IsPaused(), false);
    }
}
