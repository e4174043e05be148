/*
 * Turns a pointer drag on this UI element into a bow shot. Pointer down places start and current
 * markers, and the drag events move the current marker. Each frame, Update derives the angle from
 * the vector between the markers and the power from its length scaled by a readiness curve, then
 * hands both to GameManager. Pointer up ends aiming and, if the shot is ready and strong enough,
 * adds random spread, fires, and optionally leaves guide markers for the last shot.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragInput : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IEndDragHandler,
    IDragHandler
{
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one exposed.
    /// </summary>
    public static DragInput Instance { get; internal set; }

    public Image DragStartImage;

    public GameObject DragStart;
    public GameObject DragCurrent;
    public GameObject LastStart;
    public GameObject LastEnd;

    private bool m_aiming;
    private float m_power;
    private float m_angle;

    public bool ShowLastShotGuides;

    private const float MIN_POWER = 0.05f;

    float m_prevPower;
    float m_prevAngle;

    public float MAX_DIST = 100f;

    private void Awake()
    {
        Instance = this;
        DragStart.SetActive( false );
        DragCurrent.SetActive( false );
        LastStart.SetActive( false );
        LastEnd.SetActive( false );
    }

    private void Update()
    {
        var gm = GameManager.Instance;

        // The vector points from the current finger position back to the start, so pulling away
        // aims the opposite way.
        Vector2 dragDir = DragStart.transform.position - DragCurrent.transform.position;

        bool invertAim = GameManager.Instance.PlayerData.InvertAim;

        // For example, dragging 50 px left gives dragDir (50, 0) and an angle of 0°. Inverted aim
        // adds 180°. When not aiming, the angle stays at the last fired one.
        m_angle = m_aiming
            ? Mathf.Atan2( dragDir.y, dragDir.x ) * Mathf.Rad2Deg + ( invertAim ? 180 : 0 )
            : m_prevAngle;

        // While reloading, the ring shows reload progress; otherwise it shows shot readiness.
        DragStartImage.fillAmount = gm.IsReloading() ? gm.GetReloadPercent() : gm.GetShotReadyPercent();
        DragStart.transform.localRotation = Quaternion.Euler( 0, 0, m_angle );
        gm.SetBowHistory( m_prevPower, m_prevAngle );

        if ( !gm.IsShotReady() )
        {
            m_power = 0f;
        }

        if ( m_aiming )
        {
            var mag = dragDir.magnitude;
            // For example, a 50 px drag with MAX_DIST 100 gives 0.5 before the curve; any drag of
            // 100 px or more clamps to 1.
            m_power = Mathf.Clamp01( mag / MAX_DIST );
            var shotReadyPercent = gm.GetShotReadyPercent();
            var bowShotPowerCurveVal = gm.Config.BowShotPowerCurve.Evaluate( shotReadyPercent );
            m_power *= bowShotPowerCurveVal;
        }
        else
            m_power = 0f;

        var powercolor = gm.Config.BowShotPowerGradient.Evaluate( m_power );
        DragStartImage.color = powercolor;
        gm.SetBow( m_power, m_angle );

        gm.BowHistory.SetActive( !LevelManager.Instance.IsLevelOver() && LevelManager.Instance.LevelStarted() );
    }

    public void OnBeginDrag( PointerEventData eventData )
    {
        m_aiming = true;
        DragCurrent.transform.position = eventData.position;
    }

    public void OnDrag( PointerEventData eventData )
    {
        DragCurrent.transform.position = eventData.position;
    }

    public void OnEndDrag( PointerEventData eventData )
    {
        DragCurrent.transform.position = eventData.position;
    }

    public void OnPointerDown( PointerEventData eventData )
    {
        DragStart.SetActive( true );
        DragCurrent.SetActive( true );
        DragStart.transform.position = eventData.position;
        DragCurrent.transform.position = eventData.position;
    }

    public void OnPointerUp( PointerEventData eventData )
    {
        var gm = GameManager.Instance;
        var uPagrade = UpgradeManager.Instance;

        m_aiming = false;
        DragCurrent.SetActive( false );
        DragStart.SetActive( false );

        if ( gm.IsShotReady() )
        {
            // m_power is the value computed by the last Update, not recomputed from this event's
            // position.
            if ( m_power >= MIN_POWER )
            {
                var shotReadyPercent = gm.GetShotReadyPercent();
                var bowCurveVal = gm.Config.BowShotAngleVarianceCurve.Evaluate( shotReadyPercent );
                var baseVariance = gm.Config.BowShotVarianceMax / 2f;
                var playerVariance = uPagrade.BowVariance / 2f;

                // The spread adds the upgrade variance to the config base variance, weighted by a
                // readiness curve. Both are halved so each range spans its full configured width.
                // For example, with BowShotVarianceMax 10 and a curve value of 0.5, the base part
                // is up to ±2.5°.
                float randomVariance = Random.Range( -playerVariance, playerVariance ) +
                    bowCurveVal * Random.Range( -baseVariance, baseVariance );

                m_angle += randomVariance;

                // These stored values include the spread and feed SetBowHistory and the idle angle
                // in Update.
                m_prevPower = m_power;
                m_prevAngle = m_angle;
                
                gm.Shoot( m_power, m_angle );

                LastEnd.transform.position = eventData.position;
                // DragStart keeps its position after being deactivated above, so it still marks
                // where the drag began.
                LastStart.transform.position = DragStart.transform.position;
                LastStart.transform.rotation = LastEnd.transform.rotation = Quaternion.Euler( 0, 0, m_angle );
                LastStart.SetActive( ShowLastShotGuides );
                LastEnd.SetActive( ShowLastShotGuides );
            }
        }
    }

    public bool IsAiming()
    {
        return m_aiming;
    }
}
