/*
 * Pools and plays Unity particle effects of two kinds, one-shot and looping, keyed by their asset
 * objects. The play overloads pop an idle instance from that asset's stack or instantiate a new
 * ParticleSystem, start it, and add it to a playing list. Each LateUpdate then scans both playing
 * lists and moves every system that is no longer playing back onto its asset's stack for reuse.
 * Callers steer loops only through the LoopInstance handle and the manager's stop, pause and
 * unpause methods, while level events are hooked only while the component is enabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ParticleManager : MonoBehaviour
{
    /// <summary>
    /// Scratch list that is filled and emptied within one _updateOneshotPool call, so finished
    /// one-shots can be removed from the playing list after the index scan ends.
    /// </summary>
    List<OneshotInstance> toPoolOneshot = new List<OneshotInstance>(10);
    List<OneshotInstance> playingParticlesOneshot = new List<OneshotInstance>(10);
    /// <summary>
    /// Idle one-shot instances per asset; a stack is created only the first time an instance of
    /// that asset finishes.
    /// </summary>
    Dictionary<ParticleOneshot, Stack<OneshotInstance>> particlesOneshotPools = new Dictionary<ParticleOneshot, Stack<OneshotInstance>>(10);
    public class OneshotInstance
    {
        public ParticleOneshot asset;
        public ParticleSystem particle;
        /// <summary>
        /// Write-only; does nothing when the particle reference is null or its Unity object has
        /// been destroyed.
        /// </summary>
        public int Layer { set { if (particle) particle.gameObject.layer = value; } }
    }

    List<LoopInstanceInternal> toPoolLoop = new List<LoopInstanceInternal>(10);
    List<LoopInstanceInternal> playingLoops = new List<LoopInstanceInternal>();
    Dictionary<ParticleLoop, Stack<LoopInstanceInternal>> particlesLoopPools = new Dictionary<ParticleLoop, Stack<LoopInstanceInternal>>(10);

    /// <summary>
    /// Handle given to callers of the loop play overload: it exposes transform setters and a
    /// restart, while start, pause and stop stay in the private subclass so they run through the
    /// manager.
    /// </summary>
    public abstract class LoopInstance
    {
        protected ParticleLoop m_asset;
        protected ParticleSystem m_particle;

        public ParticleSystem ParticleSystem
        {
            get { return this.m_particle; }
        }

        public ParticleLoop asset
        {
            get { return m_asset; }
            set { m_asset = value; }
        }
        public Vector3 localPosition { set { m_particle.transform.localPosition = value; } }
        public Vector3 position { set { m_particle.transform.position = value; } }
        public Vector3 localRotation { set { m_particle.transform.localEulerAngles = value; } }
        public Quaternion rotation { set { m_particle.transform.rotation = value; } }
        public Vector3 scale { set { m_particle.transform.localScale = value; } }
        /// <summary>
        /// Clear removes live particles first, so the restart begins from an empty system;
        /// Simulate(0f) optionally resets the simulation to time zero before Play.
        /// </summary>
        public void ForceRestart(bool _bForceSimulateFrameZero = false)
        {
            ParticleSystem.Clear();
            if (_bForceSimulateFrameZero)
            {
                ParticleSystem.Simulate(0f);
            }
            ParticleSystem.Play();
        }
    }

    private class LoopInstanceInternal : LoopInstance
    {
        public ParticleSystem particle
        {
            get { return m_particle; }
            protected set { m_particle = value; }
        }
        
        /// <summary>
        /// Keeps its ParticleSystem across pool cycles: the first start instantiates it and later
        /// starts only move it. Nothing happens when the asset has no particleSystem.
        /// </summary>
        public void start(Vector3 _position, Quaternion _rotation, int _layer)
        {
            if (asset.particleSystem)
            {      
                // Post-multiplying by LookRotation(up) turns the prefab so its forward axis lies
                // along the up axis of the caller's rotation.
                _rotation = _rotation*Quaternion.LookRotation(Vector3.up);

                if (particle == null)
                {
                    particle = (ParticleSystem)Instantiate(asset.particleSystem, _position, _rotation);
                }
                else
                {
                    particle.transform.position = _position;
                    particle.transform.rotation = _rotation;
                }                
                particle.gameObject.layer = _layer;
                particle.enableEmission = true;
                // Simulate(0f) before Play restarts a reused system from its beginning instead of
                // resuming an old state.
                particle.Simulate(0f);
                particle.Play();
            }
        }

  

        public void pause()
        {
            if (particle && !particle.isPaused)
            {
                particle.Pause();
            }
        }

        public void unpause()
        {
            if (particle && particle.isPaused)
            {
                particle.Play();
            }
        }

        public void stop()
        {
            ParticleSystem part = particle;
            if (part)
            {
                part.Stop();
            }
        }

        public void stopImmediate()
        {
            Destroy(particle.gameObject);
        }

        
    }

 

    /// <summary>
    /// Publishes this component through Manager.particle each time it is enabled, then subscribes
    /// to level events; OnDisable only unsubscribes.
    /// </summary>
    void OnEnable()
    {
        Manager.particle = this;
        registerCallbacks();
    }

    void OnDisable()
    {
        unregisterCallbacks();
    }
    void registerCallbacks()
    {
        BtmMain.onLevelLoaded += onLevelLoaded;
        BtmMain.onLevelUnloaded += onLevelUnloaded;
    }
    void unregisterCallbacks()
    {
        BtmMain.onLevelLoaded -= onLevelLoaded;
        BtmMain.onLevelUnloaded -= onLevelUnloaded;
    }

    void onLevelLoaded()
    {
        clearInstances();
    }
    void onLevelUnloaded()
    {
        clearInstances();
    }

    private void clearInstances()
    {
    }

    /// <summary>
    /// Returns null when the asset has no particleSystem; otherwise the returned instance stays in
    /// playingParticlesOneshot until LateUpdate sees it stopped.
    /// </summary>
    public OneshotInstance play(ParticleOneshot _oneshot, Vector3 _position, Quaternion _rotation, int _layer)
    {
        OneshotInstance instance = null;
        if (_oneshot.particleSystem)
        {
            ParticleSystem part = null;
            Stack<OneshotInstance> poolInstances;
            // TryGetValue is false for an asset that has never finished an instance, because pools
            // are only created in _updateOneshotPool.
            if(particlesOneshotPools.TryGetValue(_oneshot, out poolInstances) && poolInstances.Count > 0)
            {
                instance = poolInstances.Pop();
                part = instance.particle;
                Transform tr = part.gameObject.transform;
                tr.position = _position;
                tr.rotation = _rotation;
            }

            // Also reached when a popped instance's particle was destroyed: it compares equal to
            // null, so the stale instance is dropped and a fresh one is instantiated.
            if (part == null)
            {
                part = (ParticleSystem)Instantiate(_oneshot.particleSystem, _position, _rotation);
                instance = new OneshotInstance();
                instance.asset = _oneshot;
                instance.particle = part;
            }
            instance.Layer = _layer;
            // Turning off looping guarantees the system eventually stops, which is what lets
            // _updateOneshotPool return it to the pool.
            part.playOnAwake = false;
            part.loop = false;
            part.Play();
            playingParticlesOneshot.Add(instance);
        }
        return instance;
    }


    /// <summary>
    /// Always returns an instance and tracks it as playing, whether it was popped from the pool or
    /// newly created.
    /// </summary>
    public LoopInstance play(ParticleLoop _loop, Vector3 _position, Quaternion _rotation, int _layer)
    {
        LoopInstanceInternal instance = null;
        Stack<LoopInstanceInternal> poolInstances;
        if (particlesLoopPools.TryGetValue(_loop, out poolInstances) && poolInstances.Count > 0)
        {
            instance = poolInstances.Pop();
        }
        if (instance == null)
        {
            instance = new LoopInstanceInternal();
        }
            
        instance.asset = _loop;
        instance.start(_position, _rotation, _layer);

        playingLoops.Add(instance);         
        return instance;
    }

    /// <summary>
    /// Only stops emission; the instance remains in playingLoops and is pooled by _updateLoopPool
    /// once its system reports not playing. The caller's reference is nulled so the stopped handle
    /// is not reused. The cast expects a handle returned by play.
    /// </summary>
    public void stop(ref LoopInstance _loop)
    {
        LoopInstanceInternal inst = (LoopInstanceInternal)_loop;
        inst.stop();
        _loop = null;
    }

    public void pause(ref LoopInstance _loop)
    {
        LoopInstanceInternal inst = (LoopInstanceInternal)_loop;
        inst.pause();        
    }

    public void unpause(ref LoopInstance _loop)
    {        
        LoopInstanceInternal inst = (LoopInstanceInternal)_loop;
        inst.unpause();
    }

    /// <summary>
    /// Stopped instances are removed from playingLoops here, so they are not returned to the pool;
    /// i-- keeps the index on the element that shifted into slot i.
    /// </summary>
    public void stopAll(ParticleLoop _loop)
    {
        for (int i = 0; i < playingLoops.Count; i++)
        {
            LoopInstanceInternal inst = playingLoops[i];
            if (inst.asset == _loop)
            {
                inst.stop();
                playingLoops.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Destroys every tracked loop's GameObject and forgets all of them; pooled loops are
    /// untouched.
    /// </summary>
    public void stopAllImmediate()
    {
        for (int i = 0; i < playingLoops.Count;i++)
        {
            LoopInstanceInternal inst = playingLoops[i];           
            inst.stopImmediate();
        }
        playingLoops.Clear();
    }

    public int countInstances(ParticleLoop _loop)
    {
        return playingLoops.Count(ins => ins.asset == _loop);
    }

    public System.Collections.Generic.IEnumerable<LoopInstance> getInstances(ParticleLoop _loop)
    {
        var res = playingLoops.Where(ins => ins.asset == _loop);
        return res.Cast<LoopInstance>();
    }

 
    /// <summary>
    /// Runs after all Update calls, so systems that stopped during this frame are reclaimed before
    /// the next play.
    /// </summary>
    public void LateUpdate()
    {
        _updateOneshotPool();
        _updateLoopPool();
    }

    protected void _updateLoopPool()
    {
        if(playingLoops.Count > 0 )
        {
            for (int i = 0; i < playingLoops.Count; i++ )
            {
                LoopInstanceInternal part = playingLoops[i];

                // Paused loops also report not playing, so the isPaused check keeps them tracked
                // instead of pooling them mid-pause.
                if (!part.ParticleSystem.particleSystem.isPlaying &&
                    !part.ParticleSystem.particleSystem.isPaused)
                {
                    toPoolLoop.Add(part);
                }
            }
            // Removal is done in a second pass because removing from playingLoops inside the index
            // loop above would skip the element after each removal.
            if(toPoolLoop.Count > 0)
            {
                for (int i = 0; i < toPoolLoop.Count; ++i)
                {
                    LoopInstanceInternal inst = toPoolLoop[i];                   
                    playingLoops.Remove(inst);
                    Stack<LoopInstanceInternal> poolInstances;
                    if (particlesLoopPools.TryGetValue(inst.asset, out poolInstances))
                    {
                        poolInstances.Push(inst);
                    }
                    else
                    {
                        poolInstances = new Stack<LoopInstanceInternal>(10);
                        poolInstances.Push(inst);
                        particlesLoopPools.Add(inst.asset, poolInstances);
                    }
                }
                toPoolLoop.Clear();
            }
        }
    }


    protected void _updateOneshotPool()
    {
        if (playingParticlesOneshot.Count > 0)
        {
            for (int i = 0; i < playingParticlesOneshot.Count; i++)
            {
                OneshotInstance inst = playingParticlesOneshot[i];
                ParticleSystem part = inst.particle;
                // Finished one-shots are reused by asset: an instance pooled here is popped by the
                // next play call for the same ParticleOneshot.
                if (!part.isPlaying)
                {
                    toPoolOneshot.Add(inst);
                }
            }
            if (toPoolOneshot.Count > 0)
            {
                for (int i = 0; i < toPoolOneshot.Count; ++i)
                {
                    OneshotInstance inst = toPoolOneshot[i];
                    playingParticlesOneshot.Remove(inst);
                    Stack<OneshotInstance> poolInstances;

                    if (particlesOneshotPools.TryGetValue(inst.asset, out poolInstances))
                    {
                        poolInstances.Push(inst);
                    }
                    else
                    {
                        poolInstances = new Stack<OneshotInstance>(10);
                        poolInstances.Push(inst);
                        particlesOneshotPools.Add(inst.asset,poolInstances);
                    }          
                }
                toPoolOneshot.Clear();
            }
        }
    }

  

}
