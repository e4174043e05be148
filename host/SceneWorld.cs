/*
 * Builds the game's world objects in code: each Build method makes a root through the Build
 * helpers, hangs named children under it, and adds sprites, colliders, masks and animations
 * through the small Sprite and Anim helpers. All terrains come from one routine driven by the
 * static Terrains table, where a terrain's name also fixes its sprite and mask names. BuildCastle
 * is the only method that writes shared state: it hands the bow, its history, the indicators and
 * the effect objects to the GameManager it is given, so that manager must exist first. The
 * backgrounds and the fade renderer come back through out parameters.
 */
using UnityEngine;

/// <summary>
/// The scene's world objects: backgrounds, the terrains under TerrainContainer, the enemy banner,
/// and the castle with the bow and its history.
/// </summary>
public static partial class Scene
{
    /// <summary>Ground height of the terrains, about where the levels expect it.</summary>
    public const float GROUND_Y = 1f;

    /// <summary>
    /// Adds a SpriteRenderer with the named sprite from the assets and the given sorting order (0
    /// if omitted). The renderer is returned so callers can tint it or pass it to GameManager.
    /// </summary>
    static SpriteRenderer Sprite(GameObject go, GameAssets assets, string sprite, int order = 0)
    {
        SpriteRenderer sr = global::Build.Add<SpriteRenderer>(go);
        sr.sprite = assets.Sprite(sprite);
        sr.sortingOrder = order;
        return sr;
    }

    /// <summary>
    /// Adds a legacy Animation that holds the clip without starting it. The clip also goes into the
    /// serialized m_clips list through Build.Set, and the Animation makes its per-clip states from
    /// that list.
    /// </summary>
    static Animation Anim(GameObject go, AnimationClip clip)
    {
        Animation anim = global::Build.Add<Animation>(go);
        anim.clip = clip;
        anim.playAutomatically = false;
        global::Build.Set(anim, "m_clips", new[] { clip });
        return anim;
    }

    /// <summary>
    /// Day, dusk and night share one root. Each is drawn at order -100, below every other sprite
    /// built in this file. Only the first, day, starts active, and the caller switches between them
    /// through list.
    /// </summary>
    static GameObject BuildBackgrounds(GameAssets assets, out GameObject[] list)
    {
        GameObject root = global::Build.Root("Backgrounds");
        string[] names = { "Background_Day", "Background_Dusk", "Background_Night" };
        list = new GameObject[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            list[i] = global::Build.Child(root, names[i]);
            Sprite(list[i], assets, names[i].ToLowerInvariant(), -100);
            list[i].SetActive(i == 0);
        }
        return root;
    }

    /// <summary>What differs between the terrains: the ground line and the extra pieces.</summary>
    class TerrainInfo
    {
        public string Name;
        public Vector2[] Ground;
        public bool Rock;
        public bool Cave;
    }

    /// <summary>
    /// BuildTerrains makes the children in this order. Plain holds 1 up to x = 3 and rises to 1.05
    /// by x = 7. Rocks climbs to 1.15 at x = -3, is back to 1 under the rock at x = 0.5, and dips
    /// to 0.9 at x = 4, under the cave.
    /// </summary>
    static readonly TerrainInfo[] Terrains =
    {
        new TerrainInfo
        {
            Name = "Terrain_Plain",
            Ground = new[]
            {
                new Vector2(-14f, 1f), new Vector2(3f, 1f), new Vector2(7f, 1.05f), new Vector2(18f, 1.05f),
            },
        },
        new TerrainInfo
        {
            Name = "Terrain_Rocks",
            Ground = new[]
            {
                new Vector2(-14f, 1f), new Vector2(-6f, 1f), new Vector2(-3f, 1.15f), new Vector2(0.5f, 1f),
                new Vector2(4f, 0.9f), new Vector2(8f, 1.1f), new Vector2(18f, 1.1f),
            },
            Rock = true,
            Cave = true,
        },
    };

