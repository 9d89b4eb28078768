/*
 * Positions a shadow sprite, leftPart, on top of the first actor found below its owner in each
 * LateUpdate. Two cells are sampled, 0.3 to each side of the owner, and the second hit replaces
 * the first when it lies between the first and the owner and has a lower visual z. The sprite's
 * alpha and scale come from curves of the vertical gap, an optional idle transform adjusts them,
 * and a fade-in factor ramps alpha after each visibility change. rightPart is only deactivated at
 * start.
 */
using UnityEngine;

public class DecalShadow : BaseMonoBehaviour
{

    public ActorBase owner;

    public Transform additionnalIdleTransform;

    public tk2dSubSpriteSimple leftPart;
    public tk2dSubSpriteSimple rightPart;

    [BtmEditorLiveTweakData("FadeOverDistance", null)]
    public AnimationCurve FadeOverDistance { get { return fadeOverDistance; } set { fadeOverDistance = value; } }
    [SerializeField, HideInInspector]
    AnimationCurve fadeOverDistance;

    [BtmEditorLiveTweakData("ScaleOverDistance", null)]
    public AnimationCurve ScaleOverDistance { get { return scaleOverDistance; } set { scaleOverDistance = value; } }
    [SerializeField, HideInInspector]
    AnimationCurve scaleOverDistance;

    [BtmEditorLiveTweakData("AdditionnalIdleFade", null)]
    public AnimationCurve AdditionnalIdleFade { get { return additionnalIdleFade; } set { additionnalIdleFade = value; } }
    [SerializeField, HideInInspector]
    AnimationCurve additionnalIdleFade;
    [BtmEditorLiveTweakData("AdditionnalIdleScale", null)]
    public AnimationCurve AdditionnalIdleScale { get { return additionnalIdleScale; } set { additionnalIdleScale = value; } }
    [SerializeField, HideInInspector]
    AnimationCurve additionnalIdleScale;
    [BtmEditorLiveTweakData("AdditionnalCurveScale", null)]
    public float AdditionnalCurveScale { get { return additionnalCurveScale; } set { additionnalCurveScale = value; } }
    [SerializeField, HideInInspector]
    float additionnalCurveScale = 1.0f;

    [BtmEditorLiveTweakData("AppearSpeed", null)]
    public float AppearSpeed { get { return appearSpeed; } set { appearSpeed = value; } }
    [SerializeField, HideInInspector]
    float appearSpeed = 2.0f;

    [BtmEditorLiveTweakData("DepthOffset", null)]
    public float DepthOffset { get { return depthOffset; } set { depthOffset = value; } }
    [SerializeField, HideInInspector]
    float depthOffset = 0.2f;

    public Vector3 ScaleFactor = Vector3.one;

	void Start () 
    {
        rightPart.gameObject.SetActive(false);
	}

    /// <summary>
    /// Setting visibility, even to the same value, restarts the fade-in from zero.
    /// </summary>
    public bool visible
    {
        get { return gameObject.activeInHierarchy; }
        set
        {
            gameObject.SetActive(value);
            appearFactor = 0f;
            leftPart.color = leftPart.color.a(0f);
        }
    }

    /// <summary>
    /// Filter passed to GetFirstActorInDirection: true for BigMama-material actors and for blocks
    /// with RejectAppearing set.
    /// </summary>
    private bool _filterActor(ActorBase _actor)
    {
        if (_actor.Material == eMaterial.BigMama)
            return true;

        var blk = _actor as BtmBlockBase;
        if (blk && blk.RejectAppearing)
            return true;

        return false;
    }

    float appearFactor = 0;
    void LateUpdate()
    {
        if (owner == null || owner.Level == null)
            return;

        int l, c;
        BtmGridUtil.GetCellID(owner.x - 0.3f, owner.y, out l, out c);
        int l2, c2;
        BtmGridUtil.GetCellID(owner.x + 0.3f, owner.y, out l2, out c2);

        // Searches from the left sample cell in direction (0, -1), using _filterActor.
        ActorBase actor = owner.Level.GetFirstActorInDirection(l, c, 0, -1, null, 0, _filterActor);
        if (actor != null)
        {
            if (l != l2 || c != c2)
            {
                ActorBase actor2 = owner.Level.GetFirstActorInDirection(l2, c2, 0, -1, null, 0, _filterActor);
                if (actor2 != null && actor2.y >= actor.y && actor2.y < owner.y && actor2.VisualBase.positionZ() < actor.VisualBase.positionZ())
                    actor = actor2;
            }

            // The shadow sits at the top of the actor's collider, or of its beam collider when it
            // has one, at a z that is depthOffset lower than the actor's visual z.
            Vector2 bounds = actor.m_collider.maxBounds;
            BtmBeamBoxCollider beamCollider = actor.GetBeamCollider();
            if (beamCollider != null)
                bounds = beamCollider.maxBounds;

            Vector3 pos1 = owner.position;

            Vector3 pos2;
            pos2.x = pos1.x;
            pos2.y = bounds.y;
            pos2.z = actor.VisualBase.transform.position.z - depthOffset;

            Vector3 scale = leftPart.scale;
            Color col = leftPart.color;
            // The vertical gap between the owner and the found actor selects alpha and size from
            // the curves; scale stays uniform.
            float dist = Mathf.Abs(pos1.y - actor.y);
            col.a = fadeOverDistance.Evaluate(dist);
            scale.x = scaleOverDistance.Evaluate(dist);
            scale.y = scale.x;

            if (additionnalIdleTransform != null)
            {
                // The idle transform's local y, scaled by additionnalCurveScale, shrinks the
                // shadow and adds to alpha; its local x shifts the shadow sideways.
                float correctValue = additionnalIdleTransform.localPosition.y * additionnalCurveScale;
                float additionnalScale = additionnalIdleScale.Evaluate(correctValue);
                scale.x -= additionnalScale;
                scale.y = scale.x;

                col.a += additionnalIdleFade.Evaluate(correctValue); 
                pos2.x += additionnalIdleTransform.localPosition.x;
            }

            col.a *= appearFactor;

            leftPart.scale = ScaleFactor.mult(scale);
            leftPart.color = col;

            leftPart.transform.position = pos2;

            // The fade-in advances only in frames where an actor was found; at the default speed
            // of 2 it takes 0.5 s to reach full alpha.
            if (appearFactor < 1f)
            {
                appearFactor += Time.deltaTime * appearSpeed;
                appearFactor = Mathf.Clamp(appearFactor, 0f, 1f);
            }
        }
    }
}
