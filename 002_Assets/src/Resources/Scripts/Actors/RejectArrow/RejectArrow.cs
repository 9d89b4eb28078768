/*
 * Shows an arrow sprite (the basis) and a scrolling trail that point in one grid direction from a
 * fixed rest position. Init must run before the other methods, because it creates the sprite and
 * the trail that they use. Dir should be set before the trail is shown, since the trail end is
 * looked up by direction. Each frame Update scrolls the trail texture and, while only the basis is
 * visible, bobs the arrow along its direction. The bob offset is static, so it is computed once
 * per frame and shared by every arrow, which keeps them in step.
 */
using UnityEngine;

public class RejectArrow : ActorBase
{
    protected BtmSprite m_arrowBasis;
    public Material     ArrowMaterial;
    protected WindTrail m_trail;

    [SerializeField]
    [HideInInspector]
    private float m_trailUvScale = 0.7f;
    public float TrailUvScale { get { return m_trailUvScale; } set { m_trailUvScale = value; } }

    protected float m_uvOffset;

    protected Vector3 m_initPosition;

    protected bool m_bActive = true;
    /// <summary>
    /// Alpha given to the basis while it is inactive; Init also loads the basis graphics at this
    /// alpha.
    /// </summary>
    private const float kInactiveAlpha = 0.4f;

    public override void Awake()
    {
        base.Awake();
        // The depth of -41 is kept in the rest position, and InitPosition later changes only x and
        // y.
        position = new Vector3(0, 0, -41);
        m_initPosition = position;
    }

    public override void Init()
    {
        AllowRegister(false);
        m_arrowBasis = BtmSprite.CreateBtmSprite("RejectArrowBase", gameObject, null);
        m_arrowBasis.LoadGraphics(1, kInactiveAlpha, Color.white);
        m_arrowBasis.SetMaterial(ArrowMaterial);
        m_trail = new WindTrail(this,1, Color.white,null,false);
        m_trail.SetMaterial(ArrowMaterial); 
        m_trail.SetUVscale(0.7f);
        m_arrowBasis.Visible = false;
        m_trail.Hide();
       
    }
    public void SetBaseColor(Color c)
    {
        m_arrowBasis.SetColor(c);
    }

    public void SetTrailColor(Color c)
    {
        m_trail.SetColor(c);
    }

    /// <summary>
    /// Sets the rest position that the bobbing and ShowTrail return to, then pushes it to the
    /// transform at once.
    /// </summary>
    public void InitPosition(float _x,float _y)
    {
        x = _x;
        y = _y;
        m_initPosition = position;
        ForceSyncTransform(false);
    }

    protected void Destroy()
    {
        m_arrowBasis.Destroy();
        m_trail.Destroy();
    }

    protected override bool needTacUpdate()
    {
        return false;
    }

    void Update()
    {
        _refreshTrail();
        _refreshBaseArrows();
    }
    
    protected override void _recomputeDepthPositionning()
    {
    }
    protected override void _register()
    {
    }
    protected override void _unregister()
    {
    }

    protected int m_dir = -1;
    protected Vector3 m_offsetDir;
    /// <summary>
    /// Does nothing when the direction is unchanged. Otherwise it turns the direction id into a
    /// unit step that the bobbing uses and rotates the basis to the matching angle.
    /// </summary>
    public void Dir(int _dir)
    {
        if (m_dir != _dir)
        {
            int dx, dy;
            DxDyFromDirId(_dir, out dx, out dy);
            m_offsetDir.x = (float)dx;
            m_offsetDir.y = (float)dy;
            m_dir = _dir;
            m_arrowBasis.SetRotation(DirAngleZ[_dir]);
        }
    }


    public void ShowBasis(bool _bShow,bool _flip)
    {
        m_arrowBasis.Visible = _bShow;
        Vector3 scale = m_arrowBasis.transform.localScale;
        // Abs keeps the flip absolute, so calling this twice with the same flag does not toggle
        // the sprite back.
        scale.y = Mathf.Abs(scale.y) * (_flip ?-1 :1);
        m_arrowBasis.transform.localScale = scale;
    }

