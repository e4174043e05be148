/*
 * Spawns a boulder where this object stands when its parent enemy dies, but only if the enemy's
 * killedBy value passes both condition lists. Registration with the host happens in Awake.
 */
using UnityEngine;

public class OnDeathBoulderMaker : MonoBehaviour
{
    public Enemy Host;
    public string BoulderKey = "Boulder";
    public float Radius = 1.0f;
    bool m_madeBoulders;
    public Enemy.DamagedBy[] OrConditions;
    public Enemy.DamagedBy[] AndConditions;

    void Awake()
    {
        Host = GetComponentInParent<Enemy>();
        Host.AddOnKilled(OnHostEnemyKilled);
    }

    void OnHostEnemyKilled()
    {
        if (MeetsConditions())
        {
            // The boulder gets a random vector with x from -2 to 2 and y from 2 to 4, and a random
            // angle from -60 to 60. It then gets 200 hit points and a lifespan between 25 and 35.
            Boulder boulder = GameManager.Instance.SpawnBoulder(GameManager.Instance.LAYER_BOULDER_TRIGGER, transform.position, Radius,
                                    new Vector3(Random.Range(-2.0f, 2.0f), Random.Range(2.0f, 4.0f)), Random.Range(-60.0f, 60.0f), 0.0f, BoulderKey, false);
            boulder.SetHp(200);
            boulder.SetLifespan(Random.Range(25.0f, 35.0f));
        }
    }

    bool MeetsOrConditions()
    {
        bool hasOrConditions = false;
        bool passOrCondition = false;
        foreach (Enemy.DamagedBy killedBy in OrConditions)
        {
            hasOrConditions = true;
            if (Host.killedBy == killedBy)
            {
                passOrCondition = true;
                break;
            }
        }
        // An empty list passes; otherwise any single match passes.
        return !hasOrConditions || passOrCondition;
    }

    bool MeetsAndConditions()
    {
        // An empty list passes. Since killedBy holds one value, the list passes only when every
        // entry equals it.
        bool passAndConditions = true;
        foreach (Enemy.DamagedBy killedBy in AndConditions)
        {
            if (Host.killedBy != killedBy)
            {
                passAndConditions = false;
                break;
            }
        }
        return passAndConditions;
    }

    bool MeetsConditions()
    {
        return MeetsOrConditions() && MeetsAndConditions();
    }
}
