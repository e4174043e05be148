/*
 * Builds the whole UI canvas in code: a screen-space overlay canvas with a scaler and a
 * WindowManager, whose fields are filled with the HUD, arrow queue, drag surface, main menu, fade
 * overlay, texts and windows made here. Small helpers do the repeated work: Ui makes a named child
 * with a RectTransform at a position and size, Img and Text add drawing components, Btn and Toggle
 * add clickable parts, and Caption writes fixed text. BuildCanvas calls the section builders in
 * sibling order, and that order fixes what draws over what. Hidden parts and windows are
 * deactivated at the end of their builders, so they start closed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The scene's UI canvas: WindowManager on the canvas root, the HUD, the arrow queue, the drag
/// input, the main menu, the overlay with the fade and the level texts, and the upgrade, settings
/// and game complete windows. Every clickable object and every text has its own name: a text is
/// printed as <c>NAME: text</c> and a button is clicked by its name.
/// </summary>
public static partial class Scene
{
    /// <summary>
    /// Every UI object passes through here. Adding a RectTransform makes Unity replace the plain
    /// Transform, and its anchors and pivot default to the centre. So x and y are offsets from the
    /// parent's centre, and sizeDelta is the full size: w 200 and h 30 give a 200 by 30 box.
    /// </summary>
    static GameObject Ui(GameObject parent, string name, float x = 0f, float y = 0f, float w = 100f, float h = 100f)
    {
        GameObject go = global::Build.Child(parent, name);
        RectTransform rt = go.AddComponent<RectTransform>();
        rt.localPosition = new Vector3(x, y, 0f);
        rt.sizeDelta = new Vector2(w, h);
        return go;
    }

    static Image Img(GameObject go, GameAssets assets, string sprite, Color? color = null)
    {
        Image img = global::Build.Add<Image>(go);
        // A null name skips the asset lookup and leaves the Image without a sprite, which Unity
        // draws as a plain rectangle of its colour; FadeImage and the pause blocker are built this
        // way.
        img.sprite = sprite != null ? assets.Sprite(sprite) : null;
        // Color is a struct with no constant value, so the default arrives as null and becomes
        // white here.
        img.color = color ?? Color.white;
        return img;
    }

    /// <summary>
    /// Shorthand for a named child with an Image; used for bar fills, icons and full-screen layers.
    /// </summary>
    static Image ImgChild(GameObject parent, string name, GameAssets assets, string sprite, float x = 0f, float y = 0f, float w = 100f, float h = 100f)
    {
        return Img(Ui(parent, name, x, y, w, h), assets, sprite);
    }

    /// <summary>
    /// The default box is 400 by 60 with font size 36, centred; callers pass larger boxes and sizes
    /// for headlines.
    /// </summary>
    static TextMeshProUGUI Text(GameObject parent, string name, float x = 0f, float y = 0f, float w = 400f, float h = 60f, float size = 36f)
    {
        TextMeshProUGUI t = global::Build.Add<TextMeshProUGUI>(Ui(parent, name, x, y, w, h));
        t.fontSize = size;
        t.alignment = TextAlignmentOptions.Center;
        return t;
    }

    /// <summary>A text the scene already holds (set without printing, as it is not a change).</summary>
    static TextMeshProUGUI Caption(TextMeshProUGUI t, string text)
    {
        // Build.Set is given the field name m_text rather than going through the text property.
        global::Build.Set(t, "m_text", text);
        // Returned so that the call can wrap Text(...) inline, as DontShootText and UnlockText do.
        return t;
    }

    /// <summary>
    /// Buttons default to 240 by 80; the Image becomes the target graphic, so the Button tints it
    /// on hover and press.
    /// </summary>
    static Button Btn(GameObject parent, string name, GameAssets assets, string sprite, UnityAction onClick, float x = 0f, float y = 0f, float w = 240f, float h = 80f)
    {
        GameObject go = Ui(parent, name, x, y, w, h);
        Image img = Img(go, assets, sprite);
        Button b = global::Build.Add<Button>(go);
        b.targetGraphic = img;
        b.onClick.AddListener(onClick);
        return b;
    }

    static ToggleButton Toggle(GameObject parent, string name, GameAssets assets, string onSprite, string offSprite, bool on, float x = 0f, float y = 0f)
    {
        // Toggles are always 90 by 90.
        GameObject go = Ui(parent, name, x, y, 90f, 90f);
        Image img = Img(go, assets, onSprite);
        ToggleButton toggle = global::Build.Add<ToggleButton>(go);
        toggle.Sprite = img;
        toggle.SpriteOn = assets.Sprite(onSprite);
        toggle.SpriteOff = assets.Sprite(offSprite);
        toggle.IsOn = on;
        // The Button is added after the ToggleButton, and its only listener is toggle.Toggle, so a
        // click changes state through the ToggleButton.
        Button b = global::Build.Add<Button>(go);
        b.targetGraphic = img;
        b.onClick.AddListener(toggle.Toggle);
        return toggle;
    }

    /// <summary>
    /// Returns the canvas root; the WindowManager on it ends up holding references to every section
    /// built below.
    /// </summary>
    static GameObject BuildCanvas(GameAssets assets, Camera camera)
    {
        GameObject root = global::Build.Root("Canvas");
        root.layer = LayerMask.NameToLayer("UI");
        root.AddComponent<RectTransform>();
        root.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        ((RectTransform)root.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        Canvas canvas = global::Build.Add<Canvas>(root);
        // Overlay mode draws above every camera without needing one; the camera is handed to
        // WindowManager separately.
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        CanvasScaler scaler = global::Build.Add<CanvasScaler>(root);
        // Children are placed in units of the 1920 by 1080 reference. With the scaler's default
        // width match, a 2560-wide screen gives 2560 / 1920 ≈ 1.33 pixels per unit.
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        WindowManager wm = global::Build.Add<WindowManager>(root);
        wm.GameCamera = camera;
        wm.canvasScaler = scaler;

        // Back to front: the HUD, the aiming surface, the main menu, the fade overlay with the
        // level texts, then the windows.
        wm.GameplayHud = BuildHud(root, assets);
        wm.arrowQueue = BuildArrowQueue(root, assets);
        // DragInput is not stored on WindowManager; it only has to sit in the hierarchy at this
        // depth, above the HUD and arrow queue.
        BuildDragInput(root, assets);
        wm.mainMenu = BuildMainMenu(root, assets);

        // Later siblings draw over earlier ones, so FadeImage is drawn first, then the two
        // vignettes, then the texts, which keeps the texts readable over a black fade.
        GameObject overlay = Ui(root, "Overlay", 0f, 0f, Screen.width, Screen.height);
        wm.Overlay = overlay;
        wm.FadeImage = ImgChild(overlay, "FadeImage", assets, null, 0f, 0f, Screen.width, Screen.height);
        // The fade starts opaque black.
        wm.FadeImage.color = Color.black;
        wm.Vignette = ImgChild(overlay, "Vignette", assets, "vignette", 0f, 0f, Screen.width, Screen.height);
        wm.DamageVignette = ImgChild(overlay, "DamageVignette", assets, "vignette_damage", 0f, 0f, Screen.width, Screen.height);
        // The game-over text starts with a clear colour and the level, narrative and tip texts
        // with alpha 0, so all of them exist but show nothing at first.
        wm.GameOverText = Text(overlay, "GameOverText", 0f, 120f, 900f, 140f, 110f);
        wm.GameOverText.color = Color.clear;
        wm.LevelText = Text(overlay, "LevelText", 0f, 200f, 900f, 120f, 90f);
        wm.LevelText.alpha = 0f;
        wm.NarrativeText = Text(overlay, "NarrativeText", 0f, 40f, 1400f, 200f, 42f);
        wm.NarrativeText.alpha = 0f;
        wm.TipText = Text(overlay, "TipText", 0f, -140f, 1400f, 120f, 36f);
        wm.TipText.alpha = 0f;
        // Clicking calls wm.HideNarrativeContinueButton; the button starts inactive.
        Button cont = Btn(overlay, "ContinueButton", assets, "button_continue", wm.HideNarrativeContinueButton, 0f, -320f);
        wm.NarrativeContinueButton = cont.gameObject;
        cont.gameObject.SetActive(false);

        // The windows come after the overlay, so they draw over the fade.
        wm.upgradeWindow = BuildUpgradeWindow(root, assets);
        wm.gameCompleteWindow = BuildGameCompleteWindow(root, assets);
        wm.SettingsWindow = BuildSettingsWindow(root, assets);
        // Added last, so it draws above everything else on the canvas.
        wm.DebugText = Text(root, "DebugText", -700f, 300f, 500f, 400f, 24f);
        return root;
    }

    static GameplayHud BuildHud(GameObject root, GameAssets assets)
    {
        GameObject go = Ui(root, "GameplayHud", 0f, 0f, Screen.width, Screen.height);
        GameplayHud hud = global::Build.Add<GameplayHud>(go);

        // Top-right icons: settings, sound and pause sit 100 units apart at x 660, 760 and 860
        // with y 480. Sound starts on and pause starts off.
        hud.ToggleSound = Toggle(go, "SoundToggle", assets, "icon_sound_on", "icon_sound_off", true, 760f, 480f);
        hud.TogglePause = Toggle(go, "PauseToggle", assets, "icon_pause_on", "icon_pause_off", false, 860f, 480f);
        Btn(go, "SettingsButton", assets, "icon_settings", hud.OnClickSettings, 660f, 480f, 90f, 90f);
        // A full-screen, half-transparent black layer that starts inactive; while it is active its
        // Image also catches clicks.
        GameObject blocker = Ui(go, "PauseBlocker", 0f, 0f, Screen.width, Screen.height);
        Img(blocker, assets, null, new Color(0f, 0f, 0f, 0.5f));
        blocker.SetActive(false);
        hud.PauseBlocker = blocker;

        // Bars: the filled image's width is the value (188 wide for hp and wave, 376 for a boss).
        GameObject hpGroup = Ui(go, "HpGroup", -780f, 480f, 200f, 30f);
        Img(hpGroup, assets, "bar_back");
        // A 188 by 20 fill inside a 200 by 30 group leaves 6 units of the back image on each side
        // and 5 above and below.
        hud.HpBar = ImgChild(hpGroup, "HpBar", assets, "bar_hp", 0f, 0f, 188f, 20f);
        hud.HpText = Text(hpGroup, "HpText", 0f, 0f, 200f, 30f, 24f);

        GameObject waveGroup = Ui(go, "WaveGroup", -780f, 440f, 200f, 30f);
        Img(waveGroup, assets, "bar_back");
        hud.WaveBar = ImgChild(waveGroup, "WaveBar", assets, "bar_wave", 0f, 0f, 188f, 20f);
        hud.WaveText = Text(waveGroup, "WaveText", 0f, 0f, 200f, 30f, 24f);
        // WaveTimeText sits under the two bars at y 400; GameTimeText sits at the top centre.
        hud.WaveTimeText = Text(go, "WaveTimeText", -780f, 400f, 300f, 30f, 24f);
        hud.GameTimeText = Text(go, "GameTimeText", 0f, 500f, 200f, 40f, 30f);

        // The boss bar is a 376-wide fill inside a 400-wide back, below the top centre, and is
        // hidden at the end of this block.
        GameObject boss = Ui(go, "BossBarContainer", 0f, 430f, 400f, 40f);
        Img(boss, assets, "bar_back");
        hud.BossBarContainer = boss;
        hud.BossBar = ImgChild(boss, "BossBar", assets, "bar_boss", 0f, 0f, 376f, 24f);
        hud.BossText = Text(boss, "BossText", 0f, 0f, 400f, 40f, 26f);
        boss.SetActive(false);

        GameObject objective = Ui(go, "ObjectiveWidget", -700f, 340f, 480f, 50f);
        hud.ObjectiveWidget = objective;
        // ObjectiveIcon and ObjectiveFailedIcon share the spot (-220, 0) inside the widget.
        hud.ObjectiveIcon = ImgChild(objective, "ObjectiveIcon", assets, "icon_objective", -220f, 0f, 40f, 40f);
        hud.ObjectiveFailedIcon = ImgChild(objective, "ObjectiveFailedIcon", assets, "icon_objective_failed", -220f, 0f, 40f, 40f);
        hud.ObjectiveText = Text(objective, "ObjectiveText", 20f, 0f, 440f, 50f, 26f);
        objective.SetActive(false);

        // An empty container; nothing is added to it here.
        hud.UpgradeIconContainer = Ui(go, "HudUpgradeIcons", -860f, 260f, 216f, 400f);
        hud.WaveNameText = Text(go, "WaveNameText", 0f, 250f, 1200f, 120f, 80f);
        hud.WaveNameText.alpha = 0f;
        // Across curve time 0 to 1, the wave name fades in by 0.1, stays fully visible until 0.8,
        // then fades out by 1. The keys have zero tangents, so at time 0.05 the value is 3·0.5² −
        // 2·0.5³ = 0.5.
        hud.WaveNameFadeCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.1f, 1f), new Keyframe(0.8f, 1f), new Keyframe(1f, 0f));
        // Both are linear: at time 0.5 the name is lifted 10 units and scaled to 1.05.
        hud.WaveNameYOffsetCurve = AnimationCurve.Linear(0f, 0f, 1f, 20f);
        hud.WaveNameScaleCurve = AnimationCurve.Linear(0f, 1f, 1f, 1.1f);
        hud.DontShootText = Caption(Text(go, "DontShootText", 0f, 150f, 900f, 90f, 60f), "Don't shoot allies!");
        // The warning text gets its caption and red colour at build time.
        hud.DontShootText.color = Color.red;
        return hud;
    }

    static ArrowQueue BuildArrowQueue(GameObject root, GameAssets assets)
    {
        // A bottom-left strip, 800 by 120, centred at (-560, -470).
        GameObject go = Ui(root, "ArrowQueue", -560f, -470f, 800f, 120f);
        ArrowQueue queue = global::Build.Add<ArrowQueue>(go);
        GameObject reload = Ui(go, "ReloadProgressGroup", 0f, 0f, 92f, 92f);
        queue.ReloadProgressGroup = reload;
        queue.ReloadProgress = ImgChild(reload, "ReloadProgress", assets, "reload_progress", 0f, 0f, 92f, 92f);
        // Radial360 fill draws fillAmount as a clockwise sweep, so 0.25 shows a quarter circle.
        queue.ReloadProgress.type = Image.Type.Filled;
        queue.ReloadProgress.fillMethod = Image.FillMethod.Radial360;
        reload.SetActive(false);
        // The main slot colour is white normally and yellow when ready.
        queue.MainSlotColor = Color.white;
        queue.MainSlotReadyColor = Color.yellow;

        // The scene-referenced prefabs the queue instantiates.
        GameObject mainSlot = global::Build.Asset("MainArrowSlot");
        mainSlot.AddComponent<RectTransform>();
        Image mainImg = Img(mainSlot, assets, "arrow_slot_main");
        Image highlight = ImgChild(mainSlot, "Highlight", assets, "arrow_slot_highlight", 0f, 0f, 46f, 46f);
        // Both the slot image and its Highlight child are listed as HighlightImages.
        global::Build.Add<MainArrowSlot>(mainSlot).HighlightImages = new[] { mainImg, highlight };
        queue.MainSlotPrefab = mainSlot;

        GameObject slot = global::Build.Asset("ArrowSlot");
        slot.AddComponent<RectTransform>();
        Img(slot, assets, "arrow_slot");
        queue.SlotPrefab = slot;

        GameObject card = global::Build.Asset("ArrowCard");
        card.AddComponent<RectTransform>();
        ArrowCard arrowCard = global::Build.Add<ArrowCard>(card);
        // The icon sprite name is read from assets.Game.arrow_basic_icon rather than written as a
        // literal.
        arrowCard.Icon = ImgChild(card, "Icon", assets, assets.Game.arrow_basic_icon, 0f, 0f, 36f, 36f);
        // The card's state field is written directly, as Invisible.
        arrowCard.m_state = ArrowCard.State.Invisible;
        queue.CardPrefab = card;
        return queue;
    }

    static void BuildDragInput(GameObject root, GameAssets assets)
    {
        GameObject go = Ui(root, "DragInput", 0f, 0f, Screen.width, Screen.height);
        // A clear Image still counts as a raycast target, so this full-screen surface receives
        // pointer events across the whole screen.
        Img(go, assets, null, Color.clear);
        DragInput drag = global::Build.Add<DragInput>(go);
        // The drag distance limit comes from Scene's DRAG_MAX_DIST constant.
        drag.MAX_DIST = DRAG_MAX_DIST;
        drag.ShowLastShotGuides = true;
        drag.DragStart = Ui(go, "DragStart", 0f, 0f, 120f, 120f);
        drag.DragStartImage = ImgChild(drag.DragStart, "DragStartImage", assets, "drag_start", 0f, 0f, 120f, 120f);
        // Radial fill, like the reload ring.
        drag.DragStartImage.type = Image.Type.Filled;
        drag.DragStartImage.fillMethod = Image.FillMethod.Radial360;
        drag.DragCurrent = Ui(go, "DragCurrent", 0f, 0f, 60f, 60f);
        Img(drag.DragCurrent, assets, "drag_current");
        // LastStart and LastEnd are built alongside ShowLastShotGuides being turned on.
        drag.LastStart = Ui(go, "LastStart", 0f, 0f, 60f, 60f);
        Img(drag.LastStart, assets, "drag_last_start");
        drag.LastEnd = Ui(go, "LastEnd", 0f, 0f, 60f, 60f);
        Img(drag.LastEnd, assets, "drag_last_end");
    }

    static MainMenu BuildMainMenu(GameObject root, GameAssets assets)
    {
        GameObject go = Ui(root, "MainMenu", 0f, 0f, Screen.width, Screen.height);
        Img(go, assets, "main_menu_background");
        MainMenu menu = global::Build.Add<MainMenu>(go);
        // Play and Resume are stacked 100 units apart; Resume starts inactive.
        menu.PlayButton = Btn(go, "PlayButton", assets, "button_play", menu.OnClickPlay, 0f, -60f).gameObject;
        menu.ResumeButton = Btn(go, "ResumeButton", assets, "button_resume", menu.OnClickResume, 0f, -160f).gameObject;
        menu.ResumeButton.SetActive(false);
        menu.LevelLabel = Text(go, "MenuDayText", 0f, 80f, 600f, 80f, 60f);
        // An empty container, 1200 wide, near the bottom of the menu.
        menu.UpgradeIconContainer = Ui(go, "MenuUpgradeIcons", 0f, -300f, 1200f, 100f);
        return menu;
    }

    static UpgradeWindow BuildUpgradeWindow(GameObject root, GameAssets assets)
    {
        GameObject go = Ui(root, "UpgradeWindow", 0f, 0f, Screen.width, Screen.height);
        Img(go, assets, "window_background", new Color(0f, 0f, 0f, 0.75f));
        // A CanvasGroup lets alpha and interactivity be set for the whole window at once.
        global::Build.Add<CanvasGroup>(go);
        UpgradeWindow window = global::Build.Add<UpgradeWindow>(go);
        window.TitleText = Text(go, "UpgradeTitleText", 0f, 380f, 900f, 100f, 72f);
        window.TipText = Text(go, "UpgradeTipText", 0f, -380f, 1400f, 80f, 32f);
        window.UpgradeCards = new UpgradeCard[3];
        // The cards are named UpgradeCard1 to UpgradeCard3 and centred at x = (i − 1) · 420, that
        // is −420, 0 and 420. At 360 wide, that leaves 60 units between neighbours.
        for (int i = 0; i < 3; i++)
        {
            window.UpgradeCards[i] = BuildUpgradeCard(go, assets, "UpgradeCard" + (i + 1), (i - 1) * 420f);
        }
        // Deactivated only after its children are built, so the window starts closed.
        go.SetActive(false);
        return window;
    }

    /// <summary>A card takes the click itself (IPointerClickHandler), so it has no Button.</summary>
    static UpgradeCard BuildUpgradeCard(GameObject window, GameAssets assets, string name, float x)
    {
        // Every child name carries the card's name as a prefix, which keeps the names distinct
        // across the three cards.
        GameObject go = Ui(window, name, x, 0f, 360f, 520f);
        UpgradeCard card = global::Build.Add<UpgradeCard>(go);
        card.Card = Img(go, assets, "upgrade_card");
        card.Icon = ImgChild(go, name + "Icon", assets, null, 0f, 140f, 160f, 160f);
        card.Name = Text(go, name + "Name", 0f, 20f, 320f, 60f, 34f);
        card.Rank = Text(go, name + "Rank", 0f, -30f, 320f, 40f, 28f);
        card.Description = Text(go, name + "Description", 0f, -100f, 320f, 100f, 24f);
        // CurrentStat, NextIcon and NextStat form one row at y −200, and UnlockText shares that
        // row at its centre.
        card.CurrentStat = Text(go, name + "CurrentStat", -100f, -200f, 140f, 40f, 28f);
        card.NextIcon = ImgChild(go, name + "NextIcon", assets, "icon_next", 0f, -200f, 40f, 40f);
        card.NextStat = Text(go, name + "NextStat", 100f, -200f, 140f, 40f, 28f);
        // Captioned Unlock at build time.
        card.UnlockText = Caption(Text(go, name + "UnlockText", 0f, -200f, 320f, 40f, 30f), "Unlock");
        return card;
    }

    static GameCompleteWindow BuildGameCompleteWindow(GameObject root, GameAssets assets)
    {
        GameObject go = Ui(root, "GameCompleteWindow", 0f, 0f, Screen.width, Screen.height);
        Img(go, assets, "window_background", new Color(0f, 0f, 0f, 0.75f));
        GameCompleteWindow window = global::Build.Add<GameCompleteWindow>(go);
        window.StatsText = Text(go, "StatsText", 0f, 80f, 900f, 500f, 40f);
        // Clicking runs window.OnClickPlayAgain.
        Btn(go, "PlayAgainButton", assets, "button_play_again", window.OnClickPlayAgain, 0f, -300f);
        go.SetActive(false);
        return window;
    }

    static SettingsWindow BuildSettingsWindow(GameObject root, GameAssets assets)
    {
        // Unlike the other windows, this one is 900 by 800 rather than full screen.
        GameObject go = Ui(root, "SettingsWindow", 0f, 0f, 900f, 800f);
        Img(go, assets, "window_background");
        SettingsWindow window = global::Build.Add<SettingsWindow>(go);
        // Rows go downward at y 240, 120 and 0, with the sliders below at −130 and −230 and the
        // close button at −340.
        window.ToggleShowBlood = BuildSettingsToggle(go, assets, "Blood", "Blood: On", "Blood: Off", "icon_blood_on", "icon_blood_off", 240f);
        window.ToggleInvertAim = BuildSettingsToggle(go, assets, "InvertAim", "Invert Aim: On", "Invert Aim: Off", "icon_invert_aim_on", "icon_invert_aim_off", 120f);
        window.ToggleShowNextArrowOnTower = BuildSettingsToggle(go, assets, "NextArrow", "Next Arrow On Tower: On", "Next Arrow On Tower: Off", "icon_next_arrow_on", "icon_next_arrow_off", 0f);
        window.MusicVolume = BuildSettingsSlider(go, assets, "Music", -130f);
        window.SfxVolume = BuildSettingsSlider(go, assets, "Sfx", -230f);
        Btn(go, "CloseButton", assets, "button_close", window.OnClickClose, 0f, -340f);
        go.SetActive(false);
        return window;
    }

    /// <summary>A settings row: the clickable toggle (NAMEToggle), its label and its icon.</summary>
    static SettingsToggle BuildSettingsToggle(GameObject window, GameAssets assets, string name, string labelOn, string labelOff, string iconOn, string iconOff, float y)
    {
        GameObject row = Ui(window, name + "Setting", 0f, y, 800f, 100f);
        SettingsToggle setting = global::Build.Add<SettingsToggle>(row);
        // The toggle starts on, at the right of the row; the Icon starts with the iconOn sprite,
        // and no Label text is set here.
        setting.toggleButton = Toggle(row, name + "Toggle", assets, "toggle_on", "toggle_off", true, 300f, 0f);
        setting.Label = Text(row, name + "Label", -40f, 0f, 520f, 60f, 34f);
        // Both label strings and both icon sprites are kept on the SettingsToggle.
        setting.LabelWhenOn = labelOn;
        setting.LabelWhenOff = labelOff;
        setting.Icon = ImgChild(row, name + "Icon", assets, iconOn, -340f, 0f, 70f, 70f);
        setting.IconWhenOn = assets.Sprite(iconOn);
        setting.IconWhenOff = assets.Sprite(iconOff);
        return setting;
    }

    /// <summary>A volume slider (NAMESlider) from 0 to 1 with its icon.</summary>
    static SettingsSlider BuildSettingsSlider(GameObject window, GameAssets assets, string name, float y)
    {
        GameObject go = Ui(window, name + "Slider", 40f, y, 500f, 40f);
        Img(go, assets, "slider_background");
        Slider slider = global::Build.Add<Slider>(go);
        slider.minValue = 0f;
        slider.maxValue = 1f;
        // SetValueWithoutNotify starts at full volume without firing onValueChanged, and
        // SettingsSlider is only added after this.
        slider.SetValueWithoutNotify(1f);
        SettingsSlider settings = global::Build.Add<SettingsSlider>(go);
        settings.slider = slider;
        // The icon is a child of the window, not of the slider, placed at x −300 on the slider's
        // y. Sprite names use the invariant lower-case name, so Music gives icon_music_on and
        // icon_music_off whatever the system culture.
        settings.icon = ImgChild(window, name + "Icon", assets, "icon_" + name.ToLowerInvariant() + "_on", -300f, y, 60f, 60f);
        settings.iconWhenNonZero = assets.Sprite("icon_" + name.ToLowerInvariant() + "_on");
        settings.iconWhenZero = assets.Sprite("icon_" + name.ToLowerInvariant() + "_off");
        return settings;
    }
}
