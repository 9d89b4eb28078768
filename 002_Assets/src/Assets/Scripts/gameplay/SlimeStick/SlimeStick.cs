/*
 * Shows slime on up to four sides of a block, with direction ids 0 N, 1 S, 2 W, 3 E. S and E are
 * sub-sprites that can be cropped. Their crop is applied when they are made visible and only
 * changes for an owner that is always static and counts as void ground. SetCustomOffset sets each
 * side's z to a small base plus a caller offset.
 */
using UnityEngine;

public class SlimeStick : MonoBehaviour
{
    private const float BaseOffset = 0.0002f;

    private const float upCropE = 0.25f;

    private const float leftCropS = 0.24f;

    public tk2dSprite SlimeN;

    public tk2dSubSpriteSimple SlimeS;

    public tk2dSubSpriteSimple SlimeE;

    public tk2dSprite SlimeW;

    public SlimeStick()
    {
    }

    public void HideAll()
    {
        this.SlimeN.Visible = false;
        this.SlimeS.Visible = false;
        this.SlimeE.Visible = false;
        this.SlimeW.Visible = false;
    }

    public void UpdateStickCropAndCustomOffset(BtmBlockBase _owner)
    {
        if (this.SlimeS.Visible)
        {
            // Re-showing the visible S and E pieces reruns the crop check for the owner's current
            // state.
            this.SetVisible(1, true, _owner);
        }
        if (this.SlimeE.Visible)
        {
            this.SetVisible(3, true, _owner);
        }
    }

    public void SetVisible(int _dir, bool _bVisible, BtmBlockBase _owner)
    {
        switch (_dir)
        {
            case 0:
                this.SlimeN.Visible = _bVisible;
                break;
            case 1:
                this.SlimeS.Visible = _bVisible;
                if (_bVisible)
                {
                    this._checkCrop(_owner, this.SlimeS);
                }
                break;
            case 2:
                this.SlimeW.Visible = _bVisible;
                break;
            case 3:
                this.SlimeE.Visible = _bVisible;
                if (_bVisible)
                {
                    this._checkCrop(_owner, this.SlimeE);
                }
                break;
        }
    }

    private void _checkCrop(BtmBlockBase _owner, tk2dSubSpriteSimple _cropSprite)
    {
        // Other owners keep whatever crop the sprite already has.
        if (_owner.AlwaysStatic && _owner.IsConsideredAsVoidGround())
        {
            // When both checks pass, the owner must be a BtmBlockVoid, or the cast throws.
            BtmBlockVoid btmBlockVoid = (BtmBlockVoid)_owner;
            if (btmBlockVoid.SpecialSorting)
            {
                // Special sorting crops E by 0.25 from the top and S by 0.24 from the left;
                // otherwise both crops go back to 0.
                this._checkCropValue(_cropSprite, upCropE, leftCropS);
            }
            else
            {
                this._checkCropValue(_cropSprite, 0f, 0f);
            }
        }
    }

    private void _checkCropValue(tk2dSubSpriteSimple _cropSprite, float _upCropE, float _leftCropS)
    {
        if (_cropSprite == this.SlimeE)
        {
            // Build is called only when the crop value actually changes.
            if (_cropSprite.tUp != _upCropE)
            {
                _cropSprite.tUp = _upCropE;
                _cropSprite.Build();
            }
        }
        else if (_cropSprite == this.SlimeS)
        {
            if (_cropSprite.tLeft != _leftCropS)
            {
                _cropSprite.tLeft = _leftCropS;
                _cropSprite.Build();
            }
        }
    }

    public void SetCustomOffset(int _dir, float _offset)
    {
        tk2dSprite tk2dSprite;
        switch (_dir)
        {
            case 0:
                tk2dSprite = this.SlimeN;
                break;
            case 1:
                tk2dSprite = this.SlimeS;
                break;
            case 2:
                tk2dSprite = this.SlimeW;
                break;
            case 3:
                tk2dSprite = this.SlimeE;
                break;
            default:
                // _dir must be 0–3; any other value leaves the sprite null, and the next line then
                // throws.
                tk2dSprite = null;
                break;
        }
        Vector3 localPosition = tk2dSprite.transform.localPosition;
        // For example, an offset of 0.01 gives z = 0.0102.
        localPosition.z = BaseOffset + _offset;
        tk2dSprite.transform.localPosition = localPosition;
    }
}
