/*
 * Shows a particle-and-sprite shield attached to an actor and turned toward one of four
 * directions, then tears it down. Show parents TransformLink to the actor, rotates it for the
 * direction, restarts the particles and starts or resumes a looping scale pulse on the sprite.
 * Stop detaches and hides the shield at once. Unless forced, the object stays active until Update
 * finds no live particles; only then does _realStop deactivate it, clear the followed actor and
 * invoke the callback.
 */
using UnityEngine;
using System.Collections;

public class RejectCanonShield : MonoBehaviour
{
	public ParticleSystem ParticleEmitter;
	public tk2dSprite ShieldSprite;
	public Transform TransformLink;
    public delegate void OnShieldDoneCallback(RejectCanonShield _shield);

	private static Vector3 LocalPos = new Vector3(0, 0, -15);

	private OnShieldDoneCallback doneCallback;
	private bool bStopRequired = false;
	private iTween m_scaleTween;
	private ActorBase followingActor;
	
	public ActorBase FollowingActor
	{
		get { return followingActor; }
	}

	public void Show(ActorBase _actor, eDirection _direction)
	{
		followingActor = _actor;

		Vector3 normal = Vector3.zero;

		switch (_direction)
		{
			// Rotation is about z: East 0, North 90, West 180, South -90. Any other value keeps
			// zero.
			case eDirection.North :	normal.z = 90f; break;
			case eDirection.South :	normal.z = -90; break;
			case eDirection.East :	normal.z = 0; break;
			case eDirection.West :	normal.z = 180; break;
		}

		TransformLink.parent = _actor.transform;
		TransformLink.localEulerAngles = normal;
		TransformLink.localPosition = LocalPos;
		ShieldSprite.Visible = true;
		
		gameObject.SetActive(true);
		
		ParticleEmitter.enableEmission = true;
		ParticleEmitter.Play();
      	ParticleEmitter.Simulate(0f);
      	ParticleEmitter.Play();

        ShieldSprite.transform.localScale = Vector3.one;
        // The tween is created once, pulsing the sprite between scale 1 and 1.2, and later calls
        // only re-enable it. Stop disables m_scaleTween, so Show must have run first.
        if (m_scaleTween == null)
        {
            GameObject go = ShieldSprite.gameObject;
            Hashtable hastable = new Hashtable();
            hastable.Add("easetype", iTween.EaseType.easeInOutSine);
            hastable.Add("looptype", iTween.LoopType.pingPong);
            hastable.Add("speed", 1f);
            hastable.Add("x", 1.2f);
            hastable.Add("y", 1.2f);
            iTween.ScaleTo(go, hastable);
            m_scaleTween = iTween.LastTweenLaunched;            
        }
        m_scaleTween.enabled = true;
	}

	public void Stop(OnShieldDoneCallback _doneCallback, bool _bForce = false)
	{
        doneCallback = _doneCallback;
		TransformLink.parent = null;
		ShieldSprite.Visible = false;
        m_scaleTween.enabled = false;
		ParticleEmitter.enableEmission = false;
		if(_bForce)
		{
			_realStop();
		}
		else
			bStopRequired = true;
	}

	protected void _realStop()
	{
		gameObject.SetActive(false);
		ParticleEmitter.Stop();
		bStopRequired = false;
		followingActor = null;
        if (doneCallback != null)
		    doneCallback(this);
	}
	
	private void Update()
	{
		// Polling ends the deferred stop once the already emitted particles have died out.
		if(bStopRequired && ParticleEmitter.particleCount <= 0)
		{	
			_realStop();
		}
	}
}
