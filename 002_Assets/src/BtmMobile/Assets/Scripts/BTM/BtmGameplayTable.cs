/*
 * Holds one asset's worth of gameplay and feedback tuning: path costs, movement, block, slime,
 * trail, laser, wind, cleaner, music, door and switch values, plus references to palettes,
 * chapters, tick settings and achievements. A few values are public fields. Most sit in hidden
 * serialized fields and are reached through public properties, each tagged with a
 * BtmEditorLiveTweakData key string. Data flows one way: whatever the asset saved is loaded into
 * the fields, and properties read it or overwrite it. The static Current property returns the
 * table that BtmMain.Instance holds, and ShallowCopy clones the object field by field. Most
 * setters store their input as given; SlimeTimePivoting and SlimeMaxVelocity reshape it first.
 */
using Algorithms;

using UnityEngine;

/// <summary>
/// As a ScriptableObject this table is a Unity asset. The values below are saved in that asset, and
/// the field initializers only supply the starting values of a newly created one. Unity writes
/// saved data straight into the fields when it loads the asset, so none of the property setters
/// further down run at that point.
/// </summary>
public class BtmGameplayTable : ScriptableObject
{
    /// <summary>
    /// Chooses how switch icons blink, and is stored in m_switchIconBlinkType. The members take the
    /// implicit values Circle = 0 and Glow = 1. Unity saves an enum as that number, so inserting or
    /// reordering members changes what existing assets mean.
    /// </summary>
    public enum eSwitchIconBlinkType
    {
        Circle,
        Glow
    }

    /// <summary>
    /// The fields from here through moveDeceleration are public and carry no HideInInspector and no
    /// wrapping property. They therefore show in the default inspector and are used as fields.
    /// Manhattan is only the starting value; an asset may hold any HeuristicFormula member.
    /// </summary>
    public HeuristicFormula PathFindHeuristicFormula = HeuristicFormula.Manhattan;

    /// <summary>
    /// Both path-find costs are ints with no initializer, so a new asset starts them at 0 until it
    /// is edited. Nothing in this class limits their sign or size.
    /// </summary>
    public int ItemPathFindCost;

    public int FencePathFindCost;

    /// <summary>
    /// The defaults give a top speed of 5 with acceleration and deceleration of 1. All three are
    /// plain floats with no range check, so a zero or negative value is stored as is.
    /// </summary>
    public float moveMaxSpeed = 5f;

    public float moveAcceleration = 1f;

    public float moveDeceleration = 1f;

    /// <summary>
    /// From here on, each tuning value is a protected or private field marked SerializeField and
    /// HideInInspector. Unity still saves it, but the default inspector does not draw it, and code
    /// reaches it through the matching public property below. Unity matches saved data by field
    /// name, so renaming one of these fields makes existing assets fall back to the initializer.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    protected Color m_RewindFadeColor = Color.white;

    /// <summary>
    /// Exposed as StopTimeWhenMoving, whose name differs from this field's name, so a search for
    /// uses has to cover both. The default is true.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    protected bool m_bFrozeTimeWhenMoving = true;

    /// <summary>
    /// Exposed as HudHideEditorInfoInChapter. The default is true, and the setter flips it with no
    /// side effect.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    protected bool m_bHudHideEditorInfoInChapter = true;

    /// <summary>
    /// This field and the other MoveTile values below all start at 1, except the scale target max
    /// and the magnet distance, which start at 1.5.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    protected float m_MoveTileScalePropagationSpeed = 1f;

    [HideInInspector]
    [SerializeField]
    protected float m_MoveTileScaleTargetSpeed = 1f;

    /// <summary>
    /// A Vector2 that holds a pair of limits, x first and y second. The default Vector2.one puts
    /// both ends at 1 until an asset sets a spread.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    protected Vector2 m_MoveTileSilouhetteMinMaxScale = Vector2.one;

    [SerializeField]
    [HideInInspector]
    protected float m_MoveTileSilouhetteSpeedScale = 1f;

    /// <summary>
    /// The scale target max and the magnet distance share the default of 1.5 but are separate
    /// fields with separate properties.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    protected float m_MoveTileScaleTargetMax = 1.5f;

    [HideInInspector]
    [SerializeField]
    protected float m_MoveTileScaleMagnetDist = 1.5f;

    /// <summary>
    /// There are three alpha speeds: a target speed, a consume target speed and a propagation
    /// speed, each defaulting to 1. Each is set independently through its own property.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    protected float m_MoveTileAlphaTargetSpeed = 1f;

    [HideInInspector]
    [SerializeField]
    protected float m_MoveTileConsumeAlphaTargetSpeed = 1f;

    [HideInInspector]
    [SerializeField]
    protected float m_MoveTileAlphaPropagationSpeed = 1f;

    // psy
    [HideInInspector]
    [SerializeField]
    protected int CollectRange = 5;

    /// <summary>
    /// CollectRange just above (int, 5) and this ConsumeTime (0.1) lack the m_ prefix. They are
    /// exposed as PsychobotManualCollectRange and PsychobotMoveConsumeTime.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    protected float ConsumeTime = 0.1f;

    /// <summary>
    /// The threshold is an int that defaults to 0 cells, and the factor below is a float that
    /// defaults to 4. They are exposed as PsychobotMoveCellDecelThreshold and
    /// PsychobotMoveCellDecelFactor, and neither property checks its input.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    protected int m_moveCellDecelThreshold = 0;

    [SerializeField]
    [HideInInspector]
    protected float m_moveCellDecelFactor = 4f;

    /// <summary>
    /// The snooze flag defaults to true and pairs with m_PsychobotSnoozeTime (10) below. The reject
    /// cooldown in between is a separate value of 0.16.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    protected bool m_PsychobotUseSnooze = true;

    [SerializeField]
    [HideInInspector]
    protected float m_PsyRejectCooldownTime = 0.16f;

    [HideInInspector]
    [SerializeField]
    protected float m_PsychobotSnoozeTime = 10f;

    /// <summary>
    /// This PsyGrabBeam group shares its shape with the canon, magnet, slime recycler, block
    /// collector, wind and cleaner groups. Each has a count of trail items per cell, a shift speed,
    /// and three Vector2 pairs for scale, scale offset and offset speeds, all with identical
    /// defaults. Most groups also have a fade curve. The groups are separate fields, so tuning one
    /// leaves the others untouched.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private bool m_PsyGrabBeamActive = true;

    /// <summary>
    /// Has no initializer, so its curve comes from the asset's saved data. The other fade and
    /// propagation curves declared without an initializer behave the same way.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private AnimationCurve m_PsyGrabBeamFadeCurve;

    /// <summary>
    /// A float rather than an int, so a fractional per-cell count such as 1.5 can be stored. The
    /// default is 2.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private float m_PsyGrabBeamNumTrailItemPerCell = 2f;

    /// <summary>
    /// The default is negative, -0.15. Its sign is kept as stored, because no setter for the shift
    /// speeds changes it.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private float m_PsyGrabBeamShiftSpeed = -0.15f;

    /// <summary>
    /// The default scale pair is (0.5, 1.2), with x below y. The offset pair below defaults to
    /// (-0.2, 0.2), symmetric around zero, and the speeds pair to (1, 10).
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private Vector2 m_PsyGrabBeamMinMaxScale = new Vector2(0.5f, 1.2f);

    [SerializeField]
    [HideInInspector]
    private Vector2 m_PsyGrabBeamMinMaxScaleOffset = new Vector2(-0.2f, 0.2f);

    [SerializeField]
    [HideInInspector]
    private Vector2 m_PsyGrabBeamMinMaxScaleOffsetSpeeds = new Vector2(1f, 10f);

    // camera
    [SerializeField]
    [HideInInspector]
    protected float m_cameraScreenSpeedTransition = 0.1f;

    // blocks
    [HideInInspector]
    [SerializeField]
    protected float m_blockTimeFall = 0.1f;

    /// <summary>
    /// The block timing floats, starting with m_blockTimeFall (0.1) just above, are exposed
    /// one-to-one through Block... properties. No lower bound is enforced, so zero or a negative
    /// value passes through unchanged.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    protected float m_blockTimeWindFly = 0.5f;

    [HideInInspector]
    [SerializeField]
    protected float m_blockTimeMagnetFly = 0.5f;

    /// <summary>
    /// There are two shake durations: a plain shake and a shake while attracting, both 0.5. They
    /// share the frequency of 20 and the amplitude of 0.05 that follow.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    protected float m_blockTimeShake = 0.5f;

    [SerializeField]
    [HideInInspector]
    protected float m_blockTimeShakeAttracting = 0.5f;

    [SerializeField]
    [HideInInspector]
    protected float m_blockFreqShake = 20f;

    [HideInInspector]
    [SerializeField]
    protected float m_blockAmplitudeShake = 0.05f;

