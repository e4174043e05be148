/*
 * Spawns explosions and area effects from PrefabManager instances. AddExplosion fills missing
 * curves from config, initializes the explosion, styles its sprite from the damage's blast style,
 * and plays a sound. AddAoe initializes an Aoe and returns it to the caller.
 */
using System.Collections.Generic;
using UnityEngine;

public class EffectsManager : MonoBehaviour
{
    public static EffectsManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public void AddExplosion( DamageInfo damage, Vector3 pos, float force, float radius, float duration, float lethalDuration, AnimationCurve scaleCurve = null, AnimationCurve alphaCurve = null, List<Enemy> exclude = null )
    {
        // Null curves fall back to the config's blast curves, so callers may pass only the damage
        // and geometry.
        if ( scaleCurve == null )
        {
            scaleCurve = GameManager.Instance.Config.BlastScaleCurve;
        }

        if ( alphaCurve == null )
        {
            alphaCurve = GameManager.Instance.Config.BlastAlphaCurve;
        }

        var expl = PrefabManager.Instance.GetInstance( "Explosion" ).GetComponent<Explosion>();

        Projectile.GetBlastStyleInfo( damage, out var spriteName, out var glowColor, out var glowIntensity );

        expl.gameObject.SetActive( true );
        expl.Initialize( damage, pos, force, radius, duration, lethalDuration, scaleCurve, alphaCurve, spriteName, exclude );

        // Reading the existing block first keeps other sprite properties. The colour is cast
        // because it is written with SetVector.
        var prop = new MaterialPropertyBlock();
        expl.sprite.GetPropertyBlock( prop );
        prop.SetVector( "_TextureGlowColor", ( Vector4 ) glowColor );
        prop.SetFloat( "_TextureGlow", glowIntensity );
        expl.sprite.SetPropertyBlock( prop );

        AudioManager.PlayExplosion();
    }

    public Aoe AddAoe( string prefabKey, Vector3 pos, bool lockPos, float scale, float duration, Transform parentTrans = null, IAoeHost host = null )
    {
        var aoe = PrefabManager.Instance.GetInstance( prefabKey ).GetComponent<Aoe>();
        aoe.Initialize( pos, lockPos, duration, scale, parentTrans, host );

        return aoe;
    }
}
