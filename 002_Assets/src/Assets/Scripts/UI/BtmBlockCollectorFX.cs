/*
 * Plays a two-phase effect driven entirely by the Cursor property. As the cursor time grows, the
 * nine decoration sprites appear one by one over TimeAppear. After that, the whole object shrinks
 * to zero, its width over TimeScaleX and its height over TimeScaleY. Awake gathers the sprites
 * into an array, staggers their depth and deactivates the object, and any later Cursor change
 * reactivates it. Update is empty, so the effect only moves when something sets Cursor.
 */
using UnityEngine;

public class BtmBlockCollectorFX : MonoBehaviour {
    
    public tk2dSprite Deco01;
    public tk2dSprite Deco02;
    public tk2dSprite Deco03;
    public tk2dSprite Deco04;
    public tk2dSprite Deco05;
    public tk2dSprite Deco06;
    public tk2dSprite Deco07;
    public tk2dSprite Deco08;
    public tk2dSprite Deco09;


    public float TimeAppear = 1.5f;

    public float TimeScaleX = 1f;
    public float TimeScaleY = 0.5f;
    
    public float m_cursorTime = 0f;

    protected bool m_bVisible = false;

    protected Transform m_transform = null;

    protected Vector3 m_scale = Vector3.one;
    private tk2dSprite[] m_sprites = new tk2dSprite[9];
    
    [BtmEditorLiveTweakData("Cursor", null)]
    public float Cursor
    {
        get {
            return m_cursorTime;
        }
        set
        {
            if (value != m_cursorTime)
            {
                _show(true);
                m_cursorTime = value;
                if (m_cursorTime < 0f)
                {
                    m_cursorTime = 0f;
                }

                // Mathf.Lerp clamps its factor, so count runs from 0 to 9; with TimeAppear 1.5 and
                // a cursor of 0.75 it is (int)4.5 = 4, showing sprites 0 to 3.
                int count = (int)Mathf.Lerp(0f, (float)m_sprites.Length, m_cursorTime / TimeAppear);
                for (int i = 0; i < m_sprites.Length; i++)
                {
                    m_sprites[i].Visible = i < count;
                }

                // Scale stays 1 during the appear phase, then falls linearly; with the defaults a
                // cursor of 1.75 gives x 0.75 and y 0.5, and y reaches 0 at 2.0.
                m_scale.x = m_cursorTime <= TimeAppear ? 1f : Mathf.Lerp(1f, 0f, (m_cursorTime - TimeAppear) / TimeScaleX);
                m_scale.y = m_cursorTime <= TimeAppear ? 1f : Mathf.Lerp(1f, 0f, (m_cursorTime - TimeAppear) / TimeScaleY);
                m_transform.localScale = m_scale;
            }
        }
    }

    void Awake()
    {
        m_transform = transform;

        m_sprites[0] = Deco01;
        m_sprites[1] = Deco02;
        m_sprites[2] = Deco03;
        m_sprites[3] = Deco04;
        m_sprites[4] = Deco05;
        m_sprites[5] = Deco06;
        m_sprites[6] = Deco07;
        m_sprites[7] = Deco08;
        m_sprites[8] = Deco09;
        Vector3 v;
        tk2dSprite sprite;

        const float zBegin = 0f;
        // Each sprite in turn gets a z 0.0001 lower than the one before (0, -0.0001, down to
        // -0.0008), so no two sprites share a depth.
        const float zDiff = -0.0001f;
        float z = zBegin;
        for (int i = 0; i < m_sprites.Length; i++)
        {
            sprite = m_sprites[i];
            v = sprite.transform.localPosition;
            v.z = z;
            z += zDiff;
            sprite.transform.localPosition = v;
        }

        _show(false, true);
    }

    void _show(bool _bVisible, bool _bForced = false)
    {
        if (_bForced || _bVisible != m_bVisible)
        {
            m_bVisible = _bVisible;

            gameObject.SetActive(_bVisible);
        }
    }

	// Update is called once per frame
	void Update () 
    {
	
	}
}