    /// <summary>
    /// The reject time (0.2) and the reject-appearing time (0.2) are separate fields. The
    /// attract-mouth time between them defaults to 0.5.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    protected float m_blockTimeReject = 0.2f;

    [HideInInspector]
    [SerializeField]
    protected float m_blockTimeAttrackMouth = 0.5f;

    [HideInInspector]
    [SerializeField]
    protected float m_blockTimeRejectAppearing = 0.2f;

    /// <summary>
    /// The minimum and maximum rejecting scales are two separate Vector2 fields, (0.8, 0.8) and
    /// (1.1, 1.1). Elsewhere a MinMax pair is packed into the x and y of one Vector2.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    protected Vector2 m_blockRejectingMinScale = new Vector2(0.8f, 0.8f);

    [SerializeField]
    [HideInInspector]
    protected Vector2 m_blockRejectingMaxScale = new Vector2(1.1f, 1.1f);

    [SerializeField]
    [HideInInspector]
    protected float m_blockRejectingScalesSpeed = 10f;

    /// <summary>
    /// The hologram scale (0.7) and alpha (0.5) are independent floats exposed as
    /// BlockHologramScale and BlockHologramAlpha.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    protected float m_blockHologramScale = 0.7f;

    [SerializeField]
    [HideInInspector]
    protected float m_blockHologramAlpha = 0.5f;

    /// <summary>
    /// Peter rotation uses a curve plus a speed (10) and an amplitude (0.5). The propagation below
    /// uses a second curve and a speed (1). Neither curve has an initializer.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    protected AnimationCurve m_blockPeterRotationCurve;

    [SerializeField]
    [HideInInspector]
    protected float m_blockPeterRotationSpeed = 10f;

    [SerializeField]
    [HideInInspector]
    protected float m_blockPeterRotationAmplitude = 0.5f;

    [SerializeField]
    [HideInInspector]
    protected AnimationCurve m_blockPeterPropagationCurve;

    [HideInInspector]
    [SerializeField]
    protected float m_blockPeterPropagationSpeed = 1f;

    [SerializeField]
    [HideInInspector]
    protected float m_blockRecyclerShakeSpeed = 25f;

    /// <summary>
    /// The shake amplitude is given per axis, (0.09, 0.06), next to a shake speed of 25. The fan
    /// shake fields further down repeat these same defaults in their own fields.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    protected Vector2 m_blockRecyclerShakeAmplitudeXY = new Vector2(0.09f, 0.06f);

    [SerializeField]
    [HideInInspector]
    protected float m_blockRecyclerTransformTime = 0.7f;

    /// <summary>
    /// The canon reject time defaults to 0.01, far shorter than the block reject time of 0.2. The
    /// canon trail fields follow the shared trail-group shape.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private float m_canonTimeReject = 0.01f;

    [HideInInspector]
    [SerializeField]
    private AnimationCurve m_canonFadeCurve;

    [HideInInspector]
    [SerializeField]
    private float m_canonNumTrailItemPerCell = 2f;

    [SerializeField]
    [HideInInspector]
    private float m_canonShiftSpeed = -0.15f;

    [SerializeField]
    [HideInInspector]
    private Vector2 m_canonMinMaxScale = new Vector2(0.5f, 1.2f);

    [SerializeField]
    [HideInInspector]
    private Vector2 m_canonMinMaxScaleOffset = new Vector2(-0.2f, 0.2f);

    [SerializeField]
    [HideInInspector]
    private Vector2 m_canonMinMaxScaleOffsetSpeeds = new Vector2(1f, 10f);

    /// <summary>
    /// The magnet group has no fade curve, unlike the grab beam, canon, slime recycler, block
    /// collector, wind and cleaner groups.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private float m_MagnetNumTrailItemPerCell = 2f;

    [SerializeField]
    [HideInInspector]
    private float m_MagnetShiftSpeed = -0.15f;

    [SerializeField]
    [HideInInspector]
    private Vector2 m_MagnetMinMaxScale = new Vector2(0.5f, 1.2f);

    [HideInInspector]
    [SerializeField]
    private Vector2 m_MagnetMinMaxScaleOffset = new Vector2(-0.2f, 0.2f);

    [HideInInspector]
    [SerializeField]
    private Vector2 m_MagnetMinMaxScaleOffsetSpeeds = new Vector2(1f, 10f);

    /// <summary>
    /// The pipe move time (0.05) and the move scale (1.1) are exposed as PipeTimeMove and
    /// PipeScaleMove without checks.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private float m_pipeTimeMove = 0.05f;

    [SerializeField]
    [HideInInspector]
    private float m_pipeScaleMove = 1.1f;

    [SerializeField]
    [HideInInspector]
    private AnimationCurve m_slimeRecyclerFadeCurve;

    /// <summary>
    /// This end offset is found only in the slime recycler group and defaults to 0. The rest of the
    /// group follows the shared trail shape.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private float m_slimeRecyclerCircleTrailEndOffset = 0f;

    [HideInInspector]
    [SerializeField]
    private float m_slimeRecyclerNumTrailItemPerCell = 2f;

    [HideInInspector]
    [SerializeField]
    private float m_slimeRecyclerShiftSpeed = -0.15f;

    [HideInInspector]
    [SerializeField]
    private Vector2 m_slimeRecyclerMinMaxScale = new Vector2(0.5f, 1.2f);

    [SerializeField]
    [HideInInspector]
    private Vector2 m_slimeRecyclerMinMaxScaleOffset = new Vector2(-0.2f, 0.2f);

    [HideInInspector]
    [SerializeField]
    private Vector2 m_slimeRecyclerMinMaxScaleOffsetSpeeds = new Vector2(1f, 10f);

    /// <summary>
    /// Defaults to 0.5. The SlimeTimePivoting setter raises any value of 0.1 or less to 0.1, but
    /// that applies only to writes through the property; a value loaded from the asset is used
    /// exactly as saved.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private float m_slimeTimePivoting = 0.5f;

    [HideInInspector]
    [SerializeField]
    private float m_slimeAnimSpeedPivoting = 2f;

    [SerializeField]
    [HideInInspector]
    private float m_slimeAnimSpeedWalking = 1f;

    /// <summary>
    /// Defaults to (2, 2). The SlimeMaxVelocity setter turns negative components positive, but
    /// again only for writes through the property, not for loaded data.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private Vector2 m_slimeMaxVelocity = new Vector2(2f, 2f);

    /// <summary>
    /// Drag (2, 1) and acceleration (2, -1) keep whatever signs they are given; the negative y of
    /// the acceleration default is stored and returned as is.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private Vector2 m_slimeDrag = new Vector2(2f, 1f);

    [HideInInspector]
    [SerializeField]
    private Vector2 m_slimeAcceleration = new Vector2(2f, -1f);

    /// <summary>
    /// The capital S differs from the other m_slime fields. The field name is what the saved data
    /// is keyed on, so it stays as written.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private float m_SlimeAnimSpeedReception = 1f;

    /// <summary>
    /// The slime shake time, frequency and amplitude repeat the block shake defaults (0.5, 20,
    /// 0.05) but are tuned separately.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    protected float m_slimeTimeShake = 0.5f;

    [SerializeField]
    [HideInInspector]
    protected float m_slimeFreqShake = 20f;

    [HideInInspector]
    [SerializeField]
    protected float m_slimeAmplitudeShake = 0.05f;

    /// <summary>
    /// The fan shake copies the recycler shake's defaults, 25 and (0.09, 0.06), in fields of its
    /// own.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    protected float m_blockFanShakeSpeed = 25f;

    [SerializeField]
    [HideInInspector]
    protected Vector2 m_blockFanShakeAmplitudeXY = new Vector2(0.09f, 0.06f);

    [HideInInspector]
    [SerializeField]
    private AnimationCurve m_BlockCollectorFadeCurve;

    [HideInInspector]
    [SerializeField]
    private float m_BlockCollectorNumTrailItemPerCell = 2f;

    [HideInInspector]
    [SerializeField]
    private float m_BlockCollectorShiftSpeed = -0.15f;

    [SerializeField]
    [HideInInspector]
    private Vector2 m_BlockCollectorMinMaxScale = new Vector2(0.5f, 1.2f);

    [SerializeField]
    [HideInInspector]
    private Vector2 m_BlockCollectorMinMaxScaleOffset = new Vector2(-0.2f, 0.2f);

    [HideInInspector]
    [SerializeField]
    private Vector2 m_BlockCollectorMinMaxScaleOffsetSpeeds = new Vector2(1f, 10f);

    /// <summary>
    /// The flag defaults to true. The two curves after it are the only curves here with an
    /// initializer. new AnimationCurve() creates a curve with no keys, so these fields hold a curve
    /// object even before any saved data replaces them.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private bool m_bUseMouthAttractionCurves = true;

