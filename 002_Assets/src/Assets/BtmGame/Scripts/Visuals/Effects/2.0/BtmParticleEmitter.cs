/*
 * Renders a field of drifting square particles as one procedural mesh, with four vertices and two
 * triangles per particle. buildMesh sizes the shared vertex, UV, color and triangle arrays from
 * particleNumber, and each Particle writes its own quad starting at index id*4. Update moves every
 * particle, wraps it around the bounds rectangle, and uploads the vertices again. Particle size
 * pulses through a pool of ten sine-driven scale factors read round-robin. The component also runs
 * in edit mode, and its tweak properties reshape or rebuild the field live.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class BtmParticleEmitter : MonoBehaviour
{
    /// <summary>
    /// Live wrap rectangle, copied from m_particleBounds (x,y = min corner, z,w = max corner).
    /// </summary>
    public class ParticleBound
    {
        public Vector2 min;

        public Vector2 max;
    }

    public class Particle
    {
        private BtmParticleEmitter emitter;

        private int id;

        private Vector2 velocity;

        private Vector2 position;

        private float radius;

        /// <summary>
        /// Picks a random position inside the bounds, a radius between MinRadius and MaxRadius, and
        /// a velocity per axis. It writes a quad with corners in the order (-,-), (+,-), (+,+),
        /// (-,+) and UVs spanning the full texture.
        /// </summary>
        public void init(int _id, BtmParticleEmitter _emitter)
        {
            this.emitter = _emitter;
            this.id = _id;
            this.position = new Vector2(UnityEngine.Random.Range(this.emitter.bounds.min.x, this.emitter.bounds.max.x), UnityEngine.Random.Range(this.emitter.bounds.min.y, this.emitter.bounds.max.y));
            this.radius = UnityEngine.Random.Range(this.emitter.MinRadius, this.emitter.MaxRadius);
            this.velocity = new Vector2(UnityEngine.Random.Range(this.emitter.minVelocity.x, this.emitter.maxVelocity.x), UnityEngine.Random.Range(this.emitter.minVelocity.y, this.emitter.maxVelocity.y));
            // The id selects this particle's four-vertex slice; id 2 owns vertices 8 to 11.
            int v0 = id * 4;
            int v1 = id * 4 + 1;
            int v2 = id * 4 + 2;
            int v3 = id * 4 + 3;
            this.emitter.vertices[v0].x = this.position.x - this.radius;
            this.emitter.vertices[v0].y = this.position.y - this.radius;
            this.emitter.vertices[v1].x = this.position.x + this.radius;
            this.emitter.vertices[v1].y = this.position.y - this.radius;
            this.emitter.vertices[v2].x = this.position.x + this.radius;
            this.emitter.vertices[v2].y = this.position.y + this.radius;
            this.emitter.vertices[v3].x = this.position.x - this.radius;
            this.emitter.vertices[v3].y = this.position.y + this.radius;
            this.emitter.uvs[v0].x = 0f;
            this.emitter.uvs[v0].y = 0f;
            this.emitter.uvs[v1].x = 1f;
            this.emitter.uvs[v1].y = 0f;
            this.emitter.uvs[v2].x = 1f;
            this.emitter.uvs[v2].y = 1f;
            this.emitter.uvs[v3].x = 0f;
            this.emitter.uvs[v3].y = 1f;
            this.emitter.colors[v0] = Color.white;
            this.emitter.colors[v1] = Color.white;
            this.emitter.colors[v2] = Color.white;
            this.emitter.colors[v3] = Color.white;
        }

        public void Update(float _dt)
        {
            this.position += this.velocity * _dt;
            // Leaving past one edge reappears at the opposite edge. With bounds -10..10, x 10.05
            // becomes -10.
            if (this.position.x > this.emitter.bounds.max.x)
            {
                this.position.x = this.emitter.bounds.min.x;
            }
            else if (this.position.x < this.emitter.bounds.min.x)
            {
                this.position.x = this.emitter.bounds.max.x;
            }
            if (this.position.y > this.emitter.bounds.max.y)
            {
                this.position.y = this.emitter.bounds.min.y;
            }
            else if (this.position.y < this.emitter.bounds.min.y)
            {
                this.position.y = this.emitter.bounds.max.y;
            }
            int v0 = this.id * 4;
            int v1 = this.id * 4 + 1;
            int v2 = this.id * 4 + 2;
            int v3 = this.id * 4 + 3;
            // Each call takes the next pooled scale factor, and the pool index wraps after ten
            // entries.
            float scaledRadius = this.radius * this.emitter.nextRandomValue();
            this.emitter.vertices[v0].x = this.position.x - scaledRadius;
            this.emitter.vertices[v0].y = this.position.y - scaledRadius;
            this.emitter.vertices[v1].x = this.position.x + scaledRadius;
            this.emitter.vertices[v1].y = this.position.y - scaledRadius;
            this.emitter.vertices[v2].x = this.position.x + scaledRadius;
            this.emitter.vertices[v2].y = this.position.y + scaledRadius;
            this.emitter.vertices[v3].x = this.position.x - scaledRadius;
            this.emitter.vertices[v3].y = this.position.y + scaledRadius;
        }
    }

    [SerializeField]
    [HideInInspector]
    private int particleNumber = 10;

    [HideInInspector]
    [SerializeField]
    private Vector4 m_particleBounds = new Vector4(-10f, -10f, 10f, 10f);

    public MeshFilter meshFilter;

    [SerializeField]
    [HideInInspector]
    private float minRadius = 0.2f;

    [SerializeField]
    [HideInInspector]
    private float maxRadius = 0.3f;

    [HideInInspector]
    [SerializeField]
    private Vector2 minVelocity = new Vector2(0.1f, 0.1f);

    [HideInInspector]
    [SerializeField]
    private Vector2 maxVelocity = new Vector2(1f, 1f);

    [HideInInspector]
    [SerializeField]
    private float speedMoveFactor = 1f;

    [HideInInspector]
    [SerializeField]
    private float speedScaleFactor = 1f;

    [SerializeField]
    [HideInInspector]
    private Vector2 minMaxScaleFactor = Vector2.one;

    private Vector2 m_screenSize = Vector2.zero;

    private Mesh mesh;

    private Vector3[] vertices;

    private Vector2[] uvs;

    private Color[] colors;

    private int[] triangles;

    private BtmParticleEmitter.Particle[] particles;

    private BtmParticleEmitter.ParticleBound bounds;

    private int randomizerId;

    private float resRandomizerValue;

    /// <summary>
    /// Ten independent sine phases and the scale factors derived from them each frame.
    /// </summary>
    private float[] randomizerTime = new float[10];

    private float[] randomizerValue = new float[10];

    [BtmEditorLiveTweakDataAttribute("ParticleNumber", null)]
    public int ParticleNumber
    {
        get
        {
            return this.particleNumber;
        }
        set
        {
            this.particleNumber = value;
            this.buildMesh();
        }
    }

    [BtmEditorLiveTweakDataAttribute("ScreenSize", null)]
    public Vector2 ScreenSize
    {
        // The size is derived from the bounds. The setter recenters the bounds on the origin: size
        // (20,10) gives (-10,-5,10,5), which is used by the next buildMesh.
        get
        {
            this.m_screenSize.x = this.m_particleBounds.z - this.m_particleBounds.x;
            this.m_screenSize.y = this.m_particleBounds.w - this.m_particleBounds.y;
            return this.m_screenSize;
        }
        set
        {
            this.m_screenSize = value;
            this.m_particleBounds.x = -this.m_screenSize.x * 0.5f;
            this.m_particleBounds.y = -this.m_screenSize.y * 0.5f;
            this.m_particleBounds.z = this.m_screenSize.x * 0.5f;
            this.m_particleBounds.w = this.m_screenSize.y * 0.5f;
        }
    }

    [BtmEditorLiveTweakDataAttribute("Bounds", null)]
    public Vector4 ParticleBounds
    {
        get
        {
            return this.m_particleBounds;
        }
        set
        {
            // Also updates the live rectangle, so wrapping uses the new bounds at once while
            // particles keep their current positions.
            this.m_particleBounds = value;
            this.bounds.min.x = this.m_particleBounds.x;
            this.bounds.min.y = this.m_particleBounds.y;
            this.bounds.max.x = this.m_particleBounds.z;
            this.bounds.max.y = this.m_particleBounds.w;
        }
    }

    /// <summary>
    /// Radius and velocity limits are read only in Particle.init, so changes show after a rebuild.
    /// </summary>
    [BtmEditorLiveTweakDataAttribute("MinRadius", null)]
    public float MinRadius
    {
        get
        {
            return this.minRadius;
        }
        set
        {
            this.minRadius = value;
        }
    }

    [BtmEditorLiveTweakDataAttribute("MaxRadius", null)]
    public float MaxRadius
    {
        get
        {
            return this.maxRadius;
        }
        set
        {
            this.maxRadius = value;
        }
    }

    [BtmEditorLiveTweakDataAttribute("MinVelocity", null)]
    public Vector2 MinVelocity
    {
        get
        {
            return this.minVelocity;
        }
        set
        {
            this.minVelocity = value;
        }
    }

    [BtmEditorLiveTweakDataAttribute("MaxVelocity", null)]
    public Vector2 MaxVelocity
    {
        get
        {
            return this.maxVelocity;
        }
        set
        {
            this.maxVelocity = value;
        }
    }

    [BtmEditorLiveTweakDataAttribute("GeneralSpeedMoveFactor", null)]
    public float GeneralSpeedMoveFactor
    {
        get
        {
            return this.speedMoveFactor;
        }
        set
        {
            this.speedMoveFactor = value;
        }
    }

    [BtmEditorLiveTweakDataAttribute("GeneralSpeedScaleFactor", null)]
    public float GeneralSpeedScaleFactor
    {
        get
        {
            return this.speedScaleFactor;
        }
        set
        {
            this.speedScaleFactor = value;
        }
    }

    [BtmEditorLiveTweakDataAttribute("MinMaxScaleFactor", null)]
    public Vector2 MinMaxScaleFactor
    {
        get
        {
            return this.minMaxScaleFactor;
        }
        set
        {
            this.minMaxScaleFactor = value;
        }
    }

    /// <summary>
    /// A write-only trigger: assigning any value rebuilds the mesh, and reading it always returns
    /// false.
    /// </summary>
    [BtmEditorLiveTweakDataAttribute("Rebuild", null)]
    public bool Rebuild
    {
        get
        {
            return false;
        }
        set
        {
            this.buildMesh();
        }
    }

    private void OnEnable()
    {
        // The mesh is created once, kept out of saved scenes by HideAndDontSave, and reused across
        // enables. Every enable rerolls all particles.
        if (!this.mesh)
        {
            this.mesh = new Mesh();
            this.mesh.hideFlags = HideFlags.HideAndDontSave;
        }
        this.meshFilter.sharedMesh = this.mesh;
        this.buildMesh();
    }

    private void buildMesh()
    {
        for (int i = 0; i < this.randomizerTime.Length; i++)
        {
            // Integer start phases from 0 to 99 keep the ten pulses out of step.
            this.randomizerTime[i] = UnityEngine.Random.Range(0, 100);
        }
        this.meshFilter.sharedMesh = this.mesh;
        this.bounds = new BtmParticleEmitter.ParticleBound();
        this.bounds.min = new Vector2(this.ParticleBounds.x, this.ParticleBounds.y);
        this.bounds.max = new Vector2(this.ParticleBounds.z, this.ParticleBounds.w);
        this.vertices = new Vector3[this.particleNumber * 4];
        this.uvs = new Vector2[this.particleNumber * 4];
        this.colors = new Color[this.particleNumber * 4];
        // Particle j uses triangles (4j, 4j+2, 4j+1) and (4j, 4j+3, 4j+2).
        this.triangles = new int[this.particleNumber * 2 * 3];
        for (int j = 0; j < this.particleNumber; j++)
        {
            this.triangles[j * 6] = j * 4;
            this.triangles[j * 6 + 1] = j * 4 + 2;
            this.triangles[j * 6 + 2] = j * 4 + 1;
            this.triangles[j * 6 + 3] = j * 4;
            this.triangles[j * 6 + 4] = j * 4 + 3;
            this.triangles[j * 6 + 5] = j * 4 + 2;
        }
        this.particles = new BtmParticleEmitter.Particle[this.particleNumber];
        for (int k = 0; k < this.particleNumber; k++)
        {
            this.particles[k] = new BtmParticleEmitter.Particle();
            this.particles[k].init(k, this);
        }
        // Vertices are assigned before triangles so the mesh holds every index the triangles
        // reference.
        this.mesh.vertices = this.vertices;
        this.mesh.uv = this.uvs;
        this.mesh.triangles = this.triangles;
        this.mesh.RecalculateNormals();
    }

    private void OnBecameVisible()
    {
        // Setting enabled back to true runs OnEnable again, which rebuilds and rerolls the field.
        base.enabled = true;
    }

    private void OnBecameInvisible()
    {
        // Off-camera the component is disabled, so Update stops moving particles.
        base.enabled = false;
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        float moveDt = dt * this.speedMoveFactor;
        float scaleDt = dt * this.speedScaleFactor;
        // Each phase advances by the scaled delta time. The factor lerps across MinMaxScaleFactor
        // by sin mapped to 0..1, so (0.5,1.5) with sin 0 gives 1.0.
        for (int i = 0; i < this.randomizerTime.Length; i++)
        {
            this.randomizerTime[i] += scaleDt;
            this.randomizerValue[i] = Mathf.Lerp(this.MinMaxScaleFactor.x, this.MinMaxScaleFactor.y, Mathf.Sin(this.randomizerTime[i]) * 0.5f + 0.5f);
        }
        if (this.particles != null)
        {
            for (int j = 0; j < this.particleNumber; j++)
            {
                if (this.particles[j] != null)
                {
                    this.particles[j].Update(moveDt);
                }
            }
            // Only vertices are uploaded each frame, while UVs and triangles keep their build-time
            // values.
            this.mesh.vertices = this.vertices;
        }
    }

    /// <summary>
    /// Returns the current pool entry and advances the index modulo ten.
    /// </summary>
    private float nextRandomValue()
    {
        this.resRandomizerValue = this.randomizerValue[this.randomizerId];
        this.randomizerId = (this.randomizerId + 1) % this.randomizerValue.Length;
        return this.resRandomizerValue;
    }
}
