/*
 * Checks aiming, the quiver, special arrows and hit effects by playing day 1 through real drags in
 * the game loop. Day1 edits a copy of the first level's data (bonus upgrades, terrain, the unit of
 * every wave) and writes it back before Play, so the level loads with those changes. NewArrows
 * compares active projectiles before and after an action to find the arrows it fired.
 * ShootLeadingOrc waits until an enemy enters an x band and then fires a chosen arrow type by
 * setting the head of the deck. Projectiles and effects are found with FindObjectsOfType and
 * filtered to active objects because pooled ones stay in the scene while inactive.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Aiming and shooting, the quiver, multi and burst shots, arrow flight and hits, special arrows:
/// each through the start's own scene and loop, by drags as the player makes them.
/// </summary>
[Collection("Engine")]
public class ShootingTests
{
    /// <summary>
    /// Starts day 1, optionally on another terrain, with another walker, and with bonus upgrades
    /// in its level data; plays until the level has begun.
    /// </summary>
    static TestGame Day1(string terrain, string unit, params (string id, int rank)[] upgrades)
    {
        TestGame g = TestGame.Start();
        LevelEnemyInfo info = LevelManager.Instance.m_activeLevels[0];
        // BonusUpgrades is always replaced, so with no tuples the day gets an empty bonus list.
        info.BonusUpgrades = upgrades.Select(u => new UpgradeSaveData { id = u.id, rank = u.rank }).ToArray();
        if (terrain != null)
        {
            info.TerrainId = terrain;
        }
        if (unit != null)
        {
            // Replaces every unit key in every wave with the one unit, keeping each wave's size.
            info.Waves = info.Waves.Select(w => { w.UnitKeys = w.UnitKeys.Select(k => unit).ToArray(); return w; }).ToArray();
        }
        // LevelEnemyInfo is copied out of the list, so the edited copy must be written back before
        // Play loads the level.
        LevelManager.Instance.m_activeLevels[0] = info;
        Assert.True(g.Player.Click("PlayButton"));
        // Waits 14 s after Play; the assert that follows fails the test if the level has not begun
        // by then.
        g.Player.Wait(14f);
        Assert.True(LevelManager.Instance.LevelStarted());
        return g;
    }

    static List<Projectile> Active() =>
        Object.FindObjectsOfType<Projectile>().Where(p => p.gameObject.activeInHierarchy).ToList();

    /// <summary>The arrows made active by one action.</summary>
    static List<Projectile> NewArrows(System.Action act)
    {
        List<Projectile> before = Active();
        act();
        // An arrow active before the action is never reported, even if it is still flying.
        return Active().Where(p => !before.Contains(p)).ToList();
    }

    /// <summary>
    /// Direction of a vector in degrees from the +x axis, so (250, 80) gives about 17.7.
    /// </summary>
    static float Angle(Vector3 v) => Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;

    /// <summary>Puts an arrow type at the head of the deck, as if it had been shuffled there.</summary>
    static void Next(Projectile.ArrowType type) => GameManager.Instance.ProjectileDeck[0] = type;

    /// <summary>A flat full-power drag that lands on the rock of Terrain_Rocks at x ≈ 0.5.</summary>
    static void ShootRock(TestGame g) => g.Player.Drag(600, 500, 250, 510);

    [Fact]
    public void DragSetsAngleAndPowerTinyDragAndCooldownDoNotShootInvertAimReverses()
    {
        TestGame g = Day1(null, null);
        GameManager gm = GameManager.Instance;
        Assert.Equal(3, gm.GetArrowCount());

        // A drag of (6, 2) px is too short to fire, and the arrow count stays at 3.
        Assert.Empty(NewArrows(() => g.Player.Drag(600, 500, 594, 498)));
        Assert.Equal(3, gm.GetArrowCount());

        List<Projectile> shot = NewArrows(() => g.Player.Drag(600, 500, 350, 420));
        Assert.Single(shot);
        Assert.Equal(2, gm.GetArrowCount());
        // The drag is 250 by 80 px, about 262 px long. That length over MAX_DIST, clamped to 1,
        // times the curve at 1 is the power; the speed must equal BowPower times this, to 1
        // decimal.
        float power = Mathf.Clamp01(new Vector2(250, 80).magnitude / DragInput.Instance.MAX_DIST)
            * gm.Config.BowShotPowerCurve.Evaluate(1f);
        Assert.Equal(UpgradeManager.Instance.BowPower * power, shot[0].Velocity.magnitude, 1);
        // The drag points at atan2(80, 250) = 17.7°; the aim variance moves it, within its bounds.
        float spread = Angle(shot[0].Velocity) - 17.74f;
        // The aim variance must move the angle away from the drag line; two decimals is the
        // comparison precision.
        Assert.NotEqual(0f, spread, 2);
        Assert.InRange(Mathf.Abs(spread), 0f, gm.Config.BowShotVarianceMax / 2f + UpgradeManager.Instance.BowVariance / 2f + 1f);

        // Still cooling down: no shot.
        Assert.Empty(NewArrows(() => g.Player.Drag(600, 500, 350, 420)));
        Assert.Equal(2, gm.GetArrowCount());

        gm.PlayerData.InvertAim = true;
        // Waiting out the cooldown lets the inverted drag fire; with aim inverted the same drag
        // sends the arrow toward -x.
        g.Player.Wait(UpgradeManager.Instance.BowShotCooldown);
        shot = NewArrows(() => g.Player.Drag(600, 500, 350, 420));
        Assert.Single(shot);
        Assert.True(shot[0].Velocity.x < 0f, "inverted aim should shoot the other way");
        g.NoExceptions();
    }

    [Fact]
    public void DeckHoldsUnlockedSpecialsQueueShowsItRegenOneAtATimeEmptyQuiverDoesNotShoot()
    {
        TestGame g = Day1(null, null, ("BombArrow", 1));
        GameManager gm = GameManager.Instance;
        // One block: 5 basic, the bomb card and one basic for it (7 ≥ ArrowMax 3).
        List<Projectile.ArrowType> block = gm.ProjectileDeck.Take(7).ToList();
        // Out of that block of 7, exactly one card must be the bomb and the other six basic.
        Assert.Equal(1, block.Count(t => t == Projectile.ArrowType.Bomb));
        Assert.Equal(6, block.Count(t => t == Projectile.ArrowType.Basic));
        ArrowQueue queue = WindowManager.Instance.arrowQueue;
        // The queue shows the first 3 cards of the deck in order.
        Assert.Equal(gm.ProjectileDeck.Take(3), queue.m_cards.Select(c => c.arrowType));
        Assert.Equal(Projectile.GetSpriteName(gm.ProjectileDeck[0]), gm.NextArrowSprite.sprite.name);

        // Shortening the cooldown lets three shots go in a row to empty the quiver.
        UpgradeManager.Instance.BowShotCooldown = 0.05f;
        for (int i = 0; i < 3; i++)
        {
            Assert.Single(NewArrows(() => g.Player.Drag(600, 500, 350, 420)));
            Assert.Equal(Projectile.GetSpriteName(gm.ProjectileDeck[0]), gm.NextArrowSprite.sprite.name);
            Assert.Equal(Projectile.GetSpriteIconName(gm.ProjectileDeck[0]), gm.NextArrowIcon.sprite.name);
        }
        Assert.Equal(0, gm.GetArrowCount());
        Assert.False(gm.IsShotReady());
        Assert.Empty(NewArrows(() => g.Player.Drag(600, 500, 350, 420)));

        float regen = UpgradeManager.Instance.ArrowRegen;
        // 0.6 of the regen time gives one arrow back, and one more regen period gives a second, so
        // arrows come back one at a time rather than all at once.
        g.Player.Wait(regen * 0.6f);
        Assert.Equal(1, gm.GetArrowCount());
        g.Player.Wait(regen);
        Assert.Equal(2, gm.GetArrowCount());
        // Only cards with an index of 0 or more are in the queue. Sorted by index, they must match
        // the head of the deck.
        Assert.Equal(gm.ProjectileDeck.Take(2), queue.m_cards.Where(c => c.index >= 0).OrderBy(c => c.index).Select(c => c.arrowType));
        g.NoExceptions();
    }

    [Fact]
    public void QuiverReloadTestEmptiesTheQuiverThenRefillsItAfterTheDelay()
    {
        TestGame g = TestGame.Start();
        GameManager gm = GameManager.Instance;
        // Turning on this debug flag before Play makes the emptied quiver reload as a whole after
        // ReloadDelay.
        gm.Config.Debug_QuiverReloadTest = true;
        g.Player.Click("PlayButton");
        g.Player.Wait(14f);
        for (int i = 0; i < 3; i++)
        {
            Assert.Single(NewArrows(() => g.Player.Drag(600, 500, 350, 420)));
        }
        Assert.Equal(0, gm.GetArrowCount());
        Assert.True(gm.IsReloading());
        Assert.Empty(NewArrows(() => g.Player.Drag(600, 500, 350, 420)));

        // At 80% of the delay the quiver is still empty. After the rest of the delay plus 0.5 s it
        // holds ArrowMax.
        g.Player.Wait(UpgradeManager.Instance.ReloadDelay * 0.8f);
        Assert.Equal(0, gm.GetArrowCount());
        g.Player.Wait(UpgradeManager.Instance.ReloadDelay * 0.2f + 0.5f);
        Assert.Equal(UpgradeManager.Instance.ArrowMax, gm.GetArrowCount());
        Assert.Single(NewArrows(() => g.Player.Drag(600, 500, 350, 420)));
        g.NoExceptions();
    }

    [Fact]
    public void MultiFansItsArrowsAndBurstSpacesThem()
    {
        TestGame g = Day1(null, null, ("MultiArrow", 1), ("BurstArrow", 1));
        UpgradeManager um = UpgradeManager.Instance;

        Next(Projectile.ArrowType.Multi);
        List<Projectile> fan = NewArrows(() => g.Player.Drag(600, 500, 350, 420));
        // One drag fires MultiArrowCount arrows at once. Sorted by angle, neighbors must differ by
        // MultiArrowSpread, rounded to whole degrees.
        Assert.Equal(um.MultiArrowCount, fan.Count);
        List<float> angles = fan.Select(p => Angle(p.Velocity)).OrderBy(a => a).ToList();
        for (int i = 1; i < angles.Count; i++)
        {
            Assert.Equal(um.MultiArrowSpread, angles[i] - angles[i - 1], 0);
        }

        g.Player.Wait(um.BowShotCooldown);
        Next(Projectile.ArrowType.Burst);
        List<Projectile> first = NewArrows(() => g.Player.Drag(600, 500, 350, 420));
        // A burst fires one arrow at once, a second within 0.15 s, and none after. That matches
        // BurstArrowCount of 2.
        Assert.Single(first);
        Assert.Single(NewArrows(() => g.Player.Wait(0.15f)));
        Assert.Empty(NewArrows(() => g.Player.Wait(0.3f)));
        Assert.Equal(2, um.BurstArrowCount);
        g.NoExceptions();
    }

    [Fact]
    public void ArrowsFallTurnWithFlightStickInTheGroundAndPushTheRock()
    {
        TestGame g = Day1("Terrain_Rocks", null);
        Projectile p = NewArrows(() => g.Player.Drag(600, 500, 350, 420)).Single();
        Vector3 v0 = p.Velocity;
        g.Player.Wait(0.5f);
        Assert.Equal(v0.x, p.Velocity.x, 3);
        // Horizontal speed stays the same in flight, and vertical speed changes by Gravity times
        // the 0.5 s elapsed.
        Assert.Equal(v0.y + p.Gravity * 0.5f, p.Velocity.y, 1);
        // The arrow's z rotation follows its flight direction, mapped into 0 to 360 to match
        // eulerAngles.
        Assert.Equal(Mathf.Repeat(Angle(p.Velocity), 360f), p.transform.eulerAngles.z, 0);

        g.Player.Wait(1.5f);
        Vector3 landed = p.transform.position;
        Assert.True(p.gameObject.activeInHierarchy);
        Assert.InRange(landed.y, 0.5f, 1.3f);
        g.Player.Wait(0.5f);
        // Once landed, the arrow stays active and does not move. As a miss it leaves accuracy at
        // 0.
        Assert.Equal(landed, p.transform.position);
        Assert.Equal(0f, LevelManager.Instance.GetAccuracy());

        RockPusher rock = Object.FindObjectOfType<RockPusher>();
        Vector3 rockAt = rock.transform.position;
        g.Player.Wait(UpgradeManager.Instance.BowShotCooldown);
        Projectile r = NewArrows(() => ShootRock(g)).Single();
        g.Player.Wait(1f);
        // The arrow is parented to the rock's stick-in object, and the hit pushes the rock toward
        // +x and shrinks its x scale below 1.
        Assert.Equal(rock.GetStickInBuddy(), r.transform.parent);
        Assert.True(rock.transform.position.x > rockAt.x, "the rock should be pushed along the shot");
        Assert.True(rock.transform.localScale.x < 1f);
        g.NoExceptions();
    }

    /// <summary>
    /// Fires the given arrow when a walking orc comes into the band where the drag's arc meets its
    /// body; returns that orc.
    /// </summary>
    static Enemy ShootLeadingOrc(TestGame g, Projectile.ArrowType type, float minX = 3.3f, float maxX = 3.5f, float x2 = 350, float y2 = 420)
    {
        // Checks every three frames for up to 30 s and throws if no living, unfrozen enemy enters
        // the band between minX and maxX.
        for (float t = 0; t < 30f; t += Player.FRAME * 3)
        {
            Enemy lead = Object.FindObjectsOfType<Enemy>().FirstOrDefault(e => e.hp > 0 && !e.IsFrozen()
                && e.transform.position.x > minX && e.transform.position.x < maxX);
            if (lead != null)
            {
                // The type is set just before the drag, so this shot is the one that uses it.
                Next(type);
                g.Player.Drag(600, 500, x2, y2);
                return lead;
            }
            g.Player.Wait(Player.FRAME * 3);
        }
        throw new Xunit.Sdk.XunitException("no orc came into range");
    }

    [Fact]
    public void ABodyHitDamagesKnocksBackAndHoldsTheArrow()
    {
        TestGame g = Day1(null, "Orc");
        Enemy orc = ShootLeadingOrc(g, Projectile.ArrowType.Basic);
        // Enemies walk toward -x, so the one arrow moving toward +x is the one just fired.
        Projectile arrow = Active().Single(p => p.Velocity.x > 0f);
        bool pushedBack = false;
        for (int i = 0; i < 60; i++)
        {
            // It only ever walks left; the hit pushes it right.
            float x = orc.transform.position.x;
            g.Player.Wait(Player.FRAME);
            pushedBack |= orc.transform.position.x > x + 0.01f;
        }
        // One body hit removes exactly BasicDamage. The arrow stays parented to the body part and
        // records the orc as its host, and accuracy becomes 1 of 1.
        Assert.Equal(orc.maxHp - UpgradeManager.Instance.BasicDamage, orc.hp);
        Assert.True(pushedBack, "the hit should knock the orc back");
        Assert.Equal(orc.BodyHitModifier.transform, arrow.transform.parent);
        Assert.Equal(orc, arrow.Host);
        Assert.Equal(1f, LevelManager.Instance.GetAccuracy());

        // A second arrow into the ground halves the accuracy.
        g.Player.Wait(UpgradeManager.Instance.BowShotCooldown);
        g.Player.Drag(600, 500, 250, 400);
        g.Player.Wait(1.5f);
        Assert.Equal(0.5f, LevelManager.Instance.GetAccuracy());
        g.NoExceptions();
    }

    [Fact]
    public void AHeadHitDealsTheHeadsDamage()
    {
        TestGame g = Day1(null, "Orc");
        // A near-flat full-power shot comes down through head height near x = 0.
        Enemy orc = ShootLeadingOrc(g, Projectile.ArrowType.Basic, 0.45f, 0.65f, 250, 480);
        g.Player.Wait(1f);
        // The head takes HeadMult (2) times the arrow's 1: the orc's 2 hp in one arrow; a body
        // hit leaves it at 1.
        Assert.Equal(0, orc.hp);
        g.NoExceptions();
    }

    [Fact]
    public void AKillCountsTowardsTheObjective()
    {
        TestGame g = Day1(null, null);
        Assert.True(g.ShootUntil("ObjectiveText: Get 2 Kills. (1/2)", 350, 420, 4.2f, 4.8f));
        g.NoExceptions();
    }

    [Fact]
    public void IceFreezesPoisonSickensShockStrikes()
    {
        TestGame g = Day1(null, "Orc", ("IceArrow", 1), ("ShockArrow", 1), ("PoisonArrow", 1), ("BombArrow", 1));
        // The arrow meets whichever orc is in front, so the checks look at all of them.
        ShootLeadingOrc(g, Projectile.ArrowType.Ice);
        g.Player.Wait(1.2f);
        // At least one orc must be frozen and down by exactly 1 hp from the ice arrow.
        Assert.Contains(Object.FindObjectsOfType<Enemy>(), e => e.IsFrozen() && e.hp == e.maxHp - 1);

        ShootLeadingOrc(g, Projectile.ArrowType.Poison);
        g.Player.Wait(1.1f);
        // A sickness area is only ever made on a poisonable host the arrow struck.
        Assert.Contains(Object.FindObjectsOfType<Aoe>(), a => a.gameObject.activeInHierarchy && a.name.StartsWith("PoisonAoe"));

        ShootLeadingOrc(g, Projectile.ArrowType.Shock);
        bool struck = false;
        for (int i = 0; i < 72; i++)
        {
            g.Player.Wait(Player.FRAME);
            struck |= Object.FindObjectsOfType<LightningStrike>().Any(l => l.gameObject.activeInHierarchy);
        }
        // Activity is sampled over 72 frames, because a strike may be short-lived.
        Assert.True(struck, "a shock arrow should call lightning");
        g.NoExceptions();
    }

    [Fact]
    public void BombFireAndIceAtTheRockBlastAndThrowBalls()
    {
        TestGame g = Day1("Terrain_Rocks", null, ("BombArrow", 1), ("FireArrow", 1), ("IceArrow", 1), ("FireBlastUnlock", 1), ("IceBlastUnlock", 1));
        foreach (var (type, ball) in new[] { (Projectile.ArrowType.Ice, "BoulderIceball"), (Projectile.ArrowType.Fire, "BoulderFireball"), (Projectile.ArrowType.Bomb, "Boulder") })
        {
            // Balls of this kind already active are counted first, so the check below needs at
            // least one new ball from this shot.
            int balls = Object.FindObjectsOfType<Boulder>().Count(b => b.gameObject.activeInHierarchy && b.PrefabKey == ball);
            Next(type);
            ShootRock(g);
            bool blast = false;
            for (int i = 0; i < 40; i++)
            {
                g.Player.Wait(Player.FRAME);
                // A fresh blast where the arrow meets the rock's face.
                blast |= Object.FindObjectsOfType<Explosion>().Any(e => e.gameObject.activeInHierarchy
                    && e.duration > e.durationMax - 0.1f && Vector3.Distance(e.transform.position, new Vector3(0f, 1.3f, 0f)) < 0.5f);
            }
            Assert.True(blast, type + " should explode");
            Assert.True(Object.FindObjectsOfType<Boulder>().Count(b => b.gameObject.activeInHierarchy && b.PrefabKey == ball) > balls, type + " should throw a " + ball);
            g.Player.Wait(UpgradeManager.Instance.BowShotCooldown);
        }
        // The fire shot must leave a fire area active once all three shots are done.
        Assert.Contains(Object.FindObjectsOfType<Aoe>(), a => a.gameObject.activeInHierarchy && a.name.StartsWith("FireAoe"));
        g.NoExceptions();
    }

    [Fact]
    public void ShockChainsToNearbyOrcsOneChargeShorterPerHop()
    {
        // The walkers come 1 s apart; an arc range of 3 reaches from one to the next.
        TestGame g = Day1(null, "Orc", ("ShockArrow", 1), ("ShockArrowArcRange", 2));
        ShootLeadingOrc(g, Projectile.ArrowType.Shock);
        List<LightningStrike> seen = new List<LightningStrike>();
        List<int> charges = new List<int>();
        for (int i = 0; i < 90; i++)
        {
            g.Player.Wait(Player.FRAME);
            // Each strike is recorded once, when first seen, in the order the strikes appear.
            foreach (LightningStrike l in Object.FindObjectsOfType<LightningStrike>().Where(l => l.gameObject.activeInHierarchy && !seen.Contains(l)))
            {
                seen.Add(l);
                charges.Add(l.ChargeCount);
            }
        }
        // The strikes must carry ShockArrowArcCount, then 1, then 0 charges: one strike per hop,
        // the last with none left. Every orc must be dead by then.
        Assert.Equal(new[] { UpgradeManager.Instance.ShockArrowArcCount, 1, 0 }, charges);
        Assert.All(Object.FindObjectsOfType<Enemy>(), e => Assert.Equal(0, e.hp));
        g.NoExceptions();
    }

    [Fact]
    public void APoisonedBeastSpreadsGlobsWhenItDiesAfterItsPoisonHasMatured()
    {
        // Beast_06 (8 hp) outlives the poison area's maturing (half of its 10 s); it has
        // PoisonMult 1, so 1 + 1 / 0.5 = 3 globs.
        TestGame g = Day1(null, "Beast_06", ("PoisonArrow", 1));
        string glob = Projectile.GetSpriteName(Projectile.ArrowType.PoisonGlob);
        ShootLeadingOrc(g, Projectile.ArrowType.Poison);
        g.Player.Wait(4.5f);
        // At 4.5 s the beast still lives; by 7.5 s it has died after the poison matured, leaving
        // exactly 3 active globs.
        Assert.DoesNotContain(Object.FindObjectsOfType<Enemy>(), e => e.hp == 0);
        g.Player.Wait(3f);
        Assert.Contains(Object.FindObjectsOfType<Enemy>(), e => e.hp == 0);
        Assert.Equal(3, Active().Count(p => p.ProjSprite.sprite.name == glob));
        g.NoExceptions();
    }

    [Fact]
    public void APierceArrowPassesThroughOneOrcIntoTheNext()
    {
        TestGame g = Day1(null, "Orc", ("PierceArrow", 1));
        ShootLeadingOrc(g, Projectile.ArrowType.Pierce, 0.45f, 0.65f, 250, 480);
        g.Player.Wait(1f);
        // A single pierce arrow must damage two orcs.
        Assert.Equal(2, Object.FindObjectsOfType<Enemy>().Count(e => e.hp < e.maxHp));
        g.NoExceptions();
    }

    [Fact]
    public void AHelmetTakesTheHeadShotAndSparesItsWearer()
    {
        TestGame g = Day1(null, "OrcElite");
        Enemy orc = ShootLeadingOrc(g, Projectile.ArrowType.Basic, 0.45f, 0.65f, 250, 480);
        HitModifier[] parts = orc.GetComponentsInChildren<HitModifier>(true);
        g.Player.Wait(0.7f);
        Assert.Equal(orc.maxHp, orc.hp);
        // The helmet is broken at 0 hp while the wearer keeps full hp, and the head's collider is
        // switched on.
        Assert.Equal(0, parts.Single(h => h.IsHelmet).hp);
        // The broken helmet bares the head beneath it.
        Assert.True(parts.Single(h => h.IsHead).GetComponent<Collider2D>().enabled);
        g.NoExceptions();
    }

    [Fact]
    public void AHeadHitIsACrit()
    {
        TestGame g = Day1(null, "Orc");
        ShootLeadingOrc(g, Projectile.ArrowType.Basic, 0.45f, 0.65f, 250, 480);
        bool crit = false;
        for (int i = 0; i < 60; i++)
        {
            g.Player.Wait(Player.FRAME);
            // The crit is seen as any active object whose name starts with ImpactCrit during the
            // 60 frames after the shot.
            crit |= Object.FindObjectsOfType<Transform>().Any(t => t.gameObject.activeInHierarchy && t.name.StartsWith("ImpactCrit"));
        }
        // The head takes HeadMult (2) times the arrow's 1: more than the arrow's own damage.
        Assert.True(crit, "a head hit should show the crit impact");
        g.NoExceptions();
    }

    [Fact]
    public void AZeroDamageHitDeflectsTheArrow()
    {
        // FireDemonSmall takes nothing from fire (FireMult 0).
        TestGame g = Day1(null, "FireDemonSmall", ("FireArrow", 1));
        ShootLeadingOrc(g, Projectile.ArrowType.Fire);
        Projectile arrow = Active().Single(p => p.Velocity.x > 0f);
        g.Player.Wait(1.2f);
        // After hitting an enemy that takes no fire damage, the arrow's x speed turns negative,
        // and every enemy keeps full hp.
        Assert.True(arrow.Velocity.x < 0f, "the arrow should bounce back");
        Assert.All(Object.FindObjectsOfType<Enemy>(), e => Assert.Equal(e.maxHp, e.hp));
        g.NoExceptions();
    }

    [Fact]
    public void AFireAreaMadeWhenItsPoolRunsEmptyComesOutActive()
    {
        // The pool makes 10 fire areas up front; the 11th is made new.
        TestGame g = Day1(null, null);
        // Eleven areas placed 1 unit apart from x = -4, each with a 10 s life, so all should still
        // be active after 0.5 s.
        List<Aoe> areas = Enumerable.Range(0, 11).Select(i => EffectsManager.Instance.AddAoe("FireAoe", new Vector3(i - 4f, 0.5f), false, 1f, 10f)).ToList();
        g.Player.Wait(0.5f);
        Assert.All(areas, a => Assert.True(a.gameObject.activeInHierarchy, a.name + " is inactive"));
        g.NoExceptions();
    }

    [Fact]
    public void AWalkerThatLeavesAFireAreaAndComesBackInOneStepKeepsBurning()
    {
        TestGame g = Day1(null, "Ogre");
        Enemy ogre = null;
        Assert.True(g.WaitFor(() => (ogre = Object.FindObjectsOfType<Enemy>().FirstOrDefault(e => e.hp > 0 && e.transform.position.x < 6f)) != null, 20f));
        // A wide area just ahead of it, so that it is still well inside when the area has grown.
        Aoe fire = EffectsManager.Instance.AddAoe("FireAoe", ogre.transform.position + Vector3.left, true, 3f, 10f);
        // The area is given the current FireAoeDamage so that a tick lowers the ogre's hp.
        fire.damageInfo = new DamageInfo { Fire = UpgradeManager.Instance.FireAoeDamage };
        g.Player.Wait(1.5f);
        EffectStepper burns = ogre.GetEffectStepper();
        Assert.True(burns.HasAoe(fire));
        // The physics reports an exit and an entry between two updates, as on a slow frame.
        object[] body = { ogre.BodyHitModifier.GetComponent<Collider2D>() };
        foreach (string message in new[] { "OnTriggerExit2D", "OnTriggerEnter2D" })
        {
            // Calls the area's private trigger handlers directly: an exit and then an entry for
            // the same collider within one update, in that order.
            typeof(Aoe).GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(fire, body);
        }
        int hp = ogre.hp;
        g.Player.Wait(1f);
        // The area must still be tied to the ogre after the exit and entry, so a tick within 1 s
        // lowers its hp.
        Assert.True(ogre.hp < hp, "no tick after the step");
        g.NoExceptions();
    }

    [Fact]
    public void AFireAreaThatBurnsOutInALivingWalkerIsNoLongerTiedToIt()
    {
        TestGame g = Day1(null, "Ogre");
        Enemy[] ogres = null;
        Assert.True(g.WaitFor(() => (ogres = Object.FindObjectsOfType<Enemy>().Where(e => e.hp > 0 && e.transform.position.x < 8f).ToArray()).Length >= 2, 20f));
        // A 0.5 s area hosted on the first ogre burns out well within the 2 s wait.
        Aoe first = EffectsManager.Instance.AddAoe("FireAoe", ogres[0].transform.position, false, 1f, 0.5f, ogres[0].BodyHitModifier.transform, ogres[0]);
        g.Player.Wait(2f);
        // The pool hands the burnt-out area to the next ogre; then the first ogre dies.
        Aoe next = EffectsManager.Instance.AddAoe("FireAoe", ogres[1].transform.position, false, 1f, 10f, ogres[1].BodyHitModifier.transform, ogres[1]);
        // The pool reuses the burnt-out instance, so both calls return the same object.
        Assert.Same(first, next);
        // Kills the first ogre at once by removing all of its hp.
        ogres[0].DeltaHp(-ogres[0].hp, default(HitResult), Enemy.DamagedBy.Pierce);
        g.Player.Wait(0.1f);
        // The death of the first ogre must not pull the reused area away from its new host or its
        // new parent.
        Assert.Equal(ogres[1], next.Host);
        Assert.Equal(ogres[1].BodyHitModifier.transform, next.transform.parent);
        g.NoExceptions();
    }
}