    [SerializeField]
    [HideInInspector]
    private AnimationCurve m_mouthAttractopScaleCurve = new AnimationCurve();

    [SerializeField]
    [HideInInspector]
    private AnimationCurve m_mouthAttractopSpeedCurve = new AnimationCurve();

    //laser
    [SerializeField]
    [HideInInspector]
    private float m_laserTrailWidth = 0.5f;

    /// <summary>
    /// Laser settings start with m_laserTrailWidth (0.5) just above. The UV scale, the scroll speed
    /// and both scale speeds default to 10.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private float m_laserTrailUvScale = 10f;

    [HideInInspector]
    [SerializeField]
    private float m_laserScrollSpeed = 10f;

    [SerializeField]
    [HideInInspector]
    private float m_laserScaleSpeedAppearing = 10f;

    [HideInInspector]
    [SerializeField]
    private float m_laserScaleSpeedDisappearing = 10f;

    //wind
    [HideInInspector]
    [SerializeField]
    private AnimationCurve m_windFadeCurve;

    /// <summary>
    /// The wind trail group follows the shared shape, beginning with m_windFadeCurve above, and
    /// adds a trail width and a UV scale after the offset speeds.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private float m_WindNumTrailItemPerCell = 2f;

    [HideInInspector]
    [SerializeField]
    private float m_WindShiftSpeed = -0.15f;

    [SerializeField]
    [HideInInspector]
    private Vector2 m_WindMinMaxScale = new Vector2(0.5f, 1.2f);

    [SerializeField]
    [HideInInspector]
    private Vector2 m_WindMinMaxScaleOffset = new Vector2(-0.2f, 0.2f);

    [HideInInspector]
    [SerializeField]
    private Vector2 m_WindMinMaxScaleOffsetSpeeds = new Vector2(1f, 10f);


    /// <summary>
    /// The field and its property both keep the spelling Witdh. Saved data is keyed on the field
    /// name, and callers use the property name, so renaming either has consequences.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private float m_windTrailWitdh = 1f;

    [HideInInspector]
    [SerializeField]
    private float m_windTrailUvScale = 1.5f;

    /// <summary>
    /// The elec trail uses width 1 and UV scale 8. Its appearing and disappearing scale speeds
    /// default to 40, four times the laser's 10.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private float m_elecTrailWitdh = 1f;

    [HideInInspector]
    [SerializeField]
    private float m_elecTrailUvScale = 8f;

    [HideInInspector]
    [SerializeField]
    private float m_elecScaleSpeedAppearing = 40f;

    [SerializeField]
    [HideInInspector]
    private float m_elecScaleSpeedDisappearing = 40f;

    //cleaner
    [SerializeField]
    [HideInInspector]
    private AnimationCurve m_cleanerFadeCurve;

    /// <summary>
    /// The cleaner trail group follows the shared shape, beginning with m_cleanerFadeCurve above,
    /// and adds an inventory slot clean time of 0.5.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private float m_cleanerNumTrailItemPerCell = 2f;

    [SerializeField]
    [HideInInspector]
    private float m_cleanerShiftSpeed = -0.15f;

    [HideInInspector]
    [SerializeField]
    private Vector2 m_cleanerMinMaxScale = new Vector2(0.5f, 1.2f);

    [HideInInspector]
    [SerializeField]
    private Vector2 m_cleanerMinMaxScaleOffset = new Vector2(-0.2f, 0.2f);

    [SerializeField]
    [HideInInspector]
    private Vector2 m_cleanerMinMaxScaleOffsetSpeeds = new Vector2(1f, 10f);

    [HideInInspector]
    [SerializeField]
    private float m_cleanerInventorySlotCleanTime = 0.5f;

    //music
    [HideInInspector]
    [SerializeField]
    private float m_musicCrossFadeTime = 1f;

    /// <summary>
    /// The music cross-fade time (1) sits just above. This group blink time defaults to 0.2 and is
    /// exposed as GroupBlinkTime.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private float m_groupBlinkTime = 0.2f;

    /// <summary>
    /// The door item shake has a speed of 60 and an amplitude of 0.02. The flag below defaults to
    /// true and is exposed as DoorItemShakeAlongDir.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private float m_doorItemShakeSpeed = 60f;

    [HideInInspector]
    [SerializeField]
    private float m_doorItemShakeAmplitude = 0.02f;

    [SerializeField]
    [HideInInspector]
    private bool m_DoorItemShakeAlongDir = true;

    //switch
    [HideInInspector]
    [SerializeField]
    protected bool m_switchIconFeedbackPlayWhenSwitchActive = true;

    /// <summary>
    /// Has no initializer, so a new asset starts at the enum's zero value, Circle.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    protected eSwitchIconBlinkType m_switchIconBlinkType;

    /// <summary>
    /// The glow alpha range is packed as (min, max) = (0, 1). The speed (5) and the per-ID offset
    /// (100) follow as separate floats.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    protected Vector2 m_switchIconGlowMinMaxAlpha = new Vector2(0f, 1f);

    [SerializeField]
    [HideInInspector]
    protected float m_switchIconGlowSpeed = 5f;

    [SerializeField]
    [HideInInspector]
    protected float m_switchIconGlowOffsetBetweenIDs = 100f;

    /// <summary>
    /// The blink time (1) and the blink count (10) are both floats, so the count can hold a
    /// fractional value.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    protected float m_switchActivatedBlockBlinkTime = 1f;

    [HideInInspector]
    [SerializeField]
    protected float m_switchActivatedBlockBlinkNum = 10f;

    /// <summary>
    /// The link feedback speed defaults to 0.01, and the flag below, defaulting to true, is exposed
    /// as SwitchLinkFeedbackActivated.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private float m_switchLinkFeedbackSpeedBetweenScreen = 0.01f;

    [SerializeField]
    [HideInInspector]
    private bool m_bSwitchLinkFeedbackActivated = true;

    /// <summary>
    /// These public references to other assets are plain reference fields. ShallowCopy therefore
    /// gives a copy the same palette, chapter, tick-setting and achievement objects, not
    /// duplicates. Being public, they are saved and shown in the inspector like the fields at the
    /// top.
    /// </summary>
    [SerializeField]
    public BtmBlockDecorationPalette m_decorationPalette;

    [SerializeField]
    public BtmBlockPalette m_defaultBlockPalette;

    [SerializeField]
    public BackgroundPalette m_defaultBackgroundPalette;

    [SerializeField]
    public BtmLevelChapters m_defaultChapters;

    [SerializeField]
    public BtmTickManagerSettings m_tickManagerSetting;

    [SerializeField]
    public AchievementTable achievements;

    /// <summary>
    /// Looks up BtmMain.Instance on every read and returns its GameplayTable, with no caching here.
    /// Callers therefore always get whichever table BtmMain holds at that moment.
    /// </summary>
    public static BtmGameplayTable Current { get { return BtmMain.Instance.GameplayTable; } }

    /// <summary>
    /// Each property from here on pairs with one hidden field. Its BtmEditorLiveTweakData key
    /// repeats the property name, and the attribute's second argument is null throughout. The
    /// getter returns the field, and the setter overwrites it without checks, except in
    /// SlimeTimePivoting and SlimeMaxVelocity. A Color is a struct, so this getter returns a copy;
    /// changing one channel means assigning a whole Color back.
    /// </summary>
    [BtmEditorLiveTweakData("RewindFadeColor", null)]
    public Color RewindFadeColor
    {
        get
        {
            return m_RewindFadeColor;
        }
        set
        {
            m_RewindFadeColor = value;
        }
    }

    /// <summary>
    /// Reads and writes m_bFrozeTimeWhenMoving. The property name and the field name differ, but it
    /// is the same single value.
    /// </summary>
    [BtmEditorLiveTweakData("StopTimeWhenMoving", null)]
    public bool StopTimeWhenMoving
    {
        get
        {
            return m_bFrozeTimeWhenMoving;
        }
        set
        {
            m_bFrozeTimeWhenMoving = value;
        }
    }

    [BtmEditorLiveTweakData("HudHideEditorInfoInChapter", null)]
    public bool HudHideEditorInfoInChapter
    {
        get
        {
            return m_bHudHideEditorInfoInChapter;
        }
        set
        {
            m_bHudHideEditorInfoInChapter = value;
        }
    }

    /// <summary>
    /// The MoveTile properties map one-to-one onto the m_MoveTile fields, and each setter stores
    /// any float, including zero or negative values.
    /// </summary>
    [BtmEditorLiveTweakData("MoveTileScalePropagationSpeed", null)]
    public float MoveTileScalePropagationSpeed
    {
        get
        {
            return m_MoveTileScalePropagationSpeed;
        }
        set
        {
            m_MoveTileScalePropagationSpeed = value;
        }
    }

