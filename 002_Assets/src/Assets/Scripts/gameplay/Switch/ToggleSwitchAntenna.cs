/*
 * Antenna of a toggle switch. It tilts -45° for On, +45° for Off and 0° for Middle, and the angle
 * and horizontal scale are mirrored when the sense is inverted. It answers which impulse direction
 * may move it, records the last non-Middle position it leaves, and plays a move feedback on a real
 * change while the owner's level exists and is not loading. Owner must be set before Position
 * changes the state.
 */
using UnityEngine;

public class ToggleSwitchAntenna : MonoBehaviour
{
    private const float AngleOnOff = 45f;

    public tk2dSprite Antenna;

    public tk2dSprite AntennaLight;

    protected bool m_bInvertSense;

    protected int m_associatedDirId;

    protected ToggleSwitchAntenna.ePosition m_position = ToggleSwitchAntenna.ePosition.Unset;

    protected ToggleSwitchAntenna.ePosition m_previousNotNeutralPosition = ToggleSwitchAntenna.ePosition.Unset;

    private static Point2[] ActivationDirs = new Point2[]
    {
        new Point2(1, 0),
        new Point2(-1, 0),
        new Point2(0, 1),
        new Point2(0, -1)
    };

    public ActorBase Owner { get; set; }

    public void AssociatedDir(int _dirId)
    {
        this.m_associatedDirId = _dirId;
    }

    public int ActivationDirX
    {
        get
        {
            // X takes column 1 of Neighbour for the direction and Y takes column 0 negated;
            // inverting the sense flips both signs.
            return ActorBase.Neighbour[this.m_associatedDirId, 1] * ((!this.m_bInvertSense) ? 1 : -1);
        }
    }

    public int ActivationDirY
    {
        get
        {
            return ActorBase.Neighbour[this.m_associatedDirId, 0] * ((!this.m_bInvertSense) ? -1 : 1);
        }
    }

    public void Show(bool _bVisible)
    {
        base.gameObject.SetActive(_bVisible);
    }

    public void InvertSense(bool _bInvert)
    {
        this.m_bInvertSense = _bInvert;
        this.Antenna.transform.localScale = new Vector3((!_bInvert) ? 1f : -1f, 1f, 1f);
    }

    public bool CanBeMovedByImpulseInDir(int _dirx, int _diry)
    {
        // The base direction flips once for On and once for inversion. For example, direction 0
        // gives (1, 0), On gives (-1, 0), and On with inversion gives (1, 0) again.
        int num = ToggleSwitchAntenna.ActivationDirs[this.m_associatedDirId].x;
        int num2 = ToggleSwitchAntenna.ActivationDirs[this.m_associatedDirId].y;
        if (this.m_position == ToggleSwitchAntenna.ePosition.On)
        {
            num *= -1;
            num2 *= -1;
        }
        if (this.m_bInvertSense)
        {
            num *= -1;
            num2 *= -1;
        }
        return num == _dirx && num2 == _diry;
    }

    public void Position(ToggleSwitchAntenna.ePosition _position)
    {
        bool flag = _position != this.m_position;
        // This records the position being left, on a real change, unless it was Middle. The first
        // change away from Unset records Unset.
        if (flag && this.m_position != ToggleSwitchAntenna.ePosition.Middle)
        {
            this.m_previousNotNeutralPosition = this.m_position;
        }
        this.m_position = _position;
        Vector3 localEulerAngles = this.Antenna.transform.localEulerAngles;
        switch (_position)
        {
            case ToggleSwitchAntenna.ePosition.Off:
                localEulerAngles.z = ToggleSwitchAntenna.AngleOnOff;
                break;
            case ToggleSwitchAntenna.ePosition.On:
                localEulerAngles.z = -ToggleSwitchAntenna.AngleOnOff;
                break;
            case ToggleSwitchAntenna.ePosition.Middle:
                localEulerAngles.z = 0f;
                break;
        }
        // Inversion mirrors the angle, so Off becomes -45°. Unset leaves the angle unchanged.
        if (this.m_bInvertSense)
        {
            localEulerAngles.z *= -1f;
        }
        this.Antenna.transform.localEulerAngles = localEulerAngles;
        // Feedback plays only on a real change and never while the level is loading.
        if (flag && this.Owner.Level != null && !this.Owner.Level.Loading)
        {
            Manager.feedback.play(FeedbackBank.block.proximitySwitchMove, this.Owner.getScreen(), this.Owner.position, this.Owner);
        }
    }

    public enum ePosition
    {
        Off,
        On,
        Middle,
        Unset
    }
}
