using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class BtmBlockLaserMirror : BtmBlockBase
{
    public enum eMirrorDirection
    {
        LeftTop     = 0,
        LeftBottom  = 1,
        RightTop    = 2,
        RightBottom = 3
    }

    const string AnimLeftTop    = "LeftTop";
    const string AnimLeftBottom = "LeftBottom";
    const string AnimRightTop   = "RightTop";
    const string AnimRightBottom = "RightBottom";
    
    public tk2dAnimatedSprite           FrontSprite;
    public tk2dAnimatedSprite           BackSprite;
    public tk2dAnimatedSubSpriteSimple  FrontHideLaserBeamSprite;
    
    public eMirrorDirection  m_direction;

    protected int m_inputDir1x;
    protected int m_inputDir1y;
    protected int m_inputDir2x;
    protected int m_inputDir2y;

    const string GlassSuffix = "Glass";

    [BtmEditorData("Direction", true, true)]
    public eMirrorDirection Direction
    {
        get
        {
            return m_direction;
        }
        set
        {
            if(value != m_direction)
            {
                m_direction = value;
                _updateAnim();
            }
        }
    }
    
    public override void Awake()
    {
        base.Awake();
    }

    public override void Start()
    {
        base.Start();
        _updateAnim();
        if (m_stickBehavior != null)
        {
            m_stickBehavior.UpdateCustomOffset();
        }
    }

    protected void _updateAnim()
    {
        switch(m_direction)
        {
            case eMirrorDirection.LeftBottom:
                {
                    BackSprite.Play(AnimLeftBottom);
                    FrontHideLaserBeamSprite.Play(AnimLeftBottom);
                    FrontSprite.Play(AnimLeftBottom + GlassSuffix);
                    _setInputDirections(1, 0, 0, 1);
                }
                break;

            case eMirrorDirection.LeftTop:
                {
                    BackSprite.Play(AnimLeftTop);
                    FrontHideLaserBeamSprite.Play(AnimLeftTop);
                    FrontSprite.Play(AnimLeftTop + GlassSuffix);
                    _setInputDirections(1, 0, 0, -1);
                }
                break;

            case eMirrorDirection.RightBottom:
                {
                    BackSprite.Play(AnimRightBottom);
                    FrontHideLaserBeamSprite.Play(AnimRightBottom);
                    FrontSprite.Play(AnimRightBottom + GlassSuffix);
                    _setInputDirections(-1, 0,  0, 1);
                }
                break;

            case eMirrorDirection.RightTop:
                {
                    BackSprite.Play(AnimRightTop);
                    FrontHideLaserBeamSprite.Play(AnimRightTop);
                    FrontSprite.Play(AnimRightTop + GlassSuffix);
                    _setInputDirections(-1, 0, 0, -1);
                }
                break;
        }
        FrontHideLaserBeamSprite.Build();
    }

    public override void OnVisualBaseColorChanged(Color _color)
    {
        FrontHideLaserBeamSprite.color = FrontHideLaserBeamSprite.color.rgb(_color);
    }

    public override void DrawGroupStickHilight(Vector3 _highlightOffset, Material _hilightMaterial)
    {
        base.DrawGroupStickHilight(_highlightOffset, _hilightMaterial);
        _drawGroupHilight(FrontSprite.gameObject, _highlightOffset, _hilightMaterial);
    }

    /// **********************************************************************
    /// @param _iny1: _inx1 and _iny1  is the first direction a light could enter in
    /// @param _inx2: _inx2 and _iny2  is the second direction a light could enter in
    /// **********************************************************************
    protected void _setInputDirections(int _inx1, int _iny1, int _inx2, int _iny2)
    {
        m_inputDir1x = _inx1;
        m_inputDir1y = _iny1;
        m_inputDir2x = _inx2;
        m_inputDir2y = _iny2;
    }

    /// **********************************************************************
    /// @ return  true if a light/movement ray could enter the mirror from the direction 
    ///   _inDirx, _inDiry
    /// **********************************************************************
    public bool CanReflect(int _inDirx, int _inDiry, bool _ignoreState = false)
    {
        return Reflect(_inDirx, _inDiry, ref _inDirx, ref _inDiry, _ignoreState);
    }

    /// **********************************************************************
    /// @ return  true if a light/movement ray could enter the mirror from the direction 
    ///           _inDirx, _inDiry
    /// @param _outDirx, _outDiry: direction of the laser/movement will take when it leaves the mirror
    /// **********************************************************************
    public bool Reflect(int _inDirx, int _inDiry, ref int _outDirx, ref int _outDiry, bool _ignoreState = false)
    {
        if (!_ignoreState)
        {
            if (!Standing ||
                Shaking)
            {
                return false;
            }
        }

        if (_inDirx == m_inputDir1x && _inDiry == m_inputDir1y)
        {
            _outDirx = -m_inputDir2x;
            _outDiry = -m_inputDir2y;
            return true;
        }
        else if (_inDirx == m_inputDir2x && _inDiry == m_inputDir2y)
        {
            _outDirx = -m_inputDir1x;
            _outDiry = -m_inputDir1y;
            return true;
        }

        return false;
    }

    protected override void _onStateChange(eBlockState _previousState, eBlockState _nextState)
    {
        base._onStateChange(_previousState, _nextState);

        if (IsStandingState(_nextState) && IsSlidingState(_previousState))
        {
            _updateStanding();
        }
    }

    public override void SetCustomStickOffset(SlimeStick _visuals, int _dir)
    {
        if (CanReflect(-ActorBase.Neighbour[_dir, 0], -ActorBase.Neighbour[_dir, 1], true))
        {
            _visuals.SetCustomOffset(_dir, FrontSprite.transform.localPosition.z - 0.002f);
        }
        else
        {
            _visuals.SetCustomOffset(_dir, FrontHideLaserBeamSprite.transform.localPosition.z - 0.002f);
        }
    }

    public override void SetPathCreatedDir(ePathCreatedDir _direction)
    {
        switch (_direction)
        {
            case ePathCreatedDir.LeftBottom:
                Direction = eMirrorDirection.LeftBottom;
                break;

            case ePathCreatedDir.LeftTop:
                Direction = eMirrorDirection.LeftTop;
                break;

            case ePathCreatedDir.RightBottom:
                Direction = eMirrorDirection.RightBottom;
                break;

            case ePathCreatedDir.RightTop:
                Direction = eMirrorDirection.RightTop;
                break;

            default:
                break;
        }
    }

    protected override bool _canDifferentMaterialStickInDir(ActorBase _other, int _dirId)
    {
        if (_other.Material == eMaterial.Glass)
        {
            return (GetGlassMask() & (1 << _dirId)) > 0;
        }
        else if (_other.Material == eMaterial.Iron)
        {
            return (GetGlassMask() & (1 << _dirId)) == 0;
        }

        return false;
    }

    protected override bool _canSameMaterialStickInDir(BtmBlockBase _other, int _dirId)
    {
        if (!base._canSameMaterialStickInDir(_other, _dirId))
        {
            return false;
        }

        if (_other.ID == ID)
        {
            BtmBlockLaserMirror other = (BtmBlockLaserMirror)_other;
            int dirMask = GetGlassMask();
            int otherMask = other.GetGlassMask();
            dirMask = 1 & (dirMask >> _dirId);
            otherMask = 1 & (otherMask >> OppositeDirId(_dirId));

            return dirMask == otherMask;
        }

        return false;
    }

    protected override bool CanMagnetAttractOverride(eDirection _direction)
    {
        return ((GetGlassMask() & (1 << OppositeDirId((int)_direction))) == 0);
    }

    public int GetGlassMask()
    {
        switch(m_direction)
        {
            case eMirrorDirection.LeftBottom:
                return 0x6;

            case eMirrorDirection.LeftTop:
                return 0x5;

            case eMirrorDirection.RightBottom:
                return 0xA;

            case eMirrorDirection.RightTop:
                return 0x9;

            default:
                return 0;
        }
    }

    #region Editor

    public override bool IsEditorOrientable()
    {
        return true;
    }

    public override void OnEditorOrientate(int _dirx, int _diry)
    {
        int nextDirIndex = DirIdFromDirxDiry(_dirx, _diry);

        switch (nextDirIndex)
        {
            case 0:
                {
                    Direction = eMirrorDirection.RightTop;
                }
            break;

            case 1:
                {
                    Direction = eMirrorDirection.LeftBottom;
                }
                break;

            case 2:
                {
                    Direction = eMirrorDirection.LeftTop;
                }
                break;

            case 3:
                {
                    Direction = eMirrorDirection.RightBottom;
                }
                break;

            default:
                break;
        }
    }
    #endregion
}