    [BtmEditorLiveTweakData("MoveTileScaleTargetSpeed", null)]
    public float MoveTileScaleTargetSpeed
    {
        get
        {
            return m_MoveTileScaleTargetSpeed;
        }
        set
        {
            m_MoveTileScaleTargetSpeed = value;
        }
    }

    /// <summary>
    /// Returns the Vector2 by value. To change only x or y, read the vector, edit the copy and
    /// assign it back; an edit to the returned copy alone leaves the table unchanged.
    /// </summary>
    [BtmEditorLiveTweakData("MoveTileSilouhetteMinMaxScale", null)]
    public Vector2 MoveTileSilouhetteMinMaxScale
    {
        get
        {
            return m_MoveTileSilouhetteMinMaxScale;
        }
        set
        {
            m_MoveTileSilouhetteMinMaxScale = value;
        }
    }

    [BtmEditorLiveTweakData("MoveTileSilouhetteSpeedScale", null)]
    public float MoveTileSilouhetteSpeedScale
    {
        get
        {
            return m_MoveTileSilouhetteSpeedScale;
        }
        set
        {
            m_MoveTileSilouhetteSpeedScale = value;
        }
    }

    [BtmEditorLiveTweakData("MoveTileScaleTargetMax", null)]
    public float MoveTileScaleTargetMax
    {
        get
        {
            return m_MoveTileScaleTargetMax;
        }
        set
        {
            m_MoveTileScaleTargetMax = value;
        }
    }

    [BtmEditorLiveTweakData("MoveTileScaleMagnetDist", null)]
    public float MoveTileScaleMagnetDist
    {
        get
        {
            return m_MoveTileScaleMagnetDist;
        }
        set
        {
            m_MoveTileScaleMagnetDist = value;
        }
    }

    [BtmEditorLiveTweakData("MoveTileAlphaTargetSpeed", null)]
    public float MoveTileAlphaTargetSpeed
    {
        get
        {
            return m_MoveTileAlphaTargetSpeed;
        }
        set
        {
            m_MoveTileAlphaTargetSpeed = value;
        }
    }

    [BtmEditorLiveTweakData("MoveTileConsumeAlphaTargetSpeed", null)]
    public float MoveTileConsumeAlphaTargetSpeed
    {
        get
        {
            return m_MoveTileConsumeAlphaTargetSpeed;
        }
        set
        {
            m_MoveTileConsumeAlphaTargetSpeed = value;
        }
    }

    [BtmEditorLiveTweakData("MoveTileAlphaPropagationSpeed", null)]
    public float MoveTileAlphaPropagationSpeed
    {
        get
        {
            return m_MoveTileAlphaPropagationSpeed;
        }
        set
        {
            m_MoveTileAlphaPropagationSpeed = value;
        }
    }

    /// <summary>
    /// Wraps CollectRange, an int. There is no range check, so 0 or a negative range is stored as
    /// given.
    /// </summary>
    [BtmEditorLiveTweakData("PsychobotManualCollectRange", null)]
    public int PsychobotManualCollectRange
    {
        get
        {
            return CollectRange;
        }
        set
        {
            CollectRange = value;
        }
    }

    /// <summary>
    /// Wraps ConsumeTime, whose field name carries no Psychobot prefix, unlike the property.
    /// </summary>
    [BtmEditorLiveTweakData("PsychobotMoveConsumeTime", null)]
    public float PsychobotMoveConsumeTime
    {
        get
        {
            return ConsumeTime;
        }
        set
        {
            ConsumeTime = value;
        }
    }

    /// <summary>
    /// Like the threshold field, this property is an int. The factor property that follows is a
    /// float.
    /// </summary>
    [BtmEditorLiveTweakData("PsychobotMoveCellDecelThreshold", null)]
    public int PsychobotMoveCellDecelThreshold
    {
        get
        {
            return m_moveCellDecelThreshold;
        }
        set
        {
            m_moveCellDecelThreshold = value;
        }
    }

    [BtmEditorLiveTweakData("PsychobotMoveCellDecelFactor", null)]
    public float PsychobotMoveCellDecelFactor
    {
        get
        {
            return m_moveCellDecelFactor;
        }
        set
        {
            m_moveCellDecelFactor = value;
        }
    }

    [BtmEditorLiveTweakData("PsychobotUseSnooze", null)]
    public bool PsychobotUseSnooze
    {
        get
        {
            return m_PsychobotUseSnooze;
        }
        set
        {
            m_PsychobotUseSnooze = value;
        }
    }

    [BtmEditorLiveTweakData("PsyRejectCooldownTime", null)]
    public float PsyRejectCooldownTime
    {
        get
        {
            return m_PsyRejectCooldownTime;
        }
        set
        {
            m_PsyRejectCooldownTime = value;
        }
    }

    [BtmEditorLiveTweakData("PsychobotSnoozeTime", null)]
    public float PsychobotSnoozeTime
    {
        get
        {
            return m_PsychobotSnoozeTime;
        }
        set
        {
            m_PsychobotSnoozeTime = value;
        }
    }

    [BtmEditorLiveTweakData("PsyGrabBeamActive", null)]
    public bool PsyGrabBeamActive
    {
        get
        {
            return m_PsyGrabBeamActive;
        }
        set
        {
            m_PsyGrabBeamActive = value;
        }
    }

    /// <summary>
    /// The getter hands out the stored curve object itself, so a caller that edits its keys changes
    /// this table's curve in place. The setter replaces the reference outright.
    /// </summary>
    [BtmEditorLiveTweakData("PsyGrabBeamFadeCurve", null)]
    public AnimationCurve PsyGrabBeamFadeCurve
    {
        get
        {
            return m_PsyGrabBeamFadeCurve;
        }
        set
        {
            m_PsyGrabBeamFadeCurve = value;
        }
    }

    [BtmEditorLiveTweakData("PsyGrabBeamNumTrailItemPerCell", null)]
    public float PsyGrabBeamNumTrailItemPerCell
    {
        get
        {
            return m_PsyGrabBeamNumTrailItemPerCell;
        }
        set
        {
            m_PsyGrabBeamNumTrailItemPerCell = value;
        }
    }

    [BtmEditorLiveTweakData("PsyGrabBeamShiftSpeed", null)]
    public float PsyGrabBeamShiftSpeed
    {
        get
        {
            return m_PsyGrabBeamShiftSpeed;
        }
        set
        {
            m_PsyGrabBeamShiftSpeed = value;
        }
    }

    /// <summary>
    /// This is the first of three Vector2 pairs in the grab beam group. The same pattern repeats
    /// for canon, magnet, slime recycler, block collector, wind and cleaner, each with its own
    /// fields.
    /// </summary>
    [BtmEditorLiveTweakData("PsyGrabBeamMinMaxScale", null)]
    public Vector2 PsyGrabBeamMinMaxScale
    {
        get
        {
            return m_PsyGrabBeamMinMaxScale;
        }
        set
        {
            m_PsyGrabBeamMinMaxScale = value;
        }
    }

    [BtmEditorLiveTweakData("PsyGrabBeamMinMaxScaleOffset", null)]
    public Vector2 PsyGrabBeamMinMaxScaleOffset
    {
        get
        {
            return m_PsyGrabBeamMinMaxScaleOffset;
        }
        set
        {
            m_PsyGrabBeamMinMaxScaleOffset = value;
        }
    }

    [BtmEditorLiveTweakData("PsyGrabBeamMinMaxScaleOffsetSpeeds", null)]
    public Vector2 PsyGrabBeamMinMaxScaleOffsetSpeeds
    {
        get
        {
            return m_PsyGrabBeamMinMaxScaleOffsetSpeeds;
        }
        set
        {
            m_PsyGrabBeamMinMaxScaleOffsetSpeeds = value;
        }
    }

    /// <summary>
    /// Wraps m_cameraScreenSpeedTransition, default 0.1, with no validation.
    /// </summary>
    [BtmEditorLiveTweakData("CameraScreenSpeedTransition", null)]
    public float CameraScreenSpeedTransition
    {
        get
        {
            return m_cameraScreenSpeedTransition;
        }
        set
        {
            m_cameraScreenSpeedTransition = value;
        }
    }

    /// <summary>
    /// The Block... properties from here through BlockRecyclerTransformTime each expose the m_block
    /// field of the same stem, unchecked.
    /// </summary>
    [BtmEditorLiveTweakData("BlockTimeFall", null)]
    public float BlockTimeFall
    {
        get
        {
            return m_blockTimeFall;
        }
        set
        {
            m_blockTimeFall = value;
        }
    }

    [BtmEditorLiveTweakData("BlockTimeWindFly", null)]
    public float BlockTimeWindFly
    {
        get
        {
            return m_blockTimeWindFly;
        }
        set
        {
            m_blockTimeWindFly = value;
        }
    }