    public bool IsBasisVisible()
    {
        return m_arrowBasis.Visible;
    }
    
    public bool IsTrailVisible()
    {
        return m_trail.Visible;
    }
    

    /// <summary>
    /// Only the basis alpha changes, to 1 when active and 0.4 when inactive; the RGB and the trail
    /// are left as they are.
    /// </summary>
    public void SetBasisActive(bool _bActive)
    {
        if (m_bActive != _bActive)
        {
            m_bActive = _bActive;
            Color c = m_arrowBasis.GetColor();
            c.a = _bActive ? 1 : kInactiveAlpha;
            m_arrowBasis.SetColor(c);
        }
    }

    public bool IsBasisActive()
    {
        return m_bActive;
    }


    public void ShowTrail(bool _bShow,bool _flip)
    {
        if (_bShow)
        {
            // On the first show the arrow snaps back to its rest position and the UV scroll
            // restarts from 0. This keeps the trail from starting at a bobbed offset.
            if(!m_trail.Visible)
            {
                position = m_initPosition;
                _syncTransform();
                m_trail.Show();
                _refreshTrail(false);
            }
            m_trail.setFlip(_flip);
        }
        else
        {
           m_trail.Hide();
        }
    }

    /// <summary>
    /// Passing false resets the UV offset instead of scrolling it. The trail runs from the arrow to
    /// a point one full screen width away along the direction, so with Neighbour (1,0) and width 20
    /// it goes from (x,y) to (x+20,y).
    /// </summary>
    protected void _refreshTrail(bool _bDt = true)
    {
        if (m_trail.Visible)
        {
            if (_bDt)
                m_uvOffset -= Time.deltaTime;
            else
                m_uvOffset = 0;
            m_trail.SetUVoffset(m_uvOffset);
            float size = BtmMain.Instance.Level.FullScreenW;

            m_trail.Join(this.x, 
                        this.y,
                        x + Neighbour[m_dir, 0] * size,
                        y + Neighbour[m_dir, 1] * size,
                        0, 
                        false, 
                        null,
                        null
                        );
        }        
    }




    protected void _refreshBaseArrows()
    {
        // Sin is mapped to 0..1 and multiplied by Amplitude, so the offset stays between 0 and 0.2
        // and repeats every 2π/10 ≈ 0.63 s.
        if (m_lastFrameUpdate < Time.frameCount)
        {
            m_lastFrameUpdate = Time.frameCount;
            m_OffsetPosition = (Mathf.Sin(Time.time*Speed) * 0.5f + 0.5f) * Amplitude;
        }

        if (IsBasisVisible())
        {
            // Bobbing stops while the trail is shown, so the start of the trail stays on the rest
            // position.
            if (!m_trail.Visible)
            {
                x = m_initPosition.x + m_offsetDir.x * m_OffsetPosition;
                y =  m_initPosition.y + m_offsetDir.y * m_OffsetPosition;
                _syncTransform();
            }
        }
    }



    static int m_lastFrameUpdate = 0;
    protected const float Amplitude = 0.2f;
    protected const float Speed = 10.0f;
    protected static float m_OffsetPosition;

    public Color color
    {
        get
        {
            return m_arrowBasis.GetColor();
        }
        set
        {
            // The trail takes the colour as given. An inactive basis has its alpha scaled by 0.4,
            // so alpha 1 becomes 0.4.
            Color checkAlpha = value;
            m_trail.SetColor(value);
            if (!m_bActive) 
            {
                checkAlpha.a *= kInactiveAlpha;
            }
            m_arrowBasis.SetColor(checkAlpha);
        }
    }
    public float alpha
    {
        get
        {
            return color.a;
        }
        set
        {
           color = ColorExt.a(color, value);
        }
    }

    /// <summary>
    /// Changes the trail alpha only; the basis is left as it is.
    /// </summary>
    public float alphaTrail
    {
        get
        {
            return m_trail.GetColor().a;
        }
        set
        {
            m_trail.SetColor(ColorExt.a(m_trail.GetColor(), value));
        }
    }
}
