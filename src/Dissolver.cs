/*
 * Drives a dissolve and blink shader on every child SpriteRenderer through MaterialPropertyBlocks,
 * so shared materials are left unedited. FadeOut and Blink only arm countdown timers. Update then
 * runs those timers and pushes colours and fade values each frame; a running fade takes priority
 * over a blink, and DebugMode overrides both. Awake caches the sprites and gives each a random
 * noise offset and scale. RefreshSprites must be called again if the child sprites change.
 */
using UnityEngine;

public class Dissolver : MonoBehaviour
{
    /// <summary>
    /// Length of a blink, as GameConfig.BlinkDur's default; Enemy counts it into the death fade
    /// time of a dissolving death.
    /// </summary>
    public const float BLINK_DUR = 0.25f;

    public bool DebugMode;

    private SpriteRenderer[] m_dissolveSprites;

    [ColorUsage( true, true )]
    public Color Color;

    [ColorUsage( true, true )]
    public Color GlowColor;

    private Color m_glowColor;
    private float m_glowIntensity;
    private Color m_tintSolid;
    private float m_scale;

    public float UVR;

    private float m_fadeDur;
    private float m_fadeDurOrig;
    private float m_blinkDur;
    private float m_blinkDurOrig;
    private float m_fadeOutIntensity;

    public float DebugScale = 14f;

    [Range( 0f, 1f )]
    public float Fade = 1f;

    [Range( 0f, 1f )]
    public float Glow = 1f;

    public Vector2 ScaleRange = new Vector2( 14f, 14f );

    private void Awake()
    {
        // White with zero alpha is the "no solid tint" value that the fade and debug paths also
        // write.
        m_tintSolid = Color.white;
        m_tintSolid.a = 0f;
        m_scale = Random.Range( ScaleRange.x, ScaleRange.y );
        RefreshSprites();
        UpdateSpriteOffset();
    }

    [ContextMenu( "Refresh Sprites" )]
    public void RefreshSprites()
    {
        m_dissolveSprites = GetComponentsInChildren<SpriteRenderer>();
    }

    public void FadeOut( float dur, float glowIntensity = 1f )
    {
        m_fadeOutIntensity = glowIntensity;
        // The original duration is kept as the divisor for fade progress.
        m_fadeDur = m_fadeDurOrig = dur;
    }

    public void Blink()
    {
        m_blinkDur = m_blinkDurOrig = GameManager.Instance.Config.BlinkDur;
    }

    public void ResetFade()
    {
        m_tintSolid = Color.white;
        m_tintSolid.a = 0f;
        Fade = 1f;
        Glow = 0f;
        m_fadeDur = 0f;
        m_scale = Random.Range( ScaleRange.x, ScaleRange.y );
        UpdateSpriteOffset();
        UpdateSprites();
    }

    private void UpdateSpriteOffset()
    {
        foreach ( SpriteRenderer sprite in m_dissolveSprites )
        {
            // Reading the existing block first keeps values set elsewhere, such as _DamageColor
            // from SetDamageColor.
            var prop = new MaterialPropertyBlock();
            sprite.GetPropertyBlock( prop );
            prop.SetFloat( "_UVOX", Random.Range( 0f, 100f ) );
            prop.SetFloat( "_UVOY", Random.Range( 0f, 100f ) );
            prop.SetFloat( "_Scale", m_scale );
            sprite.SetPropertyBlock( prop );
        }
    }

    public void SetDamageColor( Color color )
    {
        foreach ( SpriteRenderer sprite in m_dissolveSprites )
        {
            var prop = new MaterialPropertyBlock();
            sprite.GetPropertyBlock( prop );
            prop.SetColor( "_DamageColor", color );
            sprite.SetPropertyBlock( prop );
        }
    }

    private void Update()
    {
        if ( DebugMode )
        {
            m_scale = DebugScale;
            m_glowIntensity = m_fadeOutIntensity;
            m_glowColor = GlowColor;
            m_tintSolid = Color.white;
            m_tintSolid.a = 0f;
            UpdateSprites();
            return;
        }

        // Fade runs from 1 down to 0. For example, with dur 2, Fade is 0.75 after 0.5 s. The frame
        // that crosses zero clamps Fade to 0, and later frames stop writing, so that last value
        // stays on the sprites.
        if ( m_fadeDur > 0f )
        {
            m_fadeDur -= Time.deltaTime;
            Fade = Mathf.Clamp01( m_fadeDur / m_fadeDurOrig );
            m_glowIntensity = m_fadeOutIntensity;
            m_glowColor = GlowColor;
            m_tintSolid = Color.white;
            m_tintSolid.a = 0f;
            UpdateSprites();
            return;
        }

        if ( m_blinkDur > 0f )
        {
            var config = GameManager.Instance.Config;
            m_blinkDur -= Time.deltaTime;
            // Blink progress runs from 1 down to 0 through the curve. The intensity below
            // evaluates the same curve again on this result, so the curve is applied twice.
            float blink = config.BlinkCurve.Evaluate( Mathf.Clamp01( m_blinkDur / m_blinkDurOrig ) );
            Color clearColor = config.BlinkColor;
            clearColor.a = 0f;
            Color blinkColor = config.BlinkColor;
            m_glowColor = Color.Lerp( clearColor, blinkColor, blink );
            m_glowIntensity = config.BlinkCurve.Evaluate( blink ) * config.BlinkIntensity;
            // The tint blends from fully transparent blink colour to the opaque one.
            m_tintSolid = Color.Lerp( clearColor, blinkColor, blink );
            UpdateSprites();
        }
    }

    /// <summary>
    /// The public Color goes to _GlowColor, while m_glowColor goes to _TextureGlowColor.
    /// </summary>
    private void UpdateSprites()
    {
        foreach ( SpriteRenderer sprite in m_dissolveSprites )
        {
            var prop = new MaterialPropertyBlock();
            sprite.GetPropertyBlock( prop );
            prop.SetColor( "_GlowColor", Color );
            prop.SetColor( "_TextureGlowColor", m_glowColor );
            prop.SetFloat( "_Fade", Fade );
            prop.SetFloat( "_TextureGlow", m_glowIntensity );
            prop.SetColor( "_TintSolid", m_tintSolid );
            sprite.SetPropertyBlock( prop );
        }
    }
}
