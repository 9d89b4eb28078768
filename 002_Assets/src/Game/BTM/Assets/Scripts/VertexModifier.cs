/*
 * Makes a sprite sway. Start caches the base vertices of a tk2dSprite found under this object's
 * parent, and Update shifts vertices 0 and 2 horizontally by a sine wave whose phase depends on
 * time and height.
 */
using UnityEngine;

public class VertexModifier : MonoBehaviour
{
    protected tk2dSprite Sprite;

    protected Vector3[] m_vertexBase;
    protected Vector3[] m_vertex;
    protected float m_time;

    protected Vector3 m_pos;

    [SerializeField]
    [HideInInspector]
    protected float m_amplitude = _Amplitude;

    [SerializeField]
    [HideInInspector]
    protected float m_wave = _Wave;

    [SerializeField]
    [HideInInspector]
    protected float m_speed = _Speed;

    /// <summary>
    /// Update reads these statics and every property setter writes them, so all instances share one
    /// amplitude, wave and speed. The serialized instance fields start from these values.
    /// </summary>
    static float _Amplitude = .1f;
    static float _Speed = 1f;
    static float _Wave = 1f;

    [BtmEditorData("Amplitude")]
    public float Amplitude { get { return m_amplitude; } set { m_amplitude = value; _Amplitude = value; } }
    
    [BtmEditorData("Wave")]
    public float Wave { get { return m_wave; } set { m_wave = value; _Wave = value; } }
    
    [BtmEditorData("Speed")]
    public float Speed { get { return m_speed; } set { m_speed = value; _Speed = value; } }

    // Use this for initialization
    void Start () {
        Sprite = gameObject.transform.parent.GetComponentInChildren<tk2dSprite>();

        int v_num = Sprite.GetVertexNum();

        m_vertexBase = new Vector3[v_num];
        m_vertex = new Vector3[v_num];
        
        for (int i = 0; i < v_num; i++)
        {
            m_vertexBase[i] = Sprite.GetVertex(i);
        }

        m_pos = transform.position;

        System.Array.Copy(m_vertexBase, m_vertex, m_vertex.Length);
    }
	
	// Update is called once per frame
	void Update ()
    {
        // With amplitude .1, once m_time + (m_pos.y + y) * wave reaches pi/2, the vertex moves .1
        // to the right; m_pos is captured only once, in Start.
        m_vertex[0].x = m_vertexBase[0].x + Mathf.Sin(m_time + (m_pos.y + m_vertexBase[0].y) * _Wave) * _Amplitude;
        m_vertex[2].x = m_vertexBase[2].x + Mathf.Sin(m_time + (m_pos.y + m_vertexBase[2].y) * _Wave) * _Amplitude;

        Sprite.SetVertex(0, m_vertex[0]);
        Sprite.SetVertex(2, m_vertex[2]);

        m_time += (Time.deltaTime * _Speed);
	}
}
