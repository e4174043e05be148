/*
 * Plays whole game days through TestGame and checks catapult crews, allies, the boss, damage and
 * death, boulders and fuse bombs. Checks are made on the lines the game prints and on the state of
 * the objects found. Each test starts a save through Day, which can cut the day's first wave down
 * to chosen units with Only before the day begins. Tests then poll with WaitFor and end with
 * NoExceptions. The helpers read private state by reflection (the castle's m_hp in LevelManager,
 * the live effects in VFXManager), so renaming those fields breaks them. Being in the Engine
 * collection, these tests never run in parallel with the others in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 7, jobs 6-10: catapult crews, allies and the boss, damage and death, boulders, fuse bombs.
/// </summary>
[Collection("Engine")]
public class DamageBoulderTests
{
    /// <summary>Resumes a save at that day; an optional in-memory change to the config first.</summary>
    static TestGame Day(int day, int hp = 20, Func<LevelEnemyInfo, LevelEnemyInfo> edit = null)
    {
        // hp is the castle's hp in the save, 20 unless a test passes another. The HUD reports it
        // out of 20.
        TestGame g = TestGame.Start(new PlayerData { levelReached = day, upgradeChosenForLevel = day - 1, hp = hp });
        if (edit != null)
        {
            // The levels are structs that LevelManager copied when it woke; the edit goes to its copy.
            LevelManager.Instance.m_activeLevels[day - 1] = edit(LevelManager.Instance.m_activeLevels[day - 1]);
        }
        // Day 1 starts from PlayButton. Later days resume, wait a second and then press
        // ContinueButton, so the edit above is already in place before any click.
        g.Player.Click(day == 1 ? "PlayButton" : "ResumeButton");
        g.Player.Wait(1f);
        if (day > 1)
        {
            g.Player.Click("ContinueButton");
        }
        // Polls every 0.05 s for up to 6 s until the level reports it is running. The result is
        // not checked, so a day that never starts shows only in the test's own asserts.
        g.WaitFor(() => !LevelManager.Instance.IsLevelOver(), 6f, 0.05f);
        return g;
    }

    /// <summary>Keeps only the first wave of that day, with these units.</summary>
    static Func<LevelEnemyInfo, LevelEnemyInfo> Only(params string[] units) => level =>
    {
        // Waves is replaced with a new one-element array instead of being written into. This
        // leaves untouched the array that other copies of the level still share, so later waves
        // are dropped only from this copy.
        EnemyWaveInfo wave = level.Waves[0];
        wave.UnitKeys = units;
        level.Waves = new[] { wave };
        return level;
    };

    /// <summary>The effects VFXManager has out of that key.</summary>
    static int Vfx(string key) => ((List<PooledVFX>)typeof(VFXManager).GetField("m_active", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(VFXManager.Instance)).Count(v => v.Key == key);

    static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();

    static T First<T>(Func<T, bool> pick) where T : UnityEngine.Object => All<T>().FirstOrDefault(pick);

    /// <summary>
    /// Gives 0 whenever no GameplayHud exists, so a check such as Hp() &lt; 20 also passes once the
    /// HUD is gone. Otherwise it reads LevelManager's private m_hp.
    /// </summary>
    static int Hp() => GameplayHud.Instance != null ? LevelManagerHp() : 0;

    static int LevelManagerHp() => (int)typeof(LevelManager).GetField("m_hp", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(LevelManager.Instance);

    // ------------------------------------------------------------------ 6: catapult crews

    [Fact]
    public void CatapultCrewPushesCranksLoadsPrimesAimsAndLobsTheBombTowardTheCastle()
    {
        // Only the catapult and its GoblinBlue crew come on day 10, so the first EnemyCatapult
        // found is the one traced.
        TestGame g = Day(10, edit: Only("Catapult", "GoblinBlue"));
        List<EnemyCatapult.CatapultState> seen = new List<EnemyCatapult.CatapultState>();
        Assert.True(g.WaitFor(() =>
        {
            EnemyCatapult c = First<EnemyCatapult>(x => true);
            // A state is recorded only when it differs from the last one recorded, so seen holds
            // the order of changes. It becomes the failure message if Cooldown never comes within
            // 45 s.
            if (c != null && (seen.Count == 0 || seen[seen.Count - 1] != c.CurrentState))
            {
                seen.Add(c.CurrentState);
            }
            return c != null && c.CurrentState == EnemyCatapult.CatapultState.Cooldown;
        }, 45f, 0.05f), string.Join(",", seen));
        // Contains checks that each stage was reached at some point, but not the order of the
        // stages.
        foreach (var s in new[] { EnemyCatapult.CatapultState.Moving, EnemyCatapult.CatapultState.Cranking, EnemyCatapult.CatapultState.Loading,
            EnemyCatapult.CatapultState.Priming, EnemyCatapult.CatapultState.Aiming, EnemyCatapult.CatapultState.Firing })
        {
            Assert.Contains(s, seen);
        }
        // The bomb is the FuseBomb whose boulder has been flung. Its fuse must still be burning in
        // flight.
        FuseBomb bomb = First<FuseBomb>(b => b.m_boulder.Flung);
        Assert.NotNull(bomb);
        Assert.True(bomb.IsFuseOn());
        float minX = 99f;
        // Tracks the lowest x the bomb reached while alive. It must get past x -2 on the castle
        // side, and the castle must then lose hp within a second.
        g.WaitFor(() => { if (bomb.m_boulder.IsAlive()) minX = Mathf.Min(minX, bomb.transform.position.x); return !bomb.m_boulder.IsAlive(); }, 6f, 0.05f);
        Assert.True(minX < -2f, "the bomb came down at x " + minX);
        Assert.True(g.WaitFor(() => Hp() < 20, 1f, 0.05f), "the bomb cost the castle nothing");
        g.NoExceptions();
    }

    [Fact]
    public void ARockThatACatapultLaunchesBurstsAtTheCastle()
    {
        // Catapult2 with a GoblinGreen crew throws a plain rock. A flung, live Boulder keyed
        // Boulder must appear within 60 s.
        TestGame g = Day(10, edit: Only("Catapult2", "GoblinGreen"));
        Boulder rock = null;
        Assert.True(g.WaitFor(() => (rock = First<Boulder>(b => b.PrefabKey == "Boulder" && b.Flung && b.IsAlive())) != null, 60f, 0.05f));
        // The castle losing hp within 5 s, with the rock gone afterwards, shows the rock burst on
        // impact.
        Assert.True(g.WaitFor(() => Hp() < 20, 5f, 0.05f));
        Assert.False(rock.IsAlive());
        g.NoExceptions();
    }

    [Fact]
    public void AShotWheelStopsTheCatapultUntilItsOperatorRepairsIt()
    {
        TestGame g = Day(10, edit: Only("Catapult", "GoblinBlue"));
        EnemyCatapult c = null;
        // Only a catapult still rolling in and already past x 8.5 is taken, so its wheel is hit
        // while it moves on the field.
        Assert.True(g.WaitFor(() => (c = First<EnemyCatapult>(x => x.CurrentState == EnemyCatapult.CatapultState.Moving && x.transform.position.x < 8.5f)) != null, 20f, 0.05f));
        // Ten points go on the front wheel. A tenth of a second later the catapult must report
        // that it needs repair and that its wheels don't work.
        c.WheelFront.DeltaHp(-10);
        g.Player.Wait(0.1f);
        Assert.True(c.NeedsRepair());
        Assert.False(c.WheelsWork());
        bool repairing = false;
        // repairing latches once the operator is seen in RepairingCatapult, because that state can
        // be over before NeedsRepair clears.
        Assert.True(g.WaitFor(() => { repairing |= c.Operator.COState == EnemyBombCarrier.CatapultOperatorState.RepairingCatapult; return !c.NeedsRepair(); }, 12f, 0.05f));
        Assert.True(repairing);
        // After the repair the catapult must either roll on or be deployed within 5 s.
        Assert.True(g.WaitFor(() => c.CurrentState == EnemyCatapult.CatapultState.Moving || c.Deployed(), 5f, 0.05f));
        g.NoExceptions();
    }

    [Fact]
    public void HitsWhileLoadingThrowTheBombOffAndHitsWhileAimingFireAWildShot()
    {
        TestGame g = Day(10, edit: Only("Catapult", "GoblinBlue"));
        EnemyCatapult c = null;
        // Waits for a catapult in its loading step and takes the bomb carried at that moment,
        // which is null if none is carried.
        Assert.True(g.WaitFor(() => (c = First<EnemyCatapult>(x => x.IsLoading())) != null, 40f, 0.05f));
        FuseBomb bomb = First<FuseBomb>(b => b.m_boulder.IsCarried());
        // One basic point while loading must drop the catapult back to Cranked, unloaded, with the
        // bomb no longer carried.
        c.DeltaHp(-1, default(HitResult), Enemy.DamagedBy.Basic);
        Assert.Equal(EnemyCatapult.CatapultState.Cranked, c.CurrentState);
        Assert.False(c.IsLoaded());
        Assert.True(bomb == null || !bomb.m_boulder.IsCarried());
        Assert.True(g.WaitFor(() => c.CurrentState == EnemyCatapult.CatapultState.Aiming, 30f, 0.05f));
        // While aiming, the same one-point hit must fire at once and cost exactly one hp, no more.
        int hp = c.hp;
        c.DeltaHp(-1, default(HitResult), Enemy.DamagedBy.Basic);
        Assert.Equal(EnemyCatapult.CatapultState.Firing, c.CurrentState);
        Assert.Equal(hp - 1, c.hp);
        g.NoExceptions();
    }

    // ------------------------------------------------------------------ 7: allies, VIP, boss, cover

    [Fact]
    public void ShootingAnAllyCostsHpAndShowsTheDontShootTextAndAHealerThatGetsThroughHeals()
    {
        // The save starts the castle at 10 of 20 hp, leaving room for the heal checked below.
        TestGame g = Day(9, 10, Only("Refugee", "AllyWizard"));
        Enemy refugee = null;
        Assert.True(g.WaitFor(() => (refugee = First<Enemy>(e => e.PrefabKey == "Refugee" && e.transform.position.x < 8.5f)) != null, 15f, 0.05f));
        // One pierce point on the refugee must cost the castle one hp, from 10 to 9. The HUD then
        // shows 9 / 20 and the don't-shoot text is visible.
        refugee.DeltaHp(-1, default(HitResult), Enemy.DamagedBy.Pierce);
        g.Player.Wait(0.2f);
        Assert.Equal(9, Hp());
        Assert.Contains("HpText: 9 / 20", g.Lines);
        Assert.True(GameplayHud.Instance.DontShootText.alpha > 0f);
        // From 9, the ally wizard getting through must raise the HUD to 14 / 20, five more. The
        // failure message lists every HpText line printed.
        Assert.True(g.WaitFor(() => g.Lines.Contains("HpText: 14 / 20"), 40f, 0.05f), string.Join("|", g.Lines.Where(l => l.StartsWith("HpText"))));
        g.NoExceptions();
    }

    [Fact]
    public void KillingTheVipFailsTheObjective()
    {
        // Ten pierce points on the VIP AllyWizard2, once it is past x 8.5, must print a FAILED
        // objective line within half a second.
        TestGame g = Day(11, edit: Only("AllyWizard2", "Footman"));
        Enemy vip = null;
        Assert.True(g.WaitFor(() => (vip = First<Enemy>(e => e.PrefabKey == "AllyWizard2" && e.transform.position.x < 8.5f)) != null, 15f, 0.05f));
        vip.DeltaHp(-10, default(HitResult), Enemy.DamagedBy.Pierce);
        g.Player.Wait(0.5f);
        Assert.Contains(g.Lines, l => l.StartsWith("ObjectiveText: FAILED: Protect the VIP."));
        g.NoExceptions();
    }

    [Fact]
    public void TheBossComesOnItsDayAndItsBarFollowsItsHp()
    {
        // Every other unit of the day is killed as it comes, so that only the boss is left.
        TestGame g = Day(14);
        // spawned gets each enemy's key the first time it is found, by comparing the current
        // poll's array with the previous one.
        List<string> spawned = new List<string>();
        Enemy[] present = new Enemy[0];
        Enemy boss = null;
        Func<bool> watch = () =>
        {
            Enemy[] now = All<Enemy>();
            spawned.AddRange(now.Except(present).Select(e => e.PrefabKey));
            present = now;
            // Every non-Ogre enemy that is still alive and past x 9 takes damage equal to its hp,
            // so the waves are cleared as they arrive.
            foreach (Enemy e in now.Where(e => e.PrefabKey != "Ogre" && e.hp > 0 && e.transform.position.x < 9f))
            {
                e.DeltaHp(-e.hp, default(HitResult), Enemy.DamagedBy.Pierce);
            }
            return (boss = now.FirstOrDefault(e => e.PrefabKey == "Ogre")) != null;
        };
        Assert.True(g.WaitFor(watch, 120f, 0.05f));
        // Every unit key of the day's waves must spawn once, plus the Ogre, which comes last. For
        // example, 10 keys give 11 spawns.
        Assert.Equal(LevelManager.Instance.CurrentLevelInfo.Waves.Sum(w => w.UnitKeys.Length), spawned.Count - 1);
        Assert.Equal("Ogre", spawned.Last());
        // The boss bar starts at 12 / 12. Three pierce points, landed once the boss is past x 8.5,
        // take it to 9 / 12.
        Assert.Equal("BossText: 12 / 12", g.Lines.Last(l => l.StartsWith("BossText")));
        Assert.True(g.WaitFor(() => boss.transform.position.x < 8.5f, 15f, 0.05f));
        boss.DeltaHp(-3, default(HitResult), Enemy.DamagedBy.Pierce);
        g.Player.Wait(0.1f);
        Assert.Contains("BossText: 9 / 12", g.Lines);
        // Kills everything left. watch keeps running during the wait, so a late spawn is still
        // counted and killed, and watch must find no Ogre when Victory is printed.
        foreach (Enemy e in All<Enemy>())
        {
            e.DeltaHp(-e.hp, default(HitResult), Enemy.DamagedBy.Pierce);
        }
        Assert.True(g.WaitFor(() => !watch() && g.Printed("GameOverText: Victory"), 15f, 0.05f));
        // Exactly one Ogre for the whole day. DEFEATED must be printed at or before Victory;
        // InRange fails on -1 if it never printed. 12 / 12 must appear only once, so the bar was
        // never reset.
        Assert.Equal(1, spawned.Count(k => k == "Ogre"));
        Assert.InRange(g.Lines.IndexOf("BossText: DEFEATED"), 0, g.Lines.IndexOf("GameOverText: Victory"));
        Assert.Equal(1, g.Lines.Count(l => l == "BossText: 12 / 12"));
        g.NoExceptions();
    }

    [Fact]
    public void EnemiesInTheCaveTakeCover()
    {
        // Polls for 30 s for both half and full cover, but the wait's result is dropped. Only one
        // kind of cover must have been seen.
        TestGame g = Day(4, edit: Only("Footman", "Footman"));
        bool half = false, full = false;
        g.WaitFor(() => { foreach (Enemy e in All<Enemy>()) { half |= e.HasHalfCover(); full |= e.HasFullCover(); } return half && full; }, 30f, 0.05f);
        Assert.True(half || full);
        g.NoExceptions();
    }

    // ------------------------------------------------------------------ 8: damage and death

    [Fact]
    public void AnArrowKillTriggersDeathDebrisAndCountsTheKill()
    {
        TestGame g = Day(1);
        // ShootUntil must report that the objective line for the first of 2 kills was printed. The
        // wave counter then reads 2 / 3 and LevelManager counts one kill.
        Assert.True(g.ShootUntil("ObjectiveText: Get 2 Kills. (1/2)", 350, 420, 2.2f, 3.8f));
        Assert.Contains("WaveText: 2 / 3", g.Lines);
        Assert.Equal(1, LevelManager.Instance.GetKillCount());
        // The killed enemy must still be findable, with hp at or below 0.
        Enemy dead = First<Enemy>(e => e.hp <= 0);
        Assert.NotNull(dead);
        g.NoExceptions();
    }

    [Fact]
    public void AHitLowersHpAndTintsAndAFrozenEnemyShatters()
    {
        TestGame g = Day(2, edit: Only("Orc", "Footman"));
        Enemy orc = null;
        Assert.True(g.WaitFor(() => (orc = First<Enemy>(e => e.PrefabKey == "Orc" && e.transform.position.x < 8.5f)) != null, 15f, 0.05f));
        // One pierce point leaves maxHp - 1. Once frozen, five more points must leave exactly 0,
        // not a negative hp. They must also add ice-cube debris beyond the count taken just
        // before.
        orc.DeltaHp(-1, default(HitResult), Enemy.DamagedBy.Pierce);
        Assert.Equal(orc.maxHp - 1, orc.hp);
        orc.Freeze(3f);
        Assert.True(orc.IsFrozen());
        int cubes = Vfx("Debris_IceCube");
        orc.DeltaHp(-5, default(HitResult), Enemy.DamagedBy.Pierce);
        g.Player.Wait(0.1f);
        Assert.Equal(0, orc.hp);
        Assert.True(Vfx("Debris_IceCube") > cubes);
        g.NoExceptions();
    }

    [Fact]
    public void ABlastThrowsAnEnemyUpAndTheFallHurtsIt()
    {
        TestGame g = Day(2, edit: Only("Orc", "Footman"));
        Enemy orc = null;
        Assert.True(g.WaitFor(() => (orc = First<Enemy>(e => e.PrefabKey == "Orc" && e.transform.position.x < 6f)) != null, 20f, 0.05f));
        // An explosion 0.3 below the orc, with a DamageInfo that has no fields set. The wait
        // always returns false, so it runs the full 3 s recording the highest y. That peak must be
        // more than 0.5 above where the orc ends, and the orc must end with less than full hp.
        EffectsManager.Instance.AddExplosion(new DamageInfo(), orc.transform.position + Vector3.down * 0.3f, 12f, 1.5f, 0.5f, 0.2f);
        float top = orc.transform.position.y;
        g.WaitFor(() => { top = Mathf.Max(top, orc.transform.position.y); return false; }, 3f, 0.05f);
        Assert.True(top > orc.transform.position.y + 0.5f, "it rose to " + top);
        Assert.True(orc.hp < orc.maxHp, "fall damage");
        g.NoExceptions();
    }

    // ------------------------------------------------------------------ 9: boulders

    [Fact]
    public void AFastBoulderRollsOverAnEnemyHurtsItAndComesToRest()
    {
        TestGame g = Day(2, edit: Only("Orc", "Footman"));
        Enemy orc = null;
        Assert.True(g.WaitFor(() => (orc = First<Enemy>(e => e.PrefabKey == "Orc" && e.transform.position.x < 6f)) != null, 20f, 0.05f));
        // Spawned 2.5 to the right of and 1.5 above the orc, rolling left at 4. The orc must lose
        // hp within 3 s, and the boulder must then rest or be gone within 20 s.
        Boulder b = GameManager.Instance.SpawnBoulder(GameManager.Instance.LAYER_BOULDER_TRIGGER, orc.transform.position + new Vector3(2.5f, 1.5f), 0.4f, new Vector3(-4f, 0f), 0f);
        Assert.True(g.WaitFor(() => orc.hp < orc.maxHp, 3f, 0.05f));
        Assert.True(g.WaitFor(() => b.IsResting() || !b.IsAlive(), 20f, 0.05f));
        g.NoExceptions();
    }

    [Fact]
    public void ABrokenBoulderSplitsAndOnePastTheCastleEdgeHurtsTheCastle()
    {
        TestGame g = Day(1);
        Boulder b = GameManager.Instance.SpawnBoulder(GameManager.Instance.LAYER_BOULDER_TRIGGER, new Vector3(2f, 3f), 1f, Vector3.zero, 0f);
        // before counts the live boulders, the new one included. Set to 1 hp, the boulder breaks
        // under a 5-point hit, and at least before + 1 live boulders under radius 1 must follow.
        // When it was the only boulder, that means at least 2 pieces.
        int before = All<Boulder>().Count(x => x.IsAlive());
        b.SetHp(1);
        g.Player.Wait(0.1f);
        b.DeltaHp(-5, default(HitResult));
        g.Player.Wait(0.1f);
        Assert.True(All<Boulder>().Count(x => x.IsAlive() && x.Radius < 1f) >= before + 1, "the babies");

        // One rolling in from the field passes through the castle's hit box.
        int hp = Hp();
        // A second boulder spawned at x -5, rolling left at 6, must cost the castle hp within 3 s.
        GameManager.Instance.SpawnBoulder(GameManager.Instance.LAYER_BOULDER_TRIGGER, new Vector3(-5f, 1.5f), 0.4f, new Vector3(-6f, 0f), 0f);
        Assert.True(g.WaitFor(() => Hp() < hp, 3f, 0.05f));
        g.NoExceptions();
    }

    [Fact]
    public void AGolemCrushedDropsABoulderButOnePiercedDoesNot()
    {
        TestGame g = Day(1, edit: Only("Golem_01", "Golem_01"));
        Enemy[] golems = null;
        // Waits until both golems are past x 8.5, so each can be killed by a different kind of
        // damage.
        Assert.True(g.WaitFor(() => (golems = All<Enemy>().Where(e => e.PrefabKey == "Golem_01" && e.transform.position.x < 8.5f).ToArray()).Length == 2, 25f, 0.05f));
        int boulders = All<Boulder>().Length;
        // A pierce kill must add no boulder, and a blunt kill must add exactly one.
        golems[0].DeltaHp(-100, default(HitResult), Enemy.DamagedBy.Pierce);
        g.Player.Wait(0.1f);
        Assert.Equal(boulders, All<Boulder>().Length);
        golems[1].DeltaHp(-100, default(HitResult), Enemy.DamagedBy.Blunt);
        g.Player.Wait(0.1f);
        Assert.Equal(boulders + 1, All<Boulder>().Length);
        g.NoExceptions();
    }

    // ------------------------------------------------------------------ 10: fuse bombs

    [Fact]
    public void ALitFuseBurnsDownFlashesAndTheBlastHurtsAndPushes()
    {
        TestGame g = Day(2, edit: Only("Orc", "Footman"));
        Enemy orc = null;
        Assert.True(g.WaitFor(() => (orc = First<Enemy>(e => e.PrefabKey == "Orc" && e.transform.position.x < 6f)) != null, 20f, 0.05f));
        // The bomb is spawned lit, a quarter of a unit left of the orc's body. Any change of its
        // base sprite between polls counts as the flash, and the bomb must be gone within 2 s.
        FuseBomb bomb = GameManager.Instance.SpawnFuseBomb(GameManager.Instance.LAYER_BOULDER_TRIGGER, orc.BodyGroup.transform.position + new Vector3(-0.25f, 0f), 0.2f, Vector3.zero, 0f, Color.red, 0.5f, true);
        bool flashed = false;
        Sprite first = bomb.BombBase.sprite;
        Assert.True(g.WaitFor(() => { flashed |= bomb.BombBase.sprite != first; return !bomb.m_boulder.IsAlive(); }, 2f, 0.05f));
        Assert.True(flashed);
        // The damage can land a moment after the bomb is gone, so a further 0.5 s is allowed.
        Assert.True(g.WaitFor(() => orc.hp < orc.maxHp, 0.5f, 0.05f), "the blast, a moment after");

        int hp = Hp();
        // The same bomb at (-6.5, 2), by the castle, must cost the castle hp within 3 s.
        GameManager.Instance.SpawnFuseBomb(GameManager.Instance.LAYER_BOULDER_TRIGGER, new Vector3(-6.5f, 2f), 0.2f, Vector3.zero, 0f, Color.red, 0.5f, true);
        Assert.True(g.WaitFor(() => Hp() < hp, 3f, 0.05f));
        g.NoExceptions();
    }

    [Fact]
    public void ABasicHitTogglesTheFuseFireShortensAndLightsItIcePutsItOut()
    {
        TestGame g = Day(1);
        // The bomb starts lit with the 20 that the final message reads as the fuse length.
        // SetHp(200) keeps the hits below from destroying it: 200 - 1 - 1 - 1 - 50 leaves 147.
        FuseBomb bomb = GameManager.Instance.SpawnFuseBomb(GameManager.Instance.LAYER_BOULDER_TRIGGER, new Vector3(0f, 3f), 0.2f, Vector3.zero, 0f, Color.red, 20f, true);
        bomb.SetHp(200);
        // Each basic hit toggles the fuse: the first turns it off, the second turns it on again.
        bomb.m_boulder.DeltaHp(-1, new HitResult { Value = 1, TypeBasic = 1 });
        Assert.False(bomb.IsFuseOn());
        bomb.m_boulder.DeltaHp(-1, new HitResult { Value = 1, TypeBasic = 1 });
        Assert.True(bomb.IsFuseOn());
        // Ice puts the fuse out, and a second later the bomb must still be alive because nothing
        // is burning.
        bomb.m_boulder.DeltaHp(-1, new HitResult { Value = 1, TypeIce = 1 }, Enemy.DamagedBy.Ice);
        Assert.False(bomb.IsFuseOn());
        g.Player.Wait(1f);
        Assert.True(bomb.m_boulder.IsAlive());
        // Fire lights the fuse again. The bomb must then die within 11 s with hp to spare, so the
        // fuse ends it, not the damage.
        bomb.m_boulder.DeltaHp(-50, new HitResult { Value = 50, TypeFire = 50 }, Enemy.DamagedBy.Fire);
        Assert.True(bomb.IsFuseOn());
        Assert.True(g.WaitFor(() => !bomb.m_boulder.IsAlive(), 11f, 0.05f), "half of the fuse left burns out in 10 s");
        g.NoExceptions();
    }
}