    [BtmEditorLiveTweakData("BlockTimeMagnetFly", null)]
    public float BlockTimeMagnetFly
    {
        get
        {
            return m_blockTimeMagnetFly;
        }
        set
        {
            m_blockTimeMagnetFly = value;
        }
    }

    [BtmEditorLiveTweakData("BlockTimeShake", null)]
    public float BlockTimeShake
    {
        get
        {
            return m_blockTimeShake;
        }
        set
        {
            m_blockTimeShake = value;
        }
    }

    [BtmEditorLiveTweakData("BlockTimeShakeAttracting", null)]
    public float BlockTimeShakeAttracting
    {
        get
        {
            return m_blockTimeShakeAttracting;
        }
        set
        {
            m_blockTimeShakeAttracting = value;
        }
    }

    [BtmEditorLiveTweakData("BlockFreqShake", null)]
    public float BlockFreqShake
    {
        get
        {
            return m_blockFreqShake;
        }
        set
        {
            m_blockFreqShake = value;
        }
    }

    [BtmEditorLiveTweakData("BlockAmplitudeShake", null)]
    public float BlockAmplitudeShake
    {
        get
        {
            return m_blockAmplitudeShake;
        }
        set
        {
            m_blockAmplitudeShake = value;
        }
    }

    [BtmEditorLiveTweakData("BlockTimeReject", null)]
    public float BlockTimeReject
    {
        get
        {
            return m_blockTimeReject;
        }
        set
        {
            m_blockTimeReject = value;
        }
    }

    [BtmEditorLiveTweakData("BlockTimeAttrackMouth", null)]
    public float BlockTimeAttrackMouth
    {
        get
        {
            return m_blockTimeAttrackMouth;
        }
        set
        {
            m_blockTimeAttrackMouth = value;
        }
    }

    [BtmEditorLiveTweakData("BlockTimeRejectAppearing", null)]
    public float BlockTimeRejectAppearing
    {
        get
        {
            return m_blockTimeRejectAppearing;
        }
        set
        {
            m_blockTimeRejectAppearing = value;
        }
    }

    /// <summary>
    /// The two rejecting scale properties are set separately, so nothing keeps the minimum below
    /// the maximum. Setting the minimum to (1.2, 1.2) while the maximum stays at (1.1, 1.1) is
    /// accepted.
    /// </summary>
    [BtmEditorLiveTweakData("BlockRejectingMinScale", null)]
    public Vector2 BlockRejectingMinScale
    {
        get
        {
            return m_blockRejectingMinScale;
        }
        set
        {
            m_blockRejectingMinScale = value;
        }
    }

    [BtmEditorLiveTweakData("BlockRejectingMaxScale", null)]
    public Vector2 BlockRejectingMaxScale
    {
        get
        {
            return m_blockRejectingMaxScale;
        }
        set
        {
            m_blockRejectingMaxScale = value;
        }
    }

    [BtmEditorLiveTweakData("BlockRejectingScalesSpeed", null)]
    public float BlockRejectingScalesSpeed
    {
        get
        {
            return m_blockRejectingScalesSpeed;
        }
        set
        {
            m_blockRejectingScalesSpeed = value;
        }
    }

    [BtmEditorLiveTweakData("BlockHologramScale", null)]
    public float BlockHologramScale
    {
        get
        {
            return m_blockHologramScale;
        }
        set
        {
            m_blockHologramScale = value;
        }
    }

    [BtmEditorLiveTweakData("BlockHologramAlpha", null)]
    public float BlockHologramAlpha
    {
        get
        {
            return m_blockHologramAlpha;
        }
        set
        {
            m_blockHologramAlpha = value;
        }
    }

    /// <summary>
    /// Like the other curve properties, this returns and replaces the curve by reference, with no
    /// copy made.
    /// </summary>
    [BtmEditorLiveTweakData("BlockPeterRotationCurve", null)]
    public AnimationCurve BlockPeterRotationCurve
    {
        get
        {
            return m_blockPeterRotationCurve;
        }
        set
        {
            m_blockPeterRotationCurve = value;
        }
    }

    [BtmEditorLiveTweakData("BlockPeterRotationSpeed", null)]
    public float BlockPeterRotationSpeed
    {
        get
        {
            return m_blockPeterRotationSpeed;
        }
        set
        {
            m_blockPeterRotationSpeed = value;
        }
    }

    [BtmEditorLiveTweakData("BlockPeterRotationAmplitude", null)]
    public float BlockPeterRotationAmplitude
    {
        get
        {
            return m_blockPeterRotationAmplitude;
        }
        set
        {
            m_blockPeterRotationAmplitude = value;
        }
    }

    [BtmEditorLiveTweakData("BlockPeterPropagationCurve", null)]
    public AnimationCurve BlockPeterPropagationCurve
    {
        get
        {
            return m_blockPeterPropagationCurve;
        }
        set
        {
            m_blockPeterPropagationCurve = value;
        }
    }

    [BtmEditorLiveTweakData("BlockPeterPropagationSpeed", null)]
    public float BlockPeterPropagationSpeed
    {
        get
        {
            return m_blockPeterPropagationSpeed;
        }
        set
        {
            m_blockPeterPropagationSpeed = value;
        }
    }

    [BtmEditorLiveTweakData("BlockRecyclerShakeSpeed", null)]
    public float BlockRecyclerShakeSpeed
    {
        get
        {
            return m_blockRecyclerShakeSpeed;
        }
        set
        {
            m_blockRecyclerShakeSpeed = value;
        }
    }

    [BtmEditorLiveTweakData("BlockRecyclerShakeAmplitudeXY", null)]
    public Vector2 BlockRecyclerShakeAmplitudeXY
    {
        get
        {
            return m_blockRecyclerShakeAmplitudeXY;
        }
        set
        {
            m_blockRecyclerShakeAmplitudeXY = value;
        }
    }

    [BtmEditorLiveTweakData("BlockRecyclerTransformTime", null)]
    public float BlockRecyclerTransformTime
    {
        get
        {
            return m_blockRecyclerTransformTime;
        }
        set
        {
            m_blockRecyclerTransformTime = value;
        }
    }

    /// <summary>
    /// Unlike most setters, this one ignores a write equal to the current value and clamps the rest
    /// to a floor of 0.1.
    /// </summary>
    [BtmEditorLiveTweakData("SlimeTimePivoting", null)]
    public float SlimeTimePivoting
    {
        get
        {
            return m_slimeTimePivoting;
        }
        set
        {
            // If the value is the same as the stored one, nothing happens.
            if (value != m_slimeTimePivoting)
            {
                // The value is stored first and corrected afterwards, so the floor applies to the
                // stored field. For example, 0.05 becomes 0.1, 0.1 stays 0.1 and 0.3 stays 0.3.
                m_slimeTimePivoting = value;

                // The test is less than or equal, so an input of exactly 0.1 goes through this
                // branch but ends at the same 0.1.
                if (m_slimeTimePivoting <= 0.1f)
                {
                    m_slimeTimePivoting = 0.1f;
                }
            }
        }
    }

    [BtmEditorLiveTweakData("SlimeAnimSpeedPivoting", null)]
    public float SlimeAnimSpeedPivoting
    {
        get
        {
            return m_slimeAnimSpeedPivoting;
        }
        set
        {
            m_slimeAnimSpeedPivoting = value;
        }
    }

    [BtmEditorLiveTweakData("SlimeAnimSpeedWalking", null)]
    public float SlimeAnimSpeedWalking
    {
        get
        {
            return m_slimeAnimSpeedWalking;
        }
        set
        {
            m_slimeAnimSpeedWalking = value;
        }
    }

    [BtmEditorLiveTweakData("SlimeAnimSpeedReception", null)]
    public float SlimeAnimSpeedReception
    {
        get
        {
            return m_SlimeAnimSpeedReception;
        }
        set
        {
            m_SlimeAnimSpeedReception = value;
        }
    }

    /// <summary>
    /// This setter mirrors negative components so that both maximum velocity components end up zero
    /// or positive.
    /// </summary>
    [BtmEditorLiveTweakData("SlimeMaxVelocity", null)]
    public Vector2 SlimeMaxVelocity
    {
        get
        {
            return m_slimeMaxVelocity;
        }
        set
        {
            // Unity's Vector2 inequality is approximate, so a value very close to the stored one
            // counts as equal and is not written.
            if (value != m_slimeMaxVelocity)
            {
                // The vector is stored first and then fixed per component. This works only because
                // m_slimeMaxVelocity is a field; a component of a property's returned copy could
                // not be assigned.
                m_slimeMaxVelocity = value;

                // Multiplying by -1 flips a negative x; for example, an input of (-3, 2) is stored
                // as (3, 2).
                if (m_slimeMaxVelocity.x < 0.0f)
                    m_slimeMaxVelocity.x *= -1.0f;

                // y is handled the same way and independently, so (-1, -4) becomes (1, 4), while
                // (0, 5) is kept as is.
                if (m_slimeMaxVelocity.y < 0.0f)
                    m_slimeMaxVelocity.y *= -1.0f;
            }
        }
    }

