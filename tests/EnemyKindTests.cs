/*
 * Plays campaign days from a save and checks how each enemy kind behaves: walkers on rough ground,
 * archers, wizards, flyers, bomb carriers and sappers, ally archers, walk speed, catapults and hit
 * parts. Resume builds the game at a day, applies an optional change to GameManager's config
 * before the Resume click, and clicks ContinueButton when one exists. Tests then poll with WaitFor
 * and check what the HUD printed, mostly the castle's HpText counting down from 20. Some private
 * fields are read by reflection (a wizard's m_chargePercent, a projectile's arrowType). GroundY
 * casts down onto the Terrain and Rock layers to measure height over the ground.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Enemy kinds as the start runs them: walkers, archers, wizards, flyers, bomb carriers.
/// </summary>
[Collection("Engine")]
public class EnemyKindTests
{
    /// <summary>A save at that day (the upgrade for the day before already chosen), resumed.</summary>
    static TestGame Resume(int day, Action<GameConfig> change = null)
    {
        TestGame g = TestGame.Start(new PlayerData { levelReached = day, upgradeChosenForLevel = day - 1, hp = 20 });
        // Applied after Start and before Resume is clicked, so the day is begun with the config
        // already changed.
        change?.Invoke(GameManager.Instance.Config);
        Assert.True(g.Player.Click("ResumeButton"));
        g.Player.Wait(1f);
        // Unlike Day in the damage tests, ContinueButton is clicked only if it exists, and no wait
        // for the level to start follows.
        if (Player.Find("ContinueButton") != null)
        {
            g.Player.Click("ContinueButton");
        }
        return g;
    }

    static List<T> Alive<T>(string key) where T : Enemy
    {
        // Dead enemies can still be found, so hp > 0 keeps them out.
        return UnityEngine.Object.FindObjectsOfType<T>().Where(e => e.PrefabKey == key && e.hp > 0).ToList();
    }

    static int Fireballs(string key = "BoulderFireball")
    {
        // Counts only active boulders of that key that are not dead.
        return UnityEngine.Object.FindObjectsOfType<Boulder>().Count(b => b.PrefabKey == key && b.gameObject.activeInHierarchy && !b.IsDead());
    }

    static float GroundY(float x)
    {
        // Casts from y 9 straight down for 20 units. When nothing is hit, the default RaycastHit2D
        // has point (0, 0), so the result is 0.
        RaycastHit2D hit = Physics2D.Raycast(new Vector2(x, 9f), Vector2.down, 20f, LayerMask.GetMask("Terrain", "Rock"));
        return hit.point.y;
    }

    // ---------------------------------------------------------------- 1. walkers

    [Fact]
    public void WalkerFollowsTheRockyGroundAndReachingTheGoalHurtsTheCastleByItsHp()
    {
        // Day 4 is on the rocks; its first wave is made a lone orc (2 hp).
        TestGame g = Resume(4, c => c.CampaignLevelInfos[3].Waves[0].UnitKeys = new[] { "Orc" });
        Assert.True(g.WaitFor(() => Alive<Enemy>("Orc").Count > 0, 15f));
        Enemy orc = Alive<Enemy>("Orc")[0];
        int samples = 0, onGround = 0;
        // Samples every 0.25 s until the orc dies, is deactivated or passes x -5.5. Only samples
        // between x -5 and 8 count, and a sample is on the ground when GroundPoint is within 0.2
        // of GroundY.
        while (orc.hp > 0 && orc.gameObject.activeSelf && orc.transform.position.x > -5.5f)
        {
            float x = orc.transform.position.x;
            if (x < 8f && x > -5f)
            {
                samples++;
                onGround += Mathf.Abs(orc.GroundPoint.transform.position.y - GroundY(x)) < 0.2f ? 1 : 0;
            }
            g.Player.Wait(0.25f);
        }
        // A step up sinks the feet a moment before they rise onto it.
        Assert.True(samples > 20 && onGround > samples * 0.8f, onGround + " of " + samples + " samples on the ground");
        // The orc's 2 hp reach the castle as a single loss of 2, from 20 to 18. 19 / 20 never
        // showing rules out two losses of 1.
        Assert.True(g.WaitFor(() => g.Printed("HpText: 18 / 20"), 5f));
        Assert.DoesNotContain("HpText: 19 / 20", g.Lines);
        g.NoExceptions();
    }

    // ---------------------------------------------------------------- 2. archers

    [Fact]
    public void ArcherHaltsOnAClaimedSlotLoadsAimsAndItsArrowHurtsTheCastle()
    {
        TestGame g = Resume(3);
        Assert.True(g.WaitFor(() => Alive<EnemyArcher>("GoblinArcher").Count > 0, 15f));
        EnemyArcher archer = Alive<EnemyArcher>("GoblinArcher")[0];
        var seen = new List<EnemyArcher.ShooterState>();
        g.WaitFor(() =>
        {
            // Records each change of m_shooterState. The wait ends at Pending after a Shoot. Its
            // result is dropped, because the sequence assert below fails anyway if no Shoot came.
            if (seen.Count == 0 || seen[seen.Count - 1] != archer.m_shooterState)
            {
                seen.Add(archer.m_shooterState);
            }
            return archer.m_shooterState == EnemyArcher.ShooterState.Pending && seen.Contains(EnemyArcher.ShooterState.Shoot);
        }, 20f);
        // Pending is filtered out, and then the first five states must be exactly Walk, Halt,
        // Load, Aim and Shoot, in that order.
        Assert.Equal(new[] { EnemyArcher.ShooterState.Walk, EnemyArcher.ShooterState.Halt, EnemyArcher.ShooterState.Load, EnemyArcher.ShooterState.Aim, EnemyArcher.ShooterState.Shoot },
            seen.Where(s => s != EnemyArcher.ShooterState.Pending).Take(5).ToArray());
        Assert.NotEmpty(archer.m_occupiedSlots);
        // The castle is a friend target: an arrow in it costs 5.
        Assert.True(g.WaitFor(() => g.Printed("HpText: 15 / 20"), 3f));
        g.NoExceptions();
    }

    [Fact]
    public void ArcherHitWhileAimingMisfiresAndItIsReported()
    {
        // Day 5's objective is a misfire, and its waves hold archers.
        TestGame g = Resume(5);
        // Counts OnEnemyMisfire events. The handler stays subscribed for the rest of the test.
        int misfires = 0;
        BMObjectiveManager.Instance.OnEnemyMisfire += () => misfires++;
        // Shoots as soon as an archer starts to aim (2.5 s), until one misfires.
        for (int shot = 0; shot < 4 && misfires == 0; shot++)
        {
            // Up to four tries, stopping at the first misfire. Each try waits up to 30 s for an
            // aiming archer, fires one drag shot and gives it 2.5 s to misfire.
            Assert.True(g.WaitFor(() => Alive<EnemyArcher>("GoblinArcher").Any(a => a.m_shooterState == EnemyArcher.ShooterState.Aim), 30f));
            g.Player.Drag(600, 500, 350, 350);
            g.WaitFor(() => misfires > 0, 2.5f);
        }
        Assert.True(misfires > 0, "no misfire reported");
        // Exactly one misfire must be reported, since the loop stops after the first, and the
        // objective must then read 1/1.
        Assert.Equal(1, misfires);
        Assert.True(g.WaitFor(() => g.Printed("ObjectiveText: Cause enemy to misfire. (1/1)"), 1f));
        g.NoExceptions();
    }

    // ---------------------------------------------------------------- 3. wizards

    [Fact]
    public void WizardStopsChargesAndItsFireballBurnsTheCastle()
    {
        // Without the day's archers, whose arrows would reach the castle first.
        TestGame g = Resume(5, c => c.CampaignLevelInfos[4].Waves[0].UnitKeys = new[] { "Wizard_01" });
        Assert.True(g.WaitFor(() => Alive<EnemyWizard>("Wizard_01").Any(w => w.CurrentState == EnemyWizard.WizardState.Charging), 25f));
        EnemyWizard wizard = Alive<EnemyWizard>("Wizard_01")[0];
        Assert.NotEmpty(wizard.m_occupiedSlots);
        Assert.True(g.WaitFor(() => wizard.EnergyBall.activeSelf, 0.5f));
        // A fireball must appear within 5 s and then cost the castle 2 hp, from 20 to 18.
        Assert.True(g.WaitFor(() => Fireballs() > 0, 5f));
        // The lob carries to the castle: the blast there costs 2 (fire 2).
        Assert.True(g.WaitFor(() => g.Printed("HpText: 18 / 20"), 4f), "the fireball did not reach the castle");
        g.NoExceptions();
    }

    static float Charge(EnemyWizard w)
    {
        // Reads the private charge fraction. Unboxing to float throws if the field holds another
        // type, and a renamed field makes GetField return null.
        return (float)typeof(EnemyWizard).GetField("m_chargePercent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(w);
    }

    [Fact]
    public void WizardHitLateInTheChargeFiresAWildWeakShot()
    {
        TestGame g = Resume(5);
        // Waits for any wizard at 5 % charge or more, takes that one and shoots at once.
        Assert.True(g.WaitFor(() => Alive<EnemyWizard>("Wizard_01").Any(w => Charge(w) >= 0.05f), 25f));
        EnemyWizard wizard = Alive<EnemyWizard>("Wizard_01").First(w => Charge(w) >= 0.05f);
        // The arrow lands about 1.4 s later, past a third of the 2.5 s charge.
        g.Player.Drag(600, 500, 355, 370);
        // The hit must put the wizard in Cooldown with the charge reset to 0, and leave a live
        // fireball slower than 5: the wild, weak shot.
        Assert.True(g.WaitFor(() => wizard.hp < wizard.maxHp, 2.5f));
        Assert.Equal(EnemyWizard.WizardState.Cooldown, wizard.CurrentState);
        Assert.Equal(0f, Charge(wizard));
        Boulder wild = UnityEngine.Object.FindObjectsOfType<Boulder>().FirstOrDefault(b => b.PrefabKey == "BoulderFireball" && !b.IsDead());
        Assert.NotNull(wild);
        Assert.True(wild.rb.velocity.magnitude < 5f, "a wild shot flies at under half power: " + wild.rb.velocity.magnitude);
        g.NoExceptions();
    }

    [Fact]
    public void WizardHitInTheCooldownAfterAShotHoldsNoChargeAndFiresNothing()
    {
        TestGame g = Resume(5);
        // Waits for a wizard in FireRecovery, just after its shot. Its charge ball must already be
        // off.
        Assert.True(g.WaitFor(() => Alive<EnemyWizard>("Wizard_01").Any(w => w.CurrentState == EnemyWizard.WizardState.FireRecovery), 30f));
        EnemyWizard wizard = Alive<EnemyWizard>("Wizard_01")[0];
        Assert.False(wizard.EnergyBall.activeSelf, "the charge ball still shows after the shot");
        // Takes the fireball count before the arrow. A hit during Cooldown must not raise it,
        // checked 0.1 s after the hit.
        int before = Fireballs();
        g.Player.Drag(600, 500, 355, 370);
        Assert.True(g.WaitFor(() => wizard.hp < wizard.maxHp, 2.5f));
        Assert.Equal(EnemyWizard.WizardState.Cooldown, wizard.CurrentState);
        g.Player.Wait(0.1f);
        Assert.True(Fireballs() <= before, "a hit in the cooldown fired a wild shot");
        g.NoExceptions();
    }

    // ---------------------------------------------------------------- 4. flyers

    [Fact]
    public void FlyerKeepsItsHeightOverTheGroundChargesAndShootsTheCastle()
    {
        TestGame g = Resume(6);
        Assert.True(g.WaitFor(() => Alive<EnemyFlying>("Wyvern").Count > 0, 15f));
        EnemyFlying wyvern = Alive<EnemyFlying>("Wyvern")[0];
        float lowest = float.MaxValue;
        Assert.True(g.WaitFor(() =>
        {
            // Height over the ground is sampled only once the wyvern is past x 6, until its energy
            // ball shows. The lowest height must stay above 3.
            if (wyvern.transform.position.x < 6f)
            {
                lowest = Mathf.Min(lowest, wyvern.transform.position.y - GroundY(wyvern.transform.position.x));
            }
            return wyvern.EnergyBall.activeSelf;
        }, 20f), "it never charged");
        Assert.True(lowest > 3f, "flies " + lowest + " over the ground");
        // A fireball must then follow within 4 s and take one hp off the castle, from 20 to 19.
        Assert.True(g.WaitFor(() => Fireballs() > 0, 4f));
        Assert.True(g.WaitFor(() => g.Printed("HpText: 19 / 20"), 4f));
        g.NoExceptions();
    }

    [Fact]
    public void FlyerDropsItsCarriedBombNearTheCastle()
    {
        TestGame g = Resume(7, c => c.CampaignLevelInfos[6].Waves[0].UnitKeys = new[] { "WyvernGreen" });
        Assert.True(g.WaitFor(() => Alive<EnemyFlying>("WyvernGreen").Count > 0, 15f));
        EnemyFlying flyer = Alive<EnemyFlying>("WyvernGreen")[0];
        // The lone WyvernGreen of day 7 must start out carrying an object.
        Assert.True(flyer.m_isCarryingObject);
        Boulder bomb = flyer.CarriedAmmo;
        // Once it lets go, within 40 s, it must be between x -7.6 and -6.5, by the castle, and the
        // bomb must no longer be carried.
        Assert.True(g.WaitFor(() => !flyer.m_isCarryingObject, 40f));
        Assert.InRange(flyer.transform.position.x, -7.6f, -6.5f);
        Assert.False(bomb.IsCarried());
        g.NoExceptions();
    }

    // ---------------------------------------------------------------- 5. bomb carriers and sappers

    [Fact]
    public void BombCarrierCarriesItsBombToItsSpotByTheCastleWhereItBlowsUp()
    {
        TestGame g = Resume(8, c => c.CampaignLevelInfos[7].Waves[0].UnitKeys = new[] { "GoblinBombCarrier" });
        Assert.True(g.WaitFor(() => Alive<EnemyBombCarrier>("GoblinBombCarrier").Count > 0, 15f));
        EnemyBombCarrier carrier = Alive<EnemyBombCarrier>("GoblinBombCarrier")[0];
        // The carrier must pick the bomb up, then cross x 0 still carrying it.
        Assert.True(g.WaitFor(() => carrier.m_isCarryingObject, 20f), "never picked the bomb up");
        Assert.True(g.WaitFor(() => carrier.transform.position.x < 0f, 20f));
        Assert.True(carrier.m_isCarryingObject);
        // It holds the lit bomb up at its spot until it blows, before it could reach the goal.
        Boulder bomb = carrier.CarriedAmmo;
        int hp = 0;
        // hp keeps the castle's hp from the last poll while the bomb was alive, so the drop is
        // measured from just before the blast.
        Assert.True(g.WaitFor(() => { if (bomb.IsAlive()) hp = LevelManager.Instance.GetHp(); return !bomb.IsAlive(); }, 40f));
        // The carrier must still be on the field within 0.6 of its TargetSpot. The castle must
        // lose hp within 1 s, and the level must not be over.
        Assert.True(carrier.gameObject.activeInHierarchy, "it left the field with its bomb");
        Assert.InRange(carrier.transform.position.x, carrier.TargetSpot - 0.6f, carrier.TargetSpot + 0.6f);
        Assert.True(g.WaitFor(() => LevelManager.Instance.GetHp() < hp, 1f), "the blast missed the castle");
        Assert.False(LevelManager.Instance.IsLevelOver());
        g.NoExceptions();
    }

    // ---------------------------------------------------------------- gaps: early wizard hit, flyers, sappers

    [Fact]
    public void WizardHitEarlyInTheChargeOnlyCancelsIt()
    {
        // Wizards alone: on day 5 an orc that overtakes the stopped wizard takes the arrow.
        TestGame g = Resume(5, c => c.CampaignLevelInfos[4].Waves[0].UnitKeys = new[] { "Wizard_01" });
        // Waits for Idle, the state before charging, and shoots at once.
        Assert.True(g.WaitFor(() => Alive<EnemyWizard>("Wizard_01").Any(w => w.CurrentState == EnemyWizard.WizardState.Idle), 25f));
        EnemyWizard wizard = Alive<EnemyWizard>("Wizard_01")[0];
        // It idles 1 s, then charges 2.5 s: the arrow lands about 0.4 s into the charge.
        g.Player.Drag(600, 500, 355, 370);
        Assert.True(g.WaitFor(() => wizard.hp < wizard.maxHp, 2.5f));
        // An early hit must only cancel the charge: Cooldown, charge 0, and no fireball anywhere
        // on the field.
        Assert.Equal(EnemyWizard.WizardState.Cooldown, wizard.CurrentState);
        Assert.Equal(0f, Charge(wizard));
        Assert.Equal(0, Fireballs());
        g.NoExceptions();
    }

    [Fact]
    public void FrozenFlyerFallsAndShattersOnTheGround()
    {
        TestGame g = Resume(6, c =>
        {
            // The day 6 wave becomes one Wyvern, and IceArrow at rank 1 is added to the day's
            // bonus upgrades.
            c.CampaignLevelInfos[5].Waves[0].UnitKeys = new[] { "Wyvern" };
            c.CampaignLevelInfos[5].BonusUpgrades = new[] { new UpgradeSaveData { id = "IceArrow", rank = 1 } };
        });
        Assert.True(g.WaitFor(() => Alive<EnemyFlying>("Wyvern").Count > 0, 15f));
        EnemyFlying flyer = Alive<EnemyFlying>("Wyvern")[0];
        // It climbs to y ≈ 7.5; an ice arrow that comes down there near x 0, 1.5 s after the shot.
        for (float t = 0; t < 30f && !flyer.IsFrozen(); t += 0.1f)
        {
            // Each 0.1 s step checks whether the flyer is alive and between x 0.4 and 1.2. t
            // counts only those steps, so the up to 2 s waited after each shot is not counted
            // toward the 30 s limit.
            float x = flyer.transform.position.x;
            if (x > 0.4f && x < 1.2f && flyer.hp > 0)
            {
                // The first deck slot is set to Ice before each shot, so the arrow fired by the
                // drag is an ice arrow.
                GameManager.Instance.ProjectileDeck[0] = Projectile.ArrowType.Ice;
                g.Player.Drag(600, 500, 480, 240);
                g.WaitFor(flyer.IsFrozen, 2f);
            }
            g.Player.Wait(0.1f);
        }
        Assert.True(flyer.IsFrozen(), "never frozen");
        // The flyer must freeze more than 1.5 above the ground, then die by Falling within 5 s and
        // end less than 1 above the ground.
        float height = flyer.transform.position.y - GroundY(flyer.transform.position.x);
        Assert.True(height > 1.5f, "froze at " + height + " over the ground");
        // Frozen in the air it keeps 1 hp; the ground breaks it.
        Assert.True(g.WaitFor(() => flyer.hp <= 0, 5f), "it never shattered");
        Assert.Equal(Enemy.DamagedBy.Falling, flyer.killedBy);
        Assert.True(flyer.transform.position.y - GroundY(flyer.transform.position.x) < 1f);
        g.NoExceptions();
    }

    [Fact]
    public void BothSuicideBombersOfDay8CarryABomb()
    {
        // The second spawns third in its wave; its bomb appears 3 behind it and was removed at x 14.
        TestGame g = Resume(8);
        // Both carriers of day 8 as shipped must be alive at once, each carrying within 15 s, with
        // its TargetAmmo active.
        Assert.True(g.WaitFor(() => Alive<EnemyBombCarrier>("GoblinBombCarrier").Count == 2, 20f));
        List<EnemyBombCarrier> carriers = Alive<EnemyBombCarrier>("GoblinBombCarrier");
        Assert.True(g.WaitFor(() => carriers.All(c => c.m_isCarryingObject), 15f), "one walks in without a bomb");
        Assert.All(carriers, c => Assert.True(c.TargetAmmo.gameObject.activeSelf));
        g.NoExceptions();
    }

    [Fact]
    public void SapperLightsItsBombNearTheCastle()
    {
        TestGame g = Resume(8, c => c.CampaignLevelInfos[7].Waves[0].UnitKeys = new[] { "GoblinSapper" });
        Assert.True(g.WaitFor(() => Alive<EnemyBombCarrier>("GoblinSapper").Count > 0, 15f));
        EnemyBombCarrier sapper = Alive<EnemyBombCarrier>("GoblinSapper")[0];
        // A sapper must hold its bomb within 1 s, with the fuse still unlit.
        Assert.True(g.WaitFor(() => sapper.m_isCarryingObject, 1f), "a sapper starts with its bomb in hand");
        FuseBomb bomb = sapper.TargetAmmo.GetComponent<FuseBomb>();
        Assert.False(bomb.IsFuseOn());
        // It must reach LightFuseGround within 40 s, left of x 0, and the fuse must be on within 3
        // s after that.
        Assert.True(g.WaitFor(() => sapper.CState == EnemyBombCarrier.CarrierState.LightFuseGround, 40f), "never lit the fuse");
        Assert.True(sapper.transform.position.x < 0f);
        Assert.True(g.WaitFor(() => bomb.IsFuseOn(), 3f));
        g.NoExceptions();
    }
    // ---------------------------------------------------------------- riders, ally archers, lost bombs

    [Fact]
    public void FlyerWhoseRiderIsShotOffDropsItsAmmoAndStopsShooting()
    {
        // Each key plays its own game through Resume. The Equal below checks that WyvernYellow
        // carries ammo and WyvernRider does not.
        foreach (string key in new[] { "WyvernRider", "WyvernYellow" })
        {
            TestGame g = Resume(7, c => c.CampaignLevelInfos[6].Waves[0].UnitKeys = new[] { key });
            Assert.True(g.WaitFor(() => Alive<EnemyFlying>(key).Count > 0, 15f));
            EnemyFlying flyer = Alive<EnemyFlying>(key)[0];
            Boulder ammo = flyer.CarriedAmmo;
            Assert.Equal(key == "WyvernYellow", ammo != null);
            // An arrow that comes down on its back from above, fired as it passes x 1.3.
            Assert.True(g.WaitFor(() => flyer.transform.position.x < 1.3f, 30f));
            g.Player.Drag(600, 500, 480, 240);
            Assert.True(g.WaitFor(() => flyer.Rider.hp <= 0, 3f), key + ": the rider was never hit");
            Assert.True(flyer.hp > 0);
            Assert.Null(flyer.CarriedAmmo);
            if (ammo != null)
            {
                Assert.False(ammo.IsCarried());
                // Dropped ammo must be free and fall more than 2 below the flyer within 3 s.
                Assert.True(g.WaitFor(() => ammo.transform.position.y < flyer.transform.position.y - 2f, 3f), "the ammo did not fall");
            }
            int fireballs = Fireballs();
            // Assert.False on a 12 s wait means neither a charge ball nor a new fireball may
            // appear at any time in it. EnergyBall is checked for null because a flyer may have
            // none.
            Assert.False(g.WaitFor(() => (flyer.EnergyBall != null && flyer.EnergyBall.activeSelf) || Fireballs() > fireballs, 12f), key + " shot on without its rider");
            g.NoExceptions();
        }
    }

    [Fact]
    public void AllyArcherWalksOutOfTheCastleAndShootsTheEnemies()
    {
        // Day 11 as it ships: the archer comes with the VIP. The player never shoots.
        TestGame g = Resume(11);
        Assert.True(g.WaitFor(() => Alive<EnemyArcher>("AllyGoblinArcher").Count > 0, 15f));
        EnemyArcher ally = Alive<EnemyArcher>("AllyGoblinArcher")[0];
        // The ally starts left of x -7.5. It then aims from between x -6 and -4.5, mirrored with a
        // localScale.x of -1.
        Assert.True(ally.transform.position.x < -7.5f, "it comes from behind the castle");
        Assert.True(g.WaitFor(() => ally.m_shooterState == EnemyArcher.ShooterState.Aim, 20f));
        Assert.InRange(ally.transform.position.x, -6f, -4.5f);
        Assert.Equal(-1f, ally.transform.localScale.x);
        // A kill within 30 s, with stat_shots still 0, shows that the ally's arrows made it, not
        // the player's.
        Assert.True(g.WaitFor(() => LevelManager.Instance.GetKillCount() > 0, 30f), "its arrows killed nothing");
        Assert.Equal(0, GameManager.Instance.PlayerData.stat_shots);
        g.NoExceptions();
    }

    [Fact]
    public void BomberAndSapperThatLoseTheirBombGiveUpAndWalkOn()
    {
        // The bomb is thrown off the field to the right, where it is removed without a blast.
        TestGame g = Resume(8, c => c.CampaignLevelInfos[7].Waves[0].UnitKeys = new[] { "GoblinBombCarrier" });
        Assert.True(g.WaitFor(() => Alive<EnemyBombCarrier>("GoblinBombCarrier").Count > 0, 15f));
        EnemyBombCarrier bomber = Alive<EnemyBombCarrier>("GoblinBombCarrier")[0];
        Assert.True(g.WaitFor(() => bomber.TargetAmmo != null, 2f));
        Boulder bomb = bomber.TargetAmmo;
        // Flung to the right at 30 along x, the bomb must be removed within 2 s.
        bomb.Fling(0f, new Vector3(30f, 3f, 0f));
        Assert.True(g.WaitFor(() => !bomb.IsAlive(), 2f));
        // Assert.False on a 20 s wait: the bomber must never carry again. It must walk on in
        // WalkingWithoutAmmo and cost the castle 1 hp when it arrives.
        Assert.False(g.WaitFor(() => bomber.m_isCarryingObject, 20f), "it picked a bomb up again");
        Assert.Equal(EnemyBombCarrier.CarrierState.WalkingWithoutAmmo, bomber.CState);
        Assert.True(g.WaitFor(() => g.Printed("HpText: 19 / 20"), 20f), "it never reached the castle");

        // A fresh game for the sapper, which is taken once it is past x 8. A one-point basic hit
        // must free the bomb at once, before the bomb is flung away.
        g = Resume(8, c => c.CampaignLevelInfos[7].Waves[0].UnitKeys = new[] { "GoblinSapper" });
        Assert.True(g.WaitFor(() => Alive<EnemyBombCarrier>("GoblinSapper").Any(s => s.transform.position.x < 8f), 20f));
        EnemyBombCarrier sapper = Alive<EnemyBombCarrier>("GoblinSapper")[0];
        bomb = sapper.TargetAmmo;
        // A hit knocks the bomb out of its hands.
        sapper.DeltaHp(-1, default(HitResult), Enemy.DamagedBy.Basic);
        Assert.False(sapper.m_isCarryingObject);
        bomb.Fling(0f, new Vector3(30f, 3f, 0f));
        Assert.True(g.WaitFor(() => !bomb.IsAlive(), 2f));
        // For 20 s the sapper must neither carry again nor reach LightFuseGround. It must then
        // reach the castle and cost it one hp.
        Assert.False(g.WaitFor(() => sapper.m_isCarryingObject || sapper.CState == EnemyBombCarrier.CarrierState.LightFuseGround, 20f));
        Assert.True(g.WaitFor(() => g.Printed("HpText: 19 / 20"), 20f), "it never reached the castle");
        g.NoExceptions();
    }

    // ---------------------------------------------------------------- walk speed, archer ammo, catapult, hit parts

    [Fact]
    public void TheEnemySpeedMultiplierScalesTheWalkOnce()
    {
        TestGame g = Resume(2, c =>
        {
            // At a multiplier of 2 the orc must cover about twice StatSpeed in one second. With a
            // StatSpeed of 1 that is between 1.7 and 2.3, so a multiplier applied twice, giving 4,
            // fails.
            c.EnemySpeedMult = 2f;
            c.CampaignLevelInfos[1].Waves[0].UnitKeys = new[] { "Orc" };
        });
        Assert.True(g.WaitFor(() => Alive<Enemy>("Orc").Any(o => o.transform.position.x < 8f), 15f));
        Enemy orc = Alive<Enemy>("Orc")[0];
        float x = orc.transform.position.x;
        g.Player.Wait(1f);
        // Its speed varies by up to 10 %; twice that in a second at a multiplier of 2.
        Assert.InRange(x - orc.transform.position.x, orc.StatSpeed * 2f * 0.85f, orc.StatSpeed * 2f * 1.15f);
        g.NoExceptions();
    }

    [Fact]
    public void AnArcherShootsTheArrowTypeItCarries()
    {
        TestGame g = Resume(3);
        Assert.True(g.WaitFor(() => Alive<EnemyArcher>("GoblinArcher").Count > 0, 15f));
        EnemyArcher archer = Alive<EnemyArcher>("GoblinArcher")[0];
        // Set before the archer shoots, so the arrow it fires next is an ice arrow.
        archer.ArrowType = Projectile.ArrowType.Ice;
        Assert.True(g.WaitFor(() => archer.m_shooterState == EnemyArcher.ShooterState.Shoot, 20f));
        // Reads the private arrowType of each projectile. At least one active projectile must be
        // ice.
        var type = typeof(Projectile).GetField("arrowType", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<Projectile>(), p => p.gameObject.activeSelf && (Projectile.ArrowType)type.GetValue(p) == Projectile.ArrowType.Ice);
        g.NoExceptions();
    }

    static EnemyCatapult Catapult(Func<EnemyCatapult, bool> pick)
    {
        return UnityEngine.Object.FindObjectsOfType<EnemyCatapult>().FirstOrDefault(pick);
    }

    [Fact]
    public void IceOnAnAimingCatapultPutsTheFuseOutForAWholePrime()
    {
        TestGame g = Resume(10);
        EnemyCatapult c = null;
        // Day 10 as shipped. Waits up to 70 s for an aiming catapult and takes the fuse bomb being
        // carried.
        Assert.True(g.WaitFor(() => (c = Catapult(x => x.CurrentState == EnemyCatapult.CatapultState.Aiming)) != null, 70f));
        FuseBomb bomb = UnityEngine.Object.FindObjectsOfType<FuseBomb>().First(b => b.m_boulder.IsCarried());
        // An ice hit while aiming must send the catapult back to Priming with the fuse out. It
        // must still be so half a PrimeTime later, and back in Aiming within one more PrimeTime.
        c.DeltaHp(-1, default(HitResult), Enemy.DamagedBy.Ice);
        g.Player.Wait(c.PrimeTime / 2);
        Assert.Equal(EnemyCatapult.CatapultState.Priming, c.CurrentState);
        Assert.False(bomb.IsFuseOn());
        Assert.True(g.WaitFor(() => c.CurrentState == EnemyCatapult.CatapultState.Aiming, c.PrimeTime));
        g.NoExceptions();
    }

    [Fact]
    public void ACatapultKilledCrankedMustCrankAgainInItsNextLife()
    {
        // Day 10's second wave becomes one catapult and its crew.
        TestGame g = Resume(10, cfg => cfg.CampaignLevelInfos[9].Waves[1].UnitKeys = new[] { "Catapult", "GoblinBlue" });
        EnemyCatapult c = null;
        Assert.True(g.WaitFor(() => (c = Catapult(x => x.IsCranked())) != null, 60f));
        // Kills the catapult while cranked, with damage equal to its hp. When the same object
        // comes back active with hp above 0, it must start uncranked.
        c.DeltaHp(-c.hp, default(HitResult), Enemy.DamagedBy.Basic);
        Assert.True(g.WaitFor(() => c.gameObject.activeSelf && c.hp > 0, 60f), "the catapult was not used again");
        Assert.False(c.IsCranked());
        g.NoExceptions();
    }

    [Fact]
    public void AFrozenGolemStillResistsPierce()
    {
        TestGame g = Resume(2, c => c.CampaignLevelInfos[1].Waves[0].UnitKeys = new[] { "Golem_01" });
        Assert.True(g.WaitFor(() => Alive<Enemy>("Golem_01").Count > 0, 15f));
        Enemy golem = Alive<Enemy>("Golem_01")[0];
        DamageInfo pierce = new DamageInfo { Pierce = 2 };
        // Two pierce points on the golem's body give 1, through its 0.5 multiplier. Frozen, the
        // same hit must give 3, that is 2 × 3 × 0.5.
        Assert.Equal(1, HitModifier.Calculate(pierce, golem.BodyHitModifier, golem).Value);
        golem.Freeze(3f);
        // Frozen, it takes three times the pierce, still by its own pierce multiplier of 0.5.
        Assert.Equal(3, HitModifier.Calculate(pierce, golem.BodyHitModifier, golem).Value);
        g.NoExceptions();
    }

    [Fact]
    public void ADetonationTakesAPartOutOfReachForASecondOnly()
    {
        TestGame g = Resume(2, c => c.CampaignLevelInfos[1].Waves[0].UnitKeys = new[] { "Orc" });
        Assert.True(g.WaitFor(() => Alive<Enemy>("Orc").Any(o => o.transform.position.x < 8f), 15f));
        HitModifier body = Alive<Enemy>("Orc")[0].BodyHitModifier;
        Collider2D hitBox = body.GetComponent<Collider2D>();
        // The hit box must be off after 0.5 s and on again 0.6 s later, 1.1 s in, which bounds the
        // gap to about a second.
        body.ActivatePhysicalDetonation();
        g.Player.Wait(0.5f);
        Assert.False(hitBox.enabled);
        g.Player.Wait(0.6f);
        Assert.True(hitBox.enabled);
        g.NoExceptions();
    }
}
