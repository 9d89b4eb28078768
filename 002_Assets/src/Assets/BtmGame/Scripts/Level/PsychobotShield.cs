/*
 * Creates four shield items around a Psychobot in Awake, one per direction index 0–3. Each is
 * parented at the shield's origin, rotated to face its side, and hidden at once. Impulse picks the
 * item facing a block, judged from Owner's position, and forwards the impulse to it, so Owner must
 * be set first.
 */
using UnityEngine;

public class PsychobotShield : BaseMonoBehaviour
{
    public PsychobotShieldItem ItemPrefab;

    private PsychobotShieldItem[] shields;

    public Psychobot Owner
    {
        get;
        set;
    }

    private void Awake()
    {
        this.shields = new PsychobotShieldItem[4];
        for (int i = 0; i < 4; i++)
        {
            PsychobotShieldItem psychobotShieldItem = UnityEngine.Object.Instantiate(this.ItemPrefab) as PsychobotShieldItem;
            psychobotShieldItem.transform.parent = base.transform;
            Vector3 localEulers = Vector3.zero;
            // Index to z rotation: 0 is -90°, 1 is 90°, 2 is 0° and 3 is 180°.
            switch (i)
            {
            case 0:
                localEulers = new Vector3(0f, 0f, -90f);
                break;
            case 1:
                localEulers = new Vector3(0f, 0f, 90f);
                break;
            case 2:
                localEulers = new Vector3(0f, 0f, 0f);
                break;
            case 3:
                localEulers = new Vector3(0f, 0f, 180f);
                break;
            }
            psychobotShieldItem.transform.localPosition = Vector3.zero;
            psychobotShieldItem.transform.localEulerAngles = localEulers;
            psychobotShieldItem.shield = this;
            psychobotShieldItem.dirId = i;
            this.shields[i] = psychobotShieldItem;
            this.shields[i].hide(true);
        }
    }

    public void ForceHide()
    {
        for (int i = 0; i < 4; i++)
        {
            this.shields[i].hide(true);
        }
    }

    public void Impulse(BtmBlockBase _block, bool _splashImpulse = false)
    {
        if (_block != null)
        {
            // 4 means no direction and stays when the block sits exactly on the owner. The
            // dominant axis decides: dx -3 and dy 1 give index 2. When |dx| equals |dy| the y axis
            // is used.
            int dirId = 4;
            float dx = _block.x - this.Owner.x;
            float dy = _block.y - this.Owner.y;
            if (Mathf.Abs(dx) > Mathf.Abs(dy))
            {
                if (dx < 0f)
                {
                    dirId = 2;
                }
                else if (dx > 0f)
                {
                    dirId = 3;
                }
            }
            else if (dy < 0f)
            {
                dirId = 1;
            }
            else if (dy > 0f)
            {
                dirId = 0;
            }
            if (dirId != 4)
            {
                this.shields[dirId].impulseBlock(_block, _splashImpulse);
            }
        }
    }
}
