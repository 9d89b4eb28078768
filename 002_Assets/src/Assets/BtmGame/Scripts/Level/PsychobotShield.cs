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
            Vector3 zero = Vector3.zero;
            switch (i)
            {
            case 0:
                zero = new Vector3(0f, 0f, -90f);
                break;
            case 1:
                zero = new Vector3(0f, 0f, 90f);
                break;
            case 2:
                zero = new Vector3(0f, 0f, 0f);
                break;
            case 3:
                zero = new Vector3(0f, 0f, 180f);
                break;
            }
            psychobotShieldItem.transform.localPosition = Vector3.zero;
            psychobotShieldItem.transform.localEulerAngles = zero;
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
            int num = 4;
            float num2 = _block.x - this.Owner.x;
            float num3 = _block.y - this.Owner.y;
            if (Mathf.Abs(num2) > Mathf.Abs(num3))
            {
                if (num2 < 0f)
                {
                    num = 2;
                }
                else if (num2 > 0f)
                {
                    num = 3;
                }
            }
            else if (num3 < 0f)
            {
                num = 1;
            }
            else if (num3 > 0f)
            {
                num = 0;
            }
            if (num != 4)
            {
                this.shields[num].impulseBlock(_block, _splashImpulse);
            }
        }
    }
}
