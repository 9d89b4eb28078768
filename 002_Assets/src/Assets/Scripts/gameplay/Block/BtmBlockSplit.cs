/*
 * A block drawn as several sub-sprites in All, with an optional single sprite that covers them
 * all. If that covering sprite exists, material changes pick which is shown: the covering sprite
 * for any material but Cloud, the pieces for Cloud. While the block is not standing, has no stick
 * behaviour and Diry is non-zero, each late update probes the diagonal neighbours at ±0.75 and
 * moves the z of the top-right and bottom-left pieces relative to blocks of other groups.
 * Returning to a standing state resets those two pieces, and the front piece's authored z is kept
 * so it can be restored when no stick is attached.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class BtmBlockSplit : BtmBlockBase
{
    /// <summary>
    /// Half-cell probe distance used on both axes to reach the diagonal neighbours.
    /// </summary>
    private const float offset = 0.75f;

    public int indexFront;

    public int indexTopRight;

    public int indexBottomLeft;

    public tk2dSubSpriteSimple[] All;

    public tk2dSprite CoveringAllSpriteOrNil;

    private float initFrontZ;

    public BtmBlockSplit()
    {
    }

    public override void Awake()
    {
        base.Awake();
        // The front piece's z is captured here, before anything moves it, so SetCustomStickOffset
        // can put it back.
        this.initFrontZ = this.All[this.indexFront].transform.localPosition.z;
    }

    public override void Start()
    {
        base.Start();
        this.HandleSubSpriteMaterialChange(base.Material);
    }

    public override void Init()
    {
        base.Init();
        // Material and positions are reapplied only when no level is set; in a level,
        // TacLateUpdate and state changes manage the z values.
        if (this.m_level == null)
        {
            this.HandleSubSpriteMaterialChange(base.Material);
            this.resetAllSpritePositions();
        }
    }

    public override void OnDummyActorCreated()
    {
        if (this.m_level == null)
        {
            this.HandleSubSpriteMaterialChange(base.Material);
            this.resetAllSpritePositions();
        }
    }

    public override void SetCustomStickOffset(SlimeStick _visuals, int _dir)
    {
        base.SetCustomStickOffset(_visuals, _dir);
        if (this.m_stickBehavior != null)
        {
            if (this.m_stickBehavior.HasAnyStick())
            {
                // With a stick attached the front piece sits at the local origin, z included;
                // without one it returns to the z captured in Awake.
                this.All[this.indexFront].transform.localPosition = Vector3.zero;
            }
            else
            {
                this.All[this.indexFront].transform.localPosition = new Vector3(0f, 0f, this.initFrontZ);
            }
        }
    }

    public override void HandleSubSpriteMaterialChange(eMaterial _nextMaterial)
    {
        if (this.CoveringAllSpriteOrNil != null)
        {
            // flag is true for every material except Cloud. For example, Cloud hides the covering
            // sprite and shows every piece. With no covering sprite nothing changes.
            bool flag = _nextMaterial != eMaterial.Cloud;
            this.CoveringAllSpriteOrNil.Visible = flag;
            for (int i = 0; i < this.All.Length; i++)
            {
                this.All[i].Visible = !flag;
            }
        }
    }

    public override void ScaleSubSprites(float _sx, float _sy)
    {
        for (int i = 0; i < this.All.Length; i++)
        {
            // Only x and y are scaled; z stays at 1.
            this.All[i].scale = new Vector3(_sx, _sy, 1f);
        }
    }

    private void resetAllSpritePositions()
    {
        for (int i = 0; i < this.All.Length; i++)
        {
            this.All[i].gameObject.transform.localPositionZ(0f);
        }
    }

    public override void DrawGroupStickHilight(Vector3 _highlightOffset, Material _hilightMaterial)
    {
        // The highlight is drawn on whatever is currently shown: the covering sprite if it is
        // visible, otherwise every piece.
        if (this.CoveringAllSpriteOrNil != null && this.CoveringAllSpriteOrNil.Visible)
        {
            this._drawGroupHilight(this.CoveringAllSpriteOrNil.gameObject, _highlightOffset, _hilightMaterial);
        }
        else
        {
            for (int i = 0; i < this.All.Length; i++)
            {
                this._drawGroupHilight(this.All[i].gameObject, _highlightOffset, _hilightMaterial);
            }
        }
    }

    public override Texture GetMainTexture()
    {
        // All must hold at least one piece, since the first piece's material supplies the texture.
        return this.All[0].renderer.material.mainTexture;
    }

    public override Texture GetMainAlphaTexture()
    {
        return this.All[0].renderer.material.mainAlphaTexture();
    }

    protected override void _onStateChange(BtmBlockBase.eBlockState _previousState, BtmBlockBase.eBlockState _nextState)
    {
        base._onStateChange(_previousState, _nextState);
        // This runs only on the step from a non-standing to a standing state, which undoes the
        // depth changes made in TacLateUpdate.
        if (!BtmBlockBase.IsStandingState(_previousState) && BtmBlockBase.IsStandingState(_nextState))
        {
            this.All[this.indexTopRight].gameObject.transform.localPositionZ(0f);
            this.All[this.indexBottomLeft].gameObject.transform.localPositionZ(0f);
        }
    }

    protected override bool needTacLateUpdate()
    {
        return true;
    }

    protected override void TacLateUpdate()
    {
        if (this.m_level == null)
        {
            return;
        }
        if (!BtmBlockBase.IsStandingState(this.m_state) && this.m_stickBehavior == null && this.Diry != 0)
        {
            // Probes up-right. For a block at (3, 5) the lookup is at (3.75, 5.75).
            BtmBlockBase actorAt = (BtmBlockBase)this.m_level.GetActorAt(this.m_layer, this.position.x + offset, this.position.y + offset, null);
            if (actorAt)
            {
                // Neighbours of the same non-null group leave the piece at local z 0.
                if (actorAt.Group == null || actorAt.Group != this.Group)
                {
                    // Looks up the block at the neighbour's GlobalLiID and GlobalCoID - 1.
                    BtmBlockBase btmBlockBase = (BtmBlockBase)this.m_level.GetActorAt(this.m_layer, actorAt.GlobalLiID, actorAt.GlobalCoID - 1, null);
                    // If that block is another block whose lower edge (y - 0.75) is at or below
                    // this block's upper edge (y + 0.75), the top-right piece goes to that block's
                    // visual z + 0.1; otherwise it goes to the diagonal neighbour's visual z -
                    // 0.5.
                    if (btmBlockBase != this && btmBlockBase != null && btmBlockBase.position.y - offset <= this.position.y + offset)
                    {
                        this.All[this.indexTopRight].gameObject.transform.positionZ(btmBlockBase.VisualBase.positionZ() + 0.1f);
                    }
                    else
                    {
                        this.All[this.indexTopRight].gameObject.transform.positionZ(actorAt.VisualBase.positionZ() - 0.5f);
                    }
                }
                else
                {
                    this.All[this.indexTopRight].gameObject.transform.localPositionZ(0f);
                }
            }
            else
            {
                this.All[this.indexTopRight].gameObject.transform.localPositionZ(0f);
            }
            // Probes down-left. For a block at (3, 5) the lookup is at (2.25, 4.25).
            actorAt = (BtmBlockBase)this.m_level.GetActorAt(this.m_layer, this.position.x - offset, this.position.y - offset, null);
            if (actorAt)
            {
                if (actorAt.Group == null || actorAt.Group != this.Group)
                {
                    // The bottom-left piece is moved only when the neighbour's visual z exceeds
                    // the piece's current world z; it then goes to that z + 0.1, and in every
                    // other case its local z goes back to 0.
                    if (actorAt.VisualBase.positionZ() > this.All[this.indexBottomLeft].gameObject.transform.positionZ())
                    {
                        this.All[this.indexBottomLeft].gameObject.transform.positionZ(actorAt.VisualBase.positionZ() + 0.1f);
                    }
                    else
                    {
                        this.All[this.indexBottomLeft].gameObject.transform.localPositionZ(0f);
                    }
                }
                else
                {
                    this.All[this.indexBottomLeft].gameObject.transform.localPositionZ(0f);
                }
            }
            else
            {
                this.All[this.indexBottomLeft].gameObject.transform.localPositionZ(0f);
            }
        }
    }
}