    /// <summary>
    /// The terrains, inactive until LevelManager loads one, each named as the levels' TerrainId, and
    /// the BackgroundFade sprite that LevelManager skips by name (last, so a level with an unknown id
    /// falls back to the first terrain).
    /// </summary>
    static GameObject BuildTerrains(GameAssets assets, out SpriteRenderer backgroundFade)
    {
        GameObject container = global::Build.Root("TerrainContainer");
        foreach (TerrainInfo info in Terrains)
        {
            BuildTerrain(assets, container, info);
        }
        // Made after the terrains so it is the container's last child. It is tinted black, scaled
        // 20 by 12 and sorted at 50, above every other sprite built in this file.
        GameObject fade = global::Build.Child(container, "BackgroundFade");
        backgroundFade = Sprite(fade, assets, "background_fade", 50);
        backgroundFade.color = Color.black;
        fade.transform.localScale = new Vector3(20f, 12f, 1f);
        return container;
    }

    static void BuildTerrain(GameAssets assets, GameObject container, TerrainInfo info)
    {
        GameObject terrain = global::Build.Child(container, info.Name);
        // Deactivated before its components go on, so in Unity their Awake waits until the terrain
        // is turned on.
        terrain.SetActive(false);
        Sprite(terrain, assets, info.Name.ToLowerInvariant());
        Anim(terrain, assets.Clip("TerrainAnimation", 1f));

        GameObject ground = global::Build.Child(terrain, "Ground", "Terrain");
        EdgeCollider2D edge = global::Build.Add<EdgeCollider2D>(ground);
        edge.points = info.Ground;

        GameObject maskGo = global::Build.Child(terrain, "GroundMask");
        SpriteMask groundMask = global::Build.Add<SpriteMask>(maskGo);
        groundMask.sprite = assets.Sprite(info.Name.ToLowerInvariant() + "_mask");
        // GROUND_Y - 1 is 0 while GROUND_Y is 1, so the mask sits at the terrain's origin and
        // would move with a changed ground height.
        maskGo.transform.localPosition = new Vector3(0f, GROUND_Y - 1f, 0f);

        BMTerrain bm = global::Build.Add<BMTerrain>(terrain);
        bm.Mask = groundMask;
        bm.Masks = new[] { groundMask };

        if (info.Cave)
        {
            // A hollow mound: walkers pass under it (head inside = full cover), archers stand on it,
            // arrows stop on it.
            GameObject cave = global::Build.Child(terrain, "Cave", "Cave", new Vector3(4.5f, GROUND_Y + 0.8f, 0f));
            Sprite(cave, assets, "terrain_cave", 5);
            BoxCollider2D box = global::Build.Add<BoxCollider2D>(cave);
            // Centred at (4.5, 1.8), the 2.4 by 1.8 box spans x 3.3 to 5.7 and y 0.9 to 2.7, so
            // its floor meets the Rocks ground line's dip to 0.9 at x = 4.
            box.size = new Vector2(2.4f, 1.8f);
        }

        if (info.Rock)
        {
            GameObject rock = global::Build.Child(terrain, "Rock", "Rock", new Vector3(0.5f, GROUND_Y + 0.25f, 0f));
            Sprite(rock, assets, "terrain_rock", 4);
            CircleCollider2D circle = global::Build.Add<CircleCollider2D>(rock);
            // Centred 0.25 above ground at x = 0.5, the 0.55 circle reaches from y 0.7 to 1.8,
            // partly below the ground line's 1 there.
            circle.radius = 0.55f;
            GameObject rockMaskGo = global::Build.Child(rock, "RockMask");
            SpriteMask rockMask = global::Build.Add<SpriteMask>(rockMaskGo);
            rockMask.sprite = assets.Sprite("terrain_rock_mask");
            RockPusher pusher = global::Build.Add<RockPusher>(rock);
            pusher.BoulderPrefabKey = "Boulder";
            pusher.CanBePushed = true;
            global::Build.Add<TerrainSplatBuddy>(rock).Mask = rockMask;
            // Replaces the one-mask array so BMTerrain gets the rock's mask as well.
            bm.Masks = new[] { groundMask, rockMask };
        }
    }

