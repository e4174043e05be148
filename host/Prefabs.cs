/// <summary>
/// Every prefab that PrefabManager loads from Resources, registered under its path: the enemies and
/// allies, and the arrows, effects, boulders and areas.
/// </summary>
public static class Prefabs
{
    public static void Register(GameAssets assets)
    {
        EnemyPrefabs.Register(assets);
        ItemPrefabs.Register(assets);
    }
}