    /// <summary>
    /// SlimeDrag and SlimeAcceleration have no sign handling, unlike SlimeMaxVelocity just above.
    /// The default acceleration (2, -1) is stored with its negative y.
    /// </summary>
    [BtmEditorLiveTweakData("SlimeDrag", null)]
    public Vector2 SlimeDrag
    {
        get
        {
            return m_slimeDrag;
        }
        set
        {
            m_slimeDrag = value;
        }
    }

    [BtmEditorLiveTweakData("SlimeAcceleration", null)]
    public Vector2 SlimeAcceleration
    {
        get
        {
            return m_slimeAcceleration;
        }
        set
        {
            m_slimeAcceleration = value;
        }
    }

    /// <summary>
    /// The three slime shake properties wrap their own fields, separate from the block shake
    /// values, even though the defaults match.
    /// </summary>
    [BtmEditorLiveTweakData("SlimeTimeShake", null)]
    public float SlimeTimeShake
    {
        get
        {
            return m_slimeTimeShake;
        }
        set
        {
            m_slimeTimeShake = value;
        }
    }

    [BtmEditorLiveTweakData("SlimeFreqShake", null)]
    public float SlimeFreqShake
    {
        get
        {
            return m_slimeFreqShake;
        }
        set
        {
            m_slimeFreqShake = value;
        }
    }

    [BtmEditorLiveTweakData("SlimeAmplitudeShake", null)]
    public float SlimeAmplitudeShake
    {
        get
        {
            return m_slimeAmplitudeShake;
        }
        set
        {
            m_slimeAmplitudeShake = value;
        }
    }

    /// <summary>
    /// The canon reject time leads the canon group. The fade curve, per-cell count, shift speed and
    /// three Vector2 pairs follow the shared trail pattern.
    /// </summary>
    [BtmEditorLiveTweakData("CanonTimeReject", null)]
    public float CanonTimeReject
    {
        get
        {
            return m_canonTimeReject;
        }
        set
        {
            m_canonTimeReject = value;
        }
    }

    [BtmEditorLiveTweakData("CanonFadeCurve", null)]
    public AnimationCurve CanonFadeCurve
    {
        get
        {
            return m_canonFadeCurve;
        }
        set
        {
            m_canonFadeCurve = value;
        }
    }

    [BtmEditorLiveTweakData("CanonNumTrailItemPerCell", null)]
    public float CanonNumTrailItemPerCell
    {
        get
        {
            return m_canonNumTrailItemPerCell;
        }
        set
        {
            m_canonNumTrailItemPerCell = value;
        }
    }

    [BtmEditorLiveTweakData("CanonShiftSpeed", null)]
    public float CanonShiftSpeed
    {
        get
        {
            return m_canonShiftSpeed;
        }
        set
        {
            m_canonShiftSpeed = value;
        }
    }

    [BtmEditorLiveTweakData("CanonMinMaxScale", null)]
    public Vector2 CanonMinMaxScale
    {
        get
        {
            return m_canonMinMaxScale;
        }
        set
        {
            m_canonMinMaxScale = value;
        }
    }

    [BtmEditorLiveTweakData("CanonMinMaxScaleOffset", null)]
    public Vector2 CanonMinMaxScaleOffset
    {
        get
        {
            return m_canonMinMaxScaleOffset;
        }
        set
        {
            m_canonMinMaxScaleOffset = value;
        }
    }

    [BtmEditorLiveTweakData("CanonMinMaxScaleOffsetSpeeds", null)]
    public Vector2 CanonMinMaxScaleOffsetSpeeds
    {
        get
        {
            return m_canonMinMaxScaleOffsetSpeeds;
        }
        set
        {
            m_canonMinMaxScaleOffsetSpeeds = value;
        }
    }

    /// <summary>
    /// The magnet group starts at its per-cell count because it has no fade curve property.
    /// </summary>
    [BtmEditorLiveTweakData("MagnetNumTrailItemPerCell", null)]
    public float MagnetNumTrailItemPerCell
    {
        get
        {
            return m_MagnetNumTrailItemPerCell;
        }
        set
        {
            m_MagnetNumTrailItemPerCell = value;
        }
    }

    [BtmEditorLiveTweakData("MagnetShiftSpeed", null)]
    public float MagnetShiftSpeed
    {
        get
        {
            return m_MagnetShiftSpeed;
        }
        set
        {
            m_MagnetShiftSpeed = value;
        }
    }

    [BtmEditorLiveTweakData("MagnetMinMaxScale", null)]
    public Vector2 MagnetMinMaxScale
    {
        get
        {
            return m_MagnetMinMaxScale;
        }
        set
        {
            m_MagnetMinMaxScale = value;
        }
    }

    [BtmEditorLiveTweakData("MagnetMinMaxScaleOffset", null)]
    public Vector2 MagnetMinMaxScaleOffset
    {
        get
        {
            return m_MagnetMinMaxScaleOffset;
        }
        set
        {
            m_MagnetMinMaxScaleOffset = value;
        }
    }

    [BtmEditorLiveTweakData("MagnetMinMaxScaleOffsetSpeeds", null)]
    public Vector2 MagnetMinMaxScaleOffsetSpeeds
    {
        get
        {
            return m_MagnetMinMaxScaleOffsetSpeeds;
        }
        set
        {
            m_MagnetMinMaxScaleOffsetSpeeds = value;
        }
    }

    /// <summary>
    /// These pipe values are stored unchecked, so a move time of 0 is stored as it stands.
    /// </summary>
    [BtmEditorLiveTweakData("PipeTimeMove", null)]
    public float PipeTimeMove
    {
        get
        {
            return m_pipeTimeMove;
        }
        set
        {
            m_pipeTimeMove = value;
        }
    }

    [BtmEditorLiveTweakData("PipeScaleMove", null)]
    public float PipeScaleMove
    {
        get
        {
            return m_pipeScaleMove;
        }
        set
        {
            m_pipeScaleMove = value;
        }
    }

    /// <summary>
    /// The slime recycler properties follow the shared trail pattern, plus
    /// SlimeRecyclerCircleTrailEndOffset, which only this group has.
    /// </summary>
    [BtmEditorLiveTweakData("SlimeRecyclerFadeCurve", null)]
    public AnimationCurve SlimeRecyclerFadeCurve
    {
        get
        {
            return m_slimeRecyclerFadeCurve;
        }
        set
        {
            m_slimeRecyclerFadeCurve = value;
        }
    }

    [BtmEditorLiveTweakData("SlimeRecyclerCircleTrailEndOffset", null)]
    public float SlimeRecyclerCircleTrailEndOffset
    {
        get
        {
            return m_slimeRecyclerCircleTrailEndOffset;
        }
        set
        {
            m_slimeRecyclerCircleTrailEndOffset = value;
        }
    }

    [BtmEditorLiveTweakData("SlimeRecyclerNumTrailItemPerCell", null)]
    public float SlimeRecyclerNumTrailItemPerCell
    {
        get
        {
            return m_slimeRecyclerNumTrailItemPerCell;
        }
        set
        {
            m_slimeRecyclerNumTrailItemPerCell = value;
        }
    }

    [BtmEditorLiveTweakData("SlimeRecyclerShiftSpeed", null)]
    public float SlimeRecyclerShiftSpeed
    {
        get
        {
            return m_slimeRecyclerShiftSpeed;
        }
        set
        {
            m_slimeRecyclerShiftSpeed = value;
        }
    }

    [BtmEditorLiveTweakData("SlimeRecyclerMinMaxScale", null)]
    public Vector2 SlimeRecyclerMinMaxScale
    {
        get
        {
            return m_slimeRecyclerMinMaxScale;
        }
        set
        {
            m_slimeRecyclerMinMaxScale = value;
        }
    }

    [BtmEditorLiveTweakData("SlimeRecyclerMinMaxScaleOffset", null)]
    public Vector2 SlimeRecyclerMinMaxScaleOffset
    {
        get
        {
            return m_slimeRecyclerMinMaxScaleOffset;
        }
        set
        {
            m_slimeRecyclerMinMaxScaleOffset = value;
        }
    }

    [BtmEditorLiveTweakData("SlimeRecyclerMinMaxScaleOffsetSpeeds", null)]
    public Vector2 SlimeRecyclerMinMaxScaleOffsetSpeeds
    {
        get
        {
            return m_slimeRecyclerMinMaxScaleOffsetSpeeds;
        }
        set
        {
            m_slimeRecyclerMinMaxScaleOffsetSpeeds = value;
        }
    }

