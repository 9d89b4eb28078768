/*
 * Shows a cable tile as a center sprite plus four arms, each playing an on or off animation.
 * Direction ids are 0 N, 1 S, 2 W, 3 E. HideAll hides the arms only and leaves Center as it is.
 */
using UnityEngine;

public class ElectricCable : MonoBehaviour
{
    public tk2dAnimatedSprite Center;

    public tk2dAnimatedSprite CableN;

    public tk2dAnimatedSprite CableS;

    public tk2dAnimatedSprite CableE;

    public tk2dAnimatedSprite CableW;

    public ElectricCable()
    {
    }

    public void HideAll()
    {
        this.CableN.Visible = false;
        this.CableS.Visible = false;
        this.CableE.Visible = false;
        this.CableW.Visible = false;
    }

    public void SetVisible(int _dir, bool _bVisible, bool _bActivated, bool _bGenerator)
    {
        // Ids outside 0–3 do nothing.
        switch (_dir)
        {
            case 0:
                this._updateVisibilityAnim(ref this.CableN, _bVisible, _bActivated, "n_on", "n_off");
                break;
            case 1:
                this._updateVisibilityAnim(ref this.CableS, _bVisible, _bActivated, "s_on", "s_off");
                break;
            case 2:
                this._updateVisibilityAnim(ref this.CableW, _bVisible, _bActivated, "w_on", "w_off");
                break;
            case 3:
                this._updateVisibilityAnim(ref this.CableE, _bVisible, _bActivated, "e_on", "e_off");
                break;
        }
    }

    public void UpdateCenterVisibility(bool _bActivated, bool _bGenerator)
    {
        // The center is always visible. The generator flag picks the "_gen" clips over "_link";
        // for example, an activated generator plays "on_gen".
        this._updateVisibilityAnim(ref this.Center, true, _bActivated, (!_bGenerator) ? "on_link" : "on_gen", (!_bGenerator) ? "off_link" : "off_gen");
    }

    protected void _updateVisibilityAnim(ref tk2dAnimatedSprite _animSprite, bool _bVisible, bool _bActivated, string _animOn, string _animOff)
    {
        _animSprite.Visible = _bVisible;
        // A hidden sprite plays nothing and keeps its last clip.
        if (_bVisible)
        {
            _animSprite.Play((!_bActivated) ? _animOff : _animOn);
        }
    }
}
