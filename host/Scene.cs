using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The game's one scene as the Unity scene holds it: the managers, the castle with the bow, the
/// terrains and the UI canvas, each field wired as the inspector would. Every root is built inactive
/// and woken at the end in the order the scripts' Awake needs.
/// </summary>
public static partial class Scene
{
    /// <summary>Drag length in screen pixels that gives full bow power.</summary>
    public const float DRAG_MAX_DIST = 350f;

    public static void Build(GameAssets assets)
    {
        GameObject camera = BuildCamera();
        GameObject eventSystem = global::Build.Root("EventSystem");
        EventSystem.current = global::Build.Add<EventSystem>(eventSystem);

        // Managers.
        GameObject gameManagerRoot = global::Build.Root("GameManager");
        GameManager gameManager = global::Build.Add<GameManager>(gameManagerRoot);
        gameManager.Config = assets.Game;
        gameManager.ImpactForceDropoffCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        gameManager.DeathColor = new Color(0.75f, 0.75f, 0.75f);

        GameObject upgradeRoot = global::Build.Root("UpgradeManager");
        global::Build.Add<UpgradeManager>(upgradeRoot).Config = assets.Upgrades;

        GameObject spriteRoot = global::Build.Root("SpriteManager");
        global::Build.Add<SpriteManager>(spriteRoot).Atlas = assets.Atlas;

        GameObject audioRoot = global::Build.Root("AudioManager");
        global::Build.Add<AudioManager>(audioRoot).Config = assets.Audio;

        GameObject effectsRoot = global::Build.Root("EffectsManager");
        global::Build.Add<EffectsManager>(effectsRoot);
        GameObject vfxRoot = global::Build.Root("VFXManager");
        global::Build.Add<VFXManager>(vfxRoot);
        GameObject objectiveRoot = global::Build.Root("BMObjectiveManager");
        global::Build.Add<BMObjectiveManager>(objectiveRoot);
        GameObject adRoot = global::Build.Root("AdMobManager");
        global::Build.Add<AdMobManager>(adRoot);
        GameObject prefabRoot = global::Build.Root("PrefabManager");
        global::Build.Add<PrefabManager>(prefabRoot);

        // The world: backgrounds, terrains, the enemy banner and the castle with the bow.
        GameObject backgrounds = BuildBackgrounds(assets, out GameObject[] backgroundList);
        GameObject terrains = BuildTerrains(assets, out SpriteRenderer backgroundFade);
        GameObject banner = BuildEnemyBanner(assets);
        GameObject castle = BuildCastle(assets, gameManager);

        GameObject levelRoot = global::Build.Root("LevelManager");
        LevelManager level = global::Build.Add<LevelManager>(levelRoot);
        level.GroundSlotPrefab = BuildGroundSlotPrefab(assets);
        level.Castle = castle;
        level.BackgroundFade = backgroundFade;
        level.EnemyBanner = banner;
        level.Level = 1;
        level.CastleIntroCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        level.Backgrounds = backgroundList;
        level.TerrainContainer = terrains;
        level.AllyTickets = new List<string>(assets.Game.AllyTickets);
        // The falling test fireball every 50 s is a debug spawner; the scene leaves it off.
        level.SpawnRandomBoulders = false;

        GameObject canvas = BuildCanvas(assets, camera.GetComponent<Camera>());

        // GameManager first: its Instance and Config are read by nearly every other script, and
        // the pooled prefab clones woken in PrefabManager.Awake read it, SpriteManager and the
        // effect managers. UpgradeManager's Instance is read by the upgrade constructors. The banner
        // must wake before a level starts (LevelManager calls its Dissolver.ResetFade, which needs
        // Dissolver.Awake). LevelManager before WindowManager (the canvas): WindowManager.Awake
        // calls LevelManager.Instance.ContinueFromNarrativeText.
        global::Build.Wake(
            camera, eventSystem,
            gameManagerRoot, upgradeRoot, spriteRoot, audioRoot,
            effectsRoot, vfxRoot, objectiveRoot, adRoot,
            prefabRoot,
            backgrounds, terrains, banner, castle,
            levelRoot,
            canvas);
    }

    static GameObject BuildCamera()
    {
        GameObject go = global::Build.Root("Main Camera");
        go.tag = "MainCamera";
        go.transform.position = new Vector3(0f, 5f, -10f);
        Camera cam = global::Build.Add<Camera>(go);
        cam.orthographic = true;
        cam.orthographicSize = 5f;
        global::Build.Add<AudioListener>(go);
        return go;
    }

    static GameObject BuildGroundSlotPrefab(GameAssets assets)
    {
        GameObject prefab = global::Build.Asset("GroundSlot");
        GameObject sprite = global::Build.Child(prefab, "Sprite");
        SpriteRenderer sr = global::Build.Add<SpriteRenderer>(sprite);
        sr.sprite = assets.Sprite("ground_slot");
        GroundSlot slot = global::Build.Add<GroundSlot>(prefab);
        slot.sprite = sr;
        slot.OccupiedSlotColor = Color.cyan;
        return prefab;
    }
}