    /// <summary>
    /// The fan shake speed and per-axis amplitude are set independently of the recycler shake
    /// values, even though the defaults match.
    /// </summary>
    [BtmEditorLiveTweakData("BlockFanShakeSpeed", null)]
    public float BlockFanShakeSpeed
    {
        get
        {
            return m_blockFanShakeSpeed;
        }
        set
        {
            m_blockFanShakeSpeed = value;
        }
    }

    [BtmEditorLiveTweakData("BlockFanShakeAmplitudeXY", null)]
    public Vector2 BlockFanShakeAmplitudeXY
    {
        get
        {
            return m_blockFanShakeAmplitudeXY;
        }
        set
        {
            m_blockFanShakeAmplitudeXY = value;
        }
    }

    /// <summary>
    /// The block collector group repeats the shared trail pattern with its own fields, which are
    /// written with a capital B.
    /// </summary>
    [BtmEditorLiveTweakData("BlockCollectorFadeCurve", null)]
    public AnimationCurve BlockCollectorFadeCurve
    {
        get
        {
            return m_BlockCollectorFadeCurve;
        }
        set
        {
            m_BlockCollectorFadeCurve = value;
        }
    }

    [BtmEditorLiveTweakData("BlockCollectorNumTrailItemPerCell", null)]
    public float BlockCollectorNumTrailItemPerCell
    {
        get
        {
            return m_BlockCollectorNumTrailItemPerCell;
        }
        set
        {
            m_BlockCollectorNumTrailItemPerCell = value;
        }
    }

    [BtmEditorLiveTweakData("BlockCollectorShiftSpeed", null)]
    public float BlockCollectorShiftSpeed
    {
        get
        {
            return m_BlockCollectorShiftSpeed;
        }
        set
        {
            m_BlockCollectorShiftSpeed = value;
        }
    }

    [BtmEditorLiveTweakData("BlockCollectorMinMaxScale", null)]
    public Vector2 BlockCollectorMinMaxScale
    {
        get
        {
            return m_BlockCollectorMinMaxScale;
        }
        set
        {
            m_BlockCollectorMinMaxScale = value;
        }
    }

    [BtmEditorLiveTweakData("BlockCollectorMinMaxScaleOffset", null)]
    public Vector2 BlockCollectorMinMaxScaleOffset
    {
        get
        {
            return m_BlockCollectorMinMaxScaleOffset;
        }
        set
        {
            m_BlockCollectorMinMaxScaleOffset = value;
        }
    }

    [BtmEditorLiveTweakData("BlockCollectorMinMaxScaleOffsetSpeeds", null)]
    public Vector2 BlockCollectorMinMaxScaleOffsetSpeeds
    {
        get
        {
            return m_BlockCollectorMinMaxScaleOffsetSpeeds;
        }
        set
        {
            m_BlockCollectorMinMaxScaleOffsetSpeeds = value;
        }
    }

    /// <summary>
    /// The flag and the two curves after it are independent. Setting the flag does not touch the
    /// curves, and replacing a curve does not change the flag.
    /// </summary>
    [BtmEditorLiveTweakData("UseMouthAttractionCurves", null)]
    public bool UseMouthAttractionCurves
    {
        get
        {
            return m_bUseMouthAttractionCurves;
        }
        set
        {
            m_bUseMouthAttractionCurves = value;
        }
    }

    /// <summary>
    /// Exposes m_mouthAttractopScaleCurve under a key and property named MouthAttractionScaleCurve;
    /// the speed curve after it does the same with m_mouthAttractopSpeedCurve.
    /// </summary>
    [BtmEditorLiveTweakData("MouthAttractionScaleCurve", null)]
    public AnimationCurve MouthAttractionScaleCurve
    {
        get
        {
            return m_mouthAttractopScaleCurve;
        }
        set
        {
            m_mouthAttractopScaleCurve = value;
        }
    }

    [BtmEditorLiveTweakData("MouthAttractionSpeedCurve", null)]
    public AnimationCurve MouthAttractionSpeedCurve
    {
        get
        {
            return m_mouthAttractopSpeedCurve;
        }
        set
        {
            m_mouthAttractopSpeedCurve = value;
        }
    }

    /// <summary>
    /// The five laser properties wrap one field each, without limits, so a width of 0 or a negative
    /// scroll speed is accepted.
    /// </summary>
    [BtmEditorLiveTweakData("LaserTrailWidth", null)]
    public float LaserTrailWidth
    {
        get
        {
            return m_laserTrailWidth;
        }
        set
        {
            m_laserTrailWidth = value;
        }
    }

    [BtmEditorLiveTweakData("LaserTrailUvScale", null)]
    public float LaserTrailUvScale
    {
        get
        {
            return m_laserTrailUvScale;
        }
        set
        {
            m_laserTrailUvScale = value;
        }
    }

    [BtmEditorLiveTweakData("LaserScrollSpeed", null)]
    public float LaserScrollSpeed
    {
        get
        {
            return m_laserScrollSpeed;
        }
        set
        {
            m_laserScrollSpeed = value;
        }
    }

    [BtmEditorLiveTweakData("LaserScaleSpeedAppearing", null)]
    public float LaserScaleSpeedAppearing
    {
        get
        {
            return m_laserScaleSpeedAppearing;
        }
        set
        {
            m_laserScaleSpeedAppearing = value;
        }
    }

    [BtmEditorLiveTweakData("LaserScaleSpeedDisappearing", null)]
    public float LaserScaleSpeedDisappearing
    {
        get
        {
            return m_laserScaleSpeedDisappearing;
        }
        set
        {
            m_laserScaleSpeedDisappearing = value;
        }
    }

    /// <summary>
    /// The wind properties follow the shared trail pattern, then add the trail width and UV scale,
    /// which keep the Witdh spelling.
    /// </summary>
    [BtmEditorLiveTweakData("WindFadeCurve", null)]
    public AnimationCurve WindFadeCurve
    {
        get
        {
            return m_windFadeCurve;
        }
        set
        {
            m_windFadeCurve = value;
        }
    }

    [BtmEditorLiveTweakData("WindNumTrailItemPerCell", null)]
    public float WindNumTrailItemPerCell
    {
        get
        {
            return m_WindNumTrailItemPerCell;
        }
        set
        {
            m_WindNumTrailItemPerCell = value;
        }
    }

    [BtmEditorLiveTweakData("WindShiftSpeed", null)]
    public float WindShiftSpeed
    {
        get
        {
            return m_WindShiftSpeed;
        }
        set
        {
            m_WindShiftSpeed = value;
        }
    }

    [BtmEditorLiveTweakData("WindMinMaxScale", null)]
    public Vector2 WindMinMaxScale
    {
        get
        {
            return m_WindMinMaxScale;
        }
        set
        {
            m_WindMinMaxScale = value;
        }
    }

    [BtmEditorLiveTweakData("WindMinMaxScaleOffset", null)]
    public Vector2 WindMinMaxScaleOffset
    {
        get
        {
            return m_WindMinMaxScaleOffset;
        }
        set
        {
            m_WindMinMaxScaleOffset = value;
        }
    }

    [BtmEditorLiveTweakData("WindMinMaxScaleOffsetSpeeds", null)]
    public Vector2 WindMinMaxScaleOffsetSpeeds
    {
        get
        {
            return m_WindMinMaxScaleOffsetSpeeds;
        }
        set
        {
            m_WindMinMaxScaleOffsetSpeeds = value;
        }
    }

    [BtmEditorLiveTweakData("WindTrailWitdh", null)]
    public float WindTrailWitdh
    {
        get
        {
            return m_windTrailWitdh;
        }
        set
        {
            m_windTrailWitdh = value;
        }
    }

    [BtmEditorLiveTweakData("WindTrailUvScale", null)]
    public float WindTrailUvScale
    {
        get
        {
            return m_windTrailUvScale;
        }
        set
        {
            m_windTrailUvScale = value;
        }
    }

    /// <summary>
    /// The elec trail properties mirror the laser's width, UV scale and scale speed set, minus the
    /// scroll speed, and use their own fields.
    /// </summary>
    [BtmEditorLiveTweakData("ElecTrailWitdh", null)]
    public float ElecTrailWitdh
    {
        get
        {
            return m_elecTrailWitdh;
        }
        set
        {
            m_elecTrailWitdh = value;
        }
    }

    [BtmEditorLiveTweakData("ElecTrailUvScale", null)]
    public float ElecTrailUvScale
    {
        get
        {
            return m_elecTrailUvScale;
        }
        set
        {
            m_elecTrailUvScale = value;
        }
    }