    /// <summary>The flag an objective plants on the ground; it fades with its Dissolver.</summary>
    static GameObject BuildEnemyBanner(GameAssets assets)
    {
        GameObject banner = global::Build.Root("EnemyBanner");
        // The banner stands at ground height, with its sprite 0.75 above on a child. The
        // Animation, which uses the same clip arguments as the castle's, and the Dissolver go on
        // the root.
        banner.transform.position = new Vector3(0f, GROUND_Y, 0f);
        GameObject pole = global::Build.Child(banner, "BannerSprite", null, new Vector3(0f, 0.75f, 0f));
        Sprite(pole, assets, "enemy_banner", 3);
        Anim(banner, assets.Clip("CastleAnimation", 0.5f));
        global::Build.Add<Dissolver>(banner);
        return banner;
    }

    /// <summary>
    /// The castle at the levels' TowerOffset; LevelManager stands it on the ground raised by
    /// TowerHeight - 1.5, so the bow at 1.5 above its pivot sits TowerHeight above the ground. A
    /// Building-layer FriendTarget takes the enemies' shots.
    /// </summary>
    static GameObject BuildCastle(GameAssets assets, GameManager gm)
    {
        GameObject castle = global::Build.Root("Castle");
        // The start position (-7.5, 1.5) puts the bow, 1.5 above the pivot, at y 3 until
        // LevelManager places the castle.
        castle.transform.position = new Vector3(-7.5f, GROUND_Y + 0.5f, 0f);
        Sprite(castle, assets, "castle", 10);
        Anim(castle, assets.Clip("CastleAnimation", 0.5f));

        // As wide as the spots by the castle (its x ± 1.5) where bombers bring their bombs.
        GameObject hitbox = global::Build.Child(castle, "CastleHitbox", "Building", new Vector3(0f, 0.25f, 0f));
        BoxCollider2D box = global::Build.Add<BoxCollider2D>(hitbox);
        // At 3.5 tall around a centre 0.25 above the pivot, the box reaches from 1.5 below the
        // pivot to 2 above; from the start position that is y 0 to 3.5.
        box.size = new Vector2(3f, 3.5f);
        global::Build.Add<FriendTarget>(hitbox);

        // The bow: the group turns to the aim angle; its sprite's draw clip is scrubbed by power.
        GameObject bow = global::Build.Child(castle, "Bow", null, new Vector3(0f, 1.5f, 0f));
        // Bow holds the position and BowGroup does the turning. The launch point, the next arrow
        // and the aim guides therefore turn with the group, while ShotReadyIndicator, a child of
        // Bow, does not.
        GameObject bowGroup = global::Build.Child(bow, "BowGroup");
        GameObject bowSprite = global::Build.Child(bowGroup, "BowSprite");
        Sprite(bowSprite, assets, "bow", 20);
        Animation bowAnim = Anim(bowSprite, assets.Clip("BowDraw", 1f));

        // The launch point is 0.3 along the group's x axis, a little past the shown arrow at 0.21.
        GameObject launch = global::Build.Child(bowGroup, "LaunchPoint", null, new Vector3(0.3f, 0f, 0f));
        GameObject nextArrow = global::Build.Child(bowGroup, "NextArrowSprite", null, new Vector3(0.21f, 0f, 0f));
        SpriteRenderer nextArrowSr = Sprite(nextArrow, assets, assets.Game.arrow_basic, 21);
        // The three effect sprites sit 0.4 ahead on the next arrow, so they follow it, and all
        // start hidden.
        GameObject fire = global::Build.Child(nextArrow, "VFXFire", null, new Vector3(0.4f, 0f, 0f));
        Sprite(fire, assets, "vfx_fire", 22);
        VFXFireAnimator fireAnim = global::Build.Add<VFXFireAnimator>(fire);
        fireAnim.GlobalRotationOffset = true;
        fireAnim.Rotation = 90f;
        fire.SetActive(false);
        GameObject shock = global::Build.Child(nextArrow, "VFXShock", null, new Vector3(0.4f, 0f, 0f));
        Sprite(shock, assets, "vfx_shock", 22);
        shock.SetActive(false);
        GameObject poison = global::Build.Child(nextArrow, "VFXPoisonBall", null, new Vector3(0.4f, 0f, 0f));
        Sprite(poison, assets, "vfx_poison_ball", 22);
        poison.SetActive(false);

        // Each guide has its own angle object, with a shaft at 0.8 and a tip at 1.6 along it, so
        // top and bottom can be turned apart. Both start hidden and sort at 19, under the bow at
        // 20.
        GameObject angleTop = global::Build.Child(bowGroup, "BowArrowAngleTop");
        GameObject angleBot = global::Build.Child(bowGroup, "BowArrowAngleBot");
        SpriteRenderer shaftTop = Sprite(global::Build.Child(angleTop, "ShaftTop", null, new Vector3(0.8f, 0f, 0f)), assets, "aim_shaft", 19);
        SpriteRenderer tipTop = Sprite(global::Build.Child(angleTop, "TipTop", null, new Vector3(1.6f, 0f, 0f)), assets, "aim_tip", 19);
        SpriteRenderer shaftBot = Sprite(global::Build.Child(angleBot, "ShaftBot", null, new Vector3(0.8f, 0f, 0f)), assets, "aim_shaft", 19);
        SpriteRenderer tipBot = Sprite(global::Build.Child(angleBot, "TipBot", null, new Vector3(1.6f, 0f, 0f)), assets, "aim_tip", 19);
        angleTop.SetActive(false);
        angleBot.SetActive(false);

        GameObject shotReady = global::Build.Child(bow, "ShotReadyIndicator", null, new Vector3(0f, 0.6f, 0f));
        Sprite(shotReady, assets, "shot_ready", 23);

        // The history: a faded copy of the bow that shows the last shot.
        GameObject history = global::Build.Child(castle, "BowHistory", null, new Vector3(0f, 1.5f, 0f));
        GameObject historyGroup = global::Build.Child(history, "BowHistoryGroup");
        GameObject historySprite = global::Build.Child(historyGroup, "BowHistorySprite");
        Sprite(historySprite, assets, "bow_history", 18).color = new Color(1f, 1f, 1f, 0.35f);
        Animation historyAnim = Anim(historySprite, assets.Clip("BowDrawHistory", 1f));

        GameObject reloading = global::Build.Child(castle, "ReloadingIndicator", null, new Vector3(0f, 2.4f, 0f));
        Sprite(reloading, assets, "reloading", 24);
        reloading.SetActive(false);

        GameObject iconHolder = global::Build.Child(castle, "NextArrowIconHolder", null, new Vector3(0f, 2.6f, 0f));
        GameObject icon = global::Build.Child(iconHolder, "NextArrowIcon");
        SpriteRenderer iconSr = Sprite(icon, assets, assets.Game.arrow_basic_icon, 24);

        gm.Bow = bow;
        gm.BowGroup = bowGroup;
        gm.BowAnimation = bowAnim;
        gm.BowArrowAngleTop = angleTop;
        gm.BowArrowShaftTop = shaftTop;
        gm.BowArrowTipTop = tipTop;
        gm.BowArrowAngleBot = angleBot;
        gm.BowArrowShaftBot = shaftBot;
        gm.BowArrowTipBot = tipBot;
        gm.ReloadingIndicator = reloading;
        gm.BowHistory = history;
        gm.BowHistoryGroup = historyGroup;
        gm.BowAnimationHistory = historyAnim;
        gm.NextArrowSprite = nextArrowSr;
        gm.NextArrowIcon = iconSr;
        gm.FireAnimator = fireAnim;
        gm.VFXShock = shock;
        gm.VFXPoisonBall = poison;
        gm.LaunchPoint = launch;
        // ShotReadyIndicators gets a one-element array holding the indicator built above.
        gm.ShotReadyIndicators = new[] { shotReady };
        return castle;
    }
}
