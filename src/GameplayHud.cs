/*
 * Drives the in-game HUD: fixed-width bars and counters for health, wave and boss progress, the
 * sound and pause toggles, the objective widget, a two-column grid of upgrade icons, and two timed
 * text fades. Awake publishes the singleton and wires the toggles; Start restores the saved sound
 * state and follows GameManager pause changes. The wave-name and don't-shoot texts each run
 * through at most one coroutine at a time, kept in a field so a new call or a clear can stop it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameplayHud : MonoBehaviour
{
    public static GameplayHud Instance { get; internal set; }

    public ToggleButton ToggleSound;
    public ToggleButton TogglePause;
    public GameObject PauseBlocker;
    public Image HpBar;
    public TextMeshProUGUI HpText;
    public Image WaveBar;
    public TextMeshProUGUI WaveText;
    public TextMeshProUGUI WaveTimeText;
    public TextMeshProUGUI GameTimeText;
    public GameObject BossBarContainer;
    public Image BossBar;
    public TextMeshProUGUI BossText;
    public GameObject ObjectiveWidget;
    public TextMeshProUGUI ObjectiveText;
    public Image ObjectiveIcon;
    public Image ObjectiveFailedIcon;
    /// <summary>
    /// Captured in Awake before any animation; the wave-name vertical offsets are added to this
    /// world position.
    /// </summary>
    private Vector3 m_origWaveTextPos;

    public GameObject UpgradeIconContainer;
    private List<UpgradeIcon> m_upgradeIcons = new List<UpgradeIcon>();

    public TextMeshProUGUI WaveNameText;
    private float m_waveNameTimer = 0f;
    private const float WAVE_NAME_TIME = 6f;
    
    /// <summary>
    /// The fade curve is also used for the don't-shoot text. By default it runs from fully visible
    /// to invisible.
    /// </summary>
    public AnimationCurve WaveNameFadeCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
    public AnimationCurve WaveNameYOffsetCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
    public AnimationCurve WaveNameScaleCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
    private Coroutine m_waveNameCor;

    private Coroutine m_dontShootCor;
    private float m_dontShootTimer = 0f;
    private const float DONT_SHOOT_TIME = 2f;
    public TextMeshProUGUI DontShootText;

    private void Awake()
    {
        m_origWaveTextPos = WaveNameText.transform.position;

        ToggleSound.OnToggleChange += OnToggleSound;
        TogglePause.OnToggleChange += OnTogglePause;

        Instance = this;

        DontShootText.alpha = 0f;
    }

    private void Start()
    {
        // The false argument avoids raising OnToggleChange, so loading doesn't save again.
        ToggleSound.SetState(GameManager.Instance.PlayerData.SoundOn, false);
        GameManager.Instance.OnPauseChange += OnPauseChange;
        PauseBlocker.SetActive(GameManager.Instance.IsPaused());
    }

    public void ClearWaveName()
    {
        WaveNameText.alpha = 0f;
        WaveNameText.text = string.Empty;
        StopWaveNameCor();
    }

    public void UpdateHp(int hp, int hpMax)
    {
        // Width is the clamped ratio times 188, so 50 of 200 HP gives 47; the height is kept as it
        // is.
        var size = HpBar.rectTransform.sizeDelta;
        HpBar.rectTransform.sizeDelta = 
            new Vector2(Mathf.Clamp01((float)hp/ hpMax) * 188f, size.y);
        HpText.text = string.Format("{0} / {1}", hp, hpMax);
    }

    public void UpdateWave(int count, int max)
    {
        var size = WaveBar.rectTransform.sizeDelta;
        WaveBar.rectTransform.sizeDelta = new Vector2(
            Mathf.Clamp01((float)count / max) * 188f, 
            size.y);
        WaveText.text = $"{count} / {max}";
    }

    public void UpdateWaveTimeText(string str)
    {
        WaveTimeText.text = str;
    }

    public void UpdateGameTimeText(string str)
    {
        GameTimeText.text = str;
    }

    public void UpdateBossHp(int count, int max)
    {
        // Any update reveals the boss bar, whose full width of 376 is twice that of the other
        // bars.
        ShowBossBar();
        var size = BossBar.rectTransform.sizeDelta;
        BossBar.rectTransform.sizeDelta = new Vector2(
            Mathf.Clamp01((float)count / max) * 376f,
            size.y);
        // A count of zero or below reads DEFEATED instead of a number.
        BossText.text = count <= 0 ? "DEFEATED" : string.Format("{0} / {1}", count, max);
    }

    public void ShowBossBar()
    {
        BossBarContainer.SetActive(true);
    }

    public void HideBossBar()
    {
        BossBarContainer.SetActive(false);
    }

    public void OnClickSettings()
    {
        WindowManager.Instance.OpenSettings();
    }

    private void OnToggleSound(bool soundOn)
    {
        GameManager.Instance.PlayerData.SoundOn = soundOn;
        // The choice is saved right away, then applied to audio by muting or unmuting everything.
        GameManager.Instance.SavePlayer();

        if (soundOn)
        {
            AudioManager.Instance.UnmuteAll();
        }
        else
        {
            AudioManager.Instance.MuteAll();
        }
    }

    private void OnTogglePause(bool paused)
    {
        if (paused)
        {
            GameManager.Instance.Pause();
        }
        else
        {
            GameManager.Instance.Unpause();
        }
    }

    private void OnPauseChange()
    {
        if (GameManager.Instance == null)
        {
            return;
        }

        PauseBlocker.SetActive(GameManager.Instance.IsPaused());
    }

    public void RefreshObjectiveStatus()
    {
        BMObjective objective = BMObjectiveManager.Instance.CurrentObjective;

        ObjectiveWidget.SetActive(objective != null);
        // A failed objective swaps the normal icon for the failed icon; a null objective hides the
        // widget and empties the text.
        ObjectiveFailedIcon.gameObject.SetActive(objective != null && objective.ObjectiveFailed());
        ObjectiveIcon.gameObject.SetActive(objective != null && !objective.ObjectiveFailed());
        ObjectiveText.text = objective != null ? 
            $"{(objective.ObjectiveFailed() ? "FAILED: " : string.Empty)}{objective.GetFlavorName()} {objective.ProgressReport()}" : string.Empty;
        // Failure wins over success: the text is red when failed, otherwise green when met,
        // otherwise white. The icon is opaque once the objective is met and half transparent
        // before that.
        ObjectiveText.color = objective != null ? objective.ObjectiveFailed() ? Color.red : objective.ObjectiveMet() ? Color.green : Color.white : Color.white;
        ObjectiveIcon.color = objective != null ? objective.ObjectiveMet() ? Color.white : new Color(1f, 1f, 1f, 0.5f) : Color.clear;
    }

    public void ClearUprades()
    {
        foreach (UpgradeIcon i in m_upgradeIcons)
        {
            PrefabManager.Instance.ReleaseInstance("UpgradeIcon", i.gameObject);
        }

        m_upgradeIcons.Clear();
    }

    public void RenderUpgrades(List<BMUpgrade> upgrades)
    {
        // Icons are taken from and released to PrefabManager under the "UpgradeIcon" key, so old
        // icons are released before each redraw.
        ClearUprades();

        float dist = 108f;
        Vector3 pos = Vector3.zero;
        int row = 0;
        int col = 0;

        foreach (BMUpgrade upgrade in upgrades)
        {
            UpgradeIcon icon =
                PrefabManager.Instance.GetInstance("UpgradeIcon").GetComponent<UpgradeIcon>();
            icon.transform.SetParent(UpgradeIconContainer.transform);
            icon.Initialize(upgrade.id, upgrade.rank);
            icon.transform.localScale = Vector3.one;

            // Two icons per row, 108 apart: five upgrades land at (0,0), (108,0), (0,-108),
            // (108,-108) and (0,-216).
            pos.x = col * dist;
            pos.y = -row * dist;

            icon.transform.localPosition = pos;

            col++;

            if (col == 2)
            {
                row++;
                col = 0;
            }

            m_upgradeIcons.Add(icon);

            icon.gameObject.SetActive(true);
        }
    }

    public void ShowWaveName(string waveName, Color textColor)
    {
        if (string.IsNullOrEmpty(waveName))
        {
            return;
        }

        WaveNameText.text = waveName;
        WaveNameText.color = textColor;
        // Alpha and timer both restart, so a new name replaces any running fade instead of waiting
        // behind it.
        WaveNameText.alpha = 0f;

        m_waveNameTimer = WAVE_NAME_TIME;

        if (m_waveNameCor != null)
        {
            StopCoroutine(m_waveNameCor);
        }

        m_waveNameCor = StartCoroutine(ShowWaveNameCor());
    }

    private void StopWaveNameCor()
    {
        if (m_waveNameCor != null)
        {
            this.StopCoroutine(m_waveNameCor);
            m_waveNameCor = null;
        }
    }

    IEnumerator ShowWaveNameCor()
    {
        yield return null;

        while (m_waveNameTimer > 0f)
        {
            m_waveNameTimer -= Time.deltaTime;

            // lerp rises from 0 to 1 over the six seconds, reaching 0.5 with 3 s left; each curve
            // is sampled at that point.
            float lerp = 1f - Mathf.Clamp01(m_waveNameTimer / WAVE_NAME_TIME);
            WaveNameText.alpha = WaveNameFadeCurve.Evaluate(lerp);
            WaveNameText.transform.position = m_origWaveTextPos + new Vector3(0f, WaveNameYOffsetCurve.Evaluate(lerp), 0f);
            WaveNameText.transform.localScale = Vector3.one * WaveNameScaleCurve.Evaluate(lerp);

            yield return null;
        }

        // Position and scale are restored so the next wave name starts from the captured origin.
        WaveNameText.alpha = 0f;
        WaveNameText.transform.position = m_origWaveTextPos;
        WaveNameText.transform.localScale = Vector3.one;

        m_waveNameCor = null;
    }

    public void ShowDontShootText()
    {
        // Any running fade is stopped first, so repeated calls restart the two-second display.
        StopDontShootCor();
        m_dontShootCor = StartCoroutine(ShowDontShootTextCor());
    }

    private void StopDontShootCor()
    {
        if (m_dontShootCor != null)
        {
            this.StopCoroutine(m_dontShootCor);
            m_dontShootCor = null;
        }
    }

    IEnumerator ShowDontShootTextCor()
    {
        yield return null;

        // The timer is set only after the first yielded frame, and the shared fade curve is spread
        // over two seconds here.
        m_dontShootTimer = DONT_SHOOT_TIME;

        while (m_dontShootTimer > 0f)
        {
            m_dontShootTimer -= Time.deltaTime;

            float lerp = 1f - Mathf.Clamp01(m_dontShootTimer / DONT_SHOOT_TIME);
            DontShootText.alpha = WaveNameFadeCurve.Evaluate(lerp);

            yield return null;
        }

        DontShootText.alpha = 0f;

        m_dontShootCor = null;
    }

    public void ClearDontShootText()
    {
        StopDontShootCor();
        // Hides the text at once instead of letting the fade finish.
        DontShootText.alpha = 0f;
    }
}