    [BtmEditorLiveTweakData("ElecScaleSpeedAppearing", null)]
    public float ElecScaleSpeedAppearing
    {
        get
        {
            return m_elecScaleSpeedAppearing;
        }
        set
        {
            m_elecScaleSpeedAppearing = value;
        }
    }

    [BtmEditorLiveTweakData("ElecScaleSpeedDisappearing", null)]
    public float ElecScaleSpeedDisappearing
    {
        get
        {
            return m_elecScaleSpeedDisappearing;
        }
        set
        {
            m_elecScaleSpeedDisappearing = value;
        }
    }

    /// <summary>
    /// The cleaner properties follow the shared trail pattern and end with
    /// CleanerInventorySlotCleanTime.
    /// </summary>
    [BtmEditorLiveTweakData("CleanerFadeCurve", null)]
    public AnimationCurve CleanerFadeCurve
    {
        get
        {
            return m_cleanerFadeCurve;
        }
        set
        {
            m_cleanerFadeCurve = value;
        }
    }

    [BtmEditorLiveTweakData("CleanerNumTrailItemPerCell", null)]
    public float CleanerNumTrailItemPerCell
    {
        get
        {
            return m_cleanerNumTrailItemPerCell;
        }
        set
        {
            m_cleanerNumTrailItemPerCell = value;
        }
    }

    [BtmEditorLiveTweakData("CleanerShiftSpeed", null)]
    public float CleanerShiftSpeed
    {
        get
        {
            return m_cleanerShiftSpeed;
        }
        set
        {
            m_cleanerShiftSpeed = value;
        }
    }

    [BtmEditorLiveTweakData("CleanerMinMaxScale", null)]
    public Vector2 CleanerMinMaxScale
    {
        get
        {
            return m_cleanerMinMaxScale;
        }
        set
        {
            m_cleanerMinMaxScale = value;
        }
    }

    [BtmEditorLiveTweakData("CleanerMinMaxScaleOffset", null)]
    public Vector2 CleanerMinMaxScaleOffset
    {
        get
        {
            return m_cleanerMinMaxScaleOffset;
        }
        set
        {
            m_cleanerMinMaxScaleOffset = value;
        }
    }

    [BtmEditorLiveTweakData("CleanerMinMaxScaleOffsetSpeeds", null)]
    public Vector2 CleanerMinMaxScaleOffsetSpeeds
    {
        get
        {
            return m_cleanerMinMaxScaleOffsetSpeeds;
        }
        set
        {
            m_cleanerMinMaxScaleOffsetSpeeds = value;
        }
    }

    [BtmEditorLiveTweakData("CleanerInventorySlotCleanTime", null)]
    public float CleanerInventorySlotCleanTime
    {
        get
        {
            return m_cleanerInventorySlotCleanTime;
        }
        set
        {
            m_cleanerInventorySlotCleanTime = value;
        }
    }

    /// <summary>
    /// The music cross-fade time and the group blink time are single floats, stored as given.
    /// </summary>
    [BtmEditorLiveTweakData("MusicCrossFadeTime", null)]
    public float MusicCrossFadeTime
    {
        get
        {
            return m_musicCrossFadeTime;
        }
        set
        {
            m_musicCrossFadeTime = value;
        }
    }

    [BtmEditorLiveTweakData("GroupBlinkTime", null)]
    public float GroupBlinkTime
    {
        get
        {
            return m_groupBlinkTime;
        }
        set
        {
            m_groupBlinkTime = value;
        }
    }

    /// <summary>
    /// The door item shake properties wrap a speed, an amplitude and a bool, each set on its own.
    /// </summary>
    [BtmEditorLiveTweakData("DoorItemShakeSpeed", null)]
    public float DoorItemShakeSpeed
    {
        get
        {
            return m_doorItemShakeSpeed;
        }
        set
        {
            m_doorItemShakeSpeed = value;
        }
    }

    [BtmEditorLiveTweakData("DoorItemShakeAmplitude", null)]
    public float DoorItemShakeAmplitude
    {
        get
        {
            return m_doorItemShakeAmplitude;
        }
        set
        {
            m_doorItemShakeAmplitude = value;
        }
    }

    [BtmEditorLiveTweakData("DoorItemShakeAlongDir", null)]
    public bool DoorItemShakeAlongDir
    {
        get
        {
            return m_DoorItemShakeAlongDir;
        }
        set
        {
            m_DoorItemShakeAlongDir = value;
        }
    }

    /// <summary>
    /// The switch properties from here to the end wrap the switch fields one-to-one. This flag
    /// defaults to true.
    /// </summary>
    [BtmEditorLiveTweakData("SwitchIconFeedbackPlayWhenSwitchActive", null)]
    public bool SwitchIconFeedbackPlayWhenSwitchActive
    {
        get
        {
            return m_switchIconFeedbackPlayWhenSwitchActive;
        }
        set
        {
            m_switchIconFeedbackPlayWhenSwitchActive = value;
        }
    }

    /// <summary>
    /// Any eSwitchIconBlinkType value is stored, including a cast integer outside Circle and Glow
    /// such as (eSwitchIconBlinkType)5, because the setter does no check.
    /// </summary>
    [BtmEditorLiveTweakData("SwitchIconBlinkType", null)]
    public eSwitchIconBlinkType SwitchIconBlinkType
    {
        get
        {
            return m_switchIconBlinkType;
        }
        set
        {
            m_switchIconBlinkType = value;
        }
    }

    /// <summary>
    /// The glow alpha range is one Vector2 (min, max) defaulting to (0, 1). The setter does not
    /// keep x below y.
    /// </summary>
    [BtmEditorLiveTweakData("SwitchIconGlowMinMaxAlpha", null)]
    public Vector2 SwitchIconGlowMinMaxAlpha
    {
        get
        {
            return m_switchIconGlowMinMaxAlpha;
        }
        set
        {
            m_switchIconGlowMinMaxAlpha = value;
        }
    }

    [BtmEditorLiveTweakData("SwitchIconGlowSpeed", null)]
    public float SwitchIconGlowSpeed
    {
        get
        {
            return m_switchIconGlowSpeed;
        }
        set
        {
            m_switchIconGlowSpeed = value;
        }
    }

    /// <summary>
    /// Defaults to 100 and, like the glow speed just above, is stored unchecked.
    /// </summary>
    [BtmEditorLiveTweakData("SwitchIconGlowOffsetBetweenIDs", null)]
    public float SwitchIconGlowOffsetBetweenIDs
    {
        get
        {
            return m_switchIconGlowOffsetBetweenIDs;
        }
        set
        {
            m_switchIconGlowOffsetBetweenIDs = value;
        }
    }

    [BtmEditorLiveTweakData("SwitchActivatedBlockBlinkTime", null)]
    public float SwitchActivatedBlockBlinkTime
    {
        get
        {
            return m_switchActivatedBlockBlinkTime;
        }
        set
        {
            m_switchActivatedBlockBlinkTime = value;
        }
    }

    /// <summary>
    /// A float count, so values such as 2.5 are stored as given.
    /// </summary>
    [BtmEditorLiveTweakData("SwitchActivatedBlockBlinkNum", null)]
    public float SwitchActivatedBlockBlinkNum
    {
        get
        {
            return m_switchActivatedBlockBlinkNum;
        }
        set
        {
            m_switchActivatedBlockBlinkNum = value;
        }
    }

    /// <summary>
    /// Both switch link properties end the live-tweak list. The speed defaults to 0.01 and the flag
    /// to true.
    /// </summary>
    [BtmEditorLiveTweakData("SwitchLinkFeedbackSpeedBetweenScreen", null)]
    public float SwitchLinkFeedbackSpeedBetweenScreen
    {
        get
        {
            return m_switchLinkFeedbackSpeedBetweenScreen;
        }
        set
        {
            m_switchLinkFeedbackSpeedBetweenScreen = value;
        }
    }

    [BtmEditorLiveTweakData("SwitchLinkFeedbackActivated", null)]
    public bool SwitchLinkFeedbackActivated
    {
        get
        {
            return m_bSwitchLinkFeedbackActivated;
        }
        set
        {
            m_bSwitchLinkFeedbackActivated = value;
        }

    }

    /// <summary>
    /// Creates a new BtmGameplayTable whose fields are copied from this one. Value fields such as
    /// floats, bools, Vector2s, Colors and the enum become independent. Reference fields, meaning
    /// the AnimationCurves, palettes, chapters, tick settings and achievements, are shared, so
    /// editing a curve's keys through either object shows in both. Assigning a new curve or value
    /// on the copy leaves the original unchanged.
    /// </summary>
    public BtmGameplayTable ShallowCopy()
    {
        // MemberwiseClone copies the fields without running any constructor or field initializer.
        // The clone therefore starts with this table's current values, not the defaults.
        return (BtmGameplayTable)this.MemberwiseClone();
    }
}
