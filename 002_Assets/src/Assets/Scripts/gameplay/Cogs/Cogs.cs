/*
 * Instantiates the cogs decoration prefab (palette item 4) under a root transform at a given z
 * offset, caches its central and four lateral sprites, and spins them while rotation is on.
 * Lateral slots are 0 N, 1 S, 2 W, 3 E, in both the sprite and transform arrays. The owner must
 * call Update each frame to advance rotation and Destroy to free the instance.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class Cogs
{
    /// <summary>
    /// Degrees per second of frozen time for the central cog.
    /// </summary>
    protected const float RotateSpeed = 50f;

    protected ActorBase m_owner;

    protected CogsPrefab m_cogsPrfIntance;

    protected tk2dSprite[] m_lateralCogs = new tk2dSprite[4];

    protected tk2dSprite m_centralCogs;

    protected Transform[] m_lateralCogsTR = new Transform[4];

    protected Transform m_centralCogsTR;

    protected Transform m_rootTR;

    protected float m_offsetZ;

    protected float m_rotateFactor = 1f;

    protected bool m_bRotate;

    protected Vector3 m_centralAngles = Vector3.zero;

    protected Vector3 m_centralAnglesOffset = Vector3.zero;

    protected float m_offset = 22.5f;

    protected Vector3 m_lastEurlerAngle = Vector3.zero;

    public float RotationFactor = 0.8f;

    public Cogs(ActorBase _owner, Transform _rootTR, float _offset)
    {
        this.m_owner = _owner;
        this.m_rootTR = _rootTR;
        this.m_offsetZ = _offset;
        this._init();
        this.m_centralAngles = this.m_cogsPrfIntance.CogCentral.transform.eulerAngles;
    }

    public void Destroy()
    {
        UnityEngine.Object.Destroy(this.m_cogsPrfIntance.gameObject);
        this.m_cogsPrfIntance = null;
    }

    public void Visibility(bool _bCenteral, bool _bN, bool _bS, bool _bE, bool _bW)
    {
        this.m_centralCogs.Visible = _bCenteral;
        this.m_lateralCogs[0].Visible = _bN;
        this.m_lateralCogs[1].Visible = _bS;
        // Index 3 is E and index 2 is W, matching _init.
        this.m_lateralCogs[3].Visible = _bE;
        this.m_lateralCogs[2].Visible = _bW;
    }

    public void StartRotate()
    {
        if (!this.m_bRotate)
        {
            this.m_bRotate = true;
            // The direction is fixed when rotation starts: +1 when the owner's GlobalCellIDx
            // equals GlobalCellIDy, -1 otherwise. It stays until StopRotate and a new StartRotate.
            if (this.m_owner.GlobalCellIDx == this.m_owner.GlobalCellIDy)
            {
                this.m_rotateFactor = 1f;
            }
            else
            {
                this.m_rotateFactor = -1f;
            }
        }
    }

    public void StopRotate()
    {
        if (this.m_bRotate)
        {
            this.m_bRotate = false;
        }
    }

    public void Update()
    {
        this._rotate();
    }

    protected void _init()
    {
        // The warning is logged but a new instance is still created and replaces the reference.
        if (this.m_cogsPrfIntance != null)
        {
            Debug.LogWarning("PrefabInstance leak");
        }
        GameObject gameObject = UnityEngine.Object.Instantiate(BtmMain.Instance.GameplayTable.m_decorationPalette.GetItem(4)) as GameObject;
        this.m_cogsPrfIntance = gameObject.GetComponent<CogsPrefab>();
        Transform transform = this.m_cogsPrfIntance.transform;
        transform.parent = this.m_rootTR;
        Vector3 zero = Vector3.zero;
        zero.z = this.m_offsetZ;
        transform.localPosition = zero;
        this.m_lateralCogsTR[0] = this.m_cogsPrfIntance.CogN.transform;
        this.m_lateralCogsTR[1] = this.m_cogsPrfIntance.CogS.transform;
        this.m_lateralCogsTR[3] = this.m_cogsPrfIntance.CogE.transform;
        this.m_lateralCogsTR[2] = this.m_cogsPrfIntance.CogW.transform;
        this.m_centralCogsTR = this.m_cogsPrfIntance.CogCentral.transform;
        this.m_lateralCogs[0] = this.m_cogsPrfIntance.CogN;
        this.m_lateralCogs[1] = this.m_cogsPrfIntance.CogS;
        this.m_lateralCogs[3] = this.m_cogsPrfIntance.CogE;
        this.m_lateralCogs[2] = this.m_cogsPrfIntance.CogW;
        this.m_centralCogs = this.m_cogsPrfIntance.CogCentral;
    }

    protected void _rotate()
    {
        // Nothing turns while frozenDeltaTime is zero.
        if (this.m_bRotate && BtmTime.frozenDeltaTime > 0f)
        {
            // For example, 0.02 s × 50 × -1 gives -1 degree this frame.
            float num = BtmTime.frozenDeltaTime * RotateSpeed * this.m_rotateFactor;
            Vector3 eulerAngles = this.m_centralCogsTR.eulerAngles;
            eulerAngles.z += num;
            this.m_lastEurlerAngle = eulerAngles;
            this.m_centralCogsTR.eulerAngles = eulerAngles;
            Vector3 eulerAngles2 = this.m_lateralCogsTR[0].eulerAngles;
            // num already carries m_rotateFactor, so multiplying by it again cancels the sign.
            // With num = -1 and factor -1, the lateral cogs add +0.8 while the central cog turns
            // -1.
            eulerAngles2.z += this.RotationFactor * num * this.m_rotateFactor;
            for (int i = 0; i < 4; i++)
            {
                // Every lateral cog gets the N cog's new angle, so all four stay in step.
                this.m_lateralCogsTR[i].eulerAngles = eulerAngles2;
            }
        }
    }
}
