/*
 * Plays a cutscene of shots in order as soon as the component starts, then unloads its scene.
 * playSequence starts the optional music and looping effect, deactivates every shot, then
 * activates and plays each in turn. A one-frame-late coroutine deactivates each previous shot.
 * Each shot plays its clips and drives the shared fader for optional fades. finish runs at the end
 * or through interrupt. It stops the effect loop, calls onSequenceFinished and unloads the loaded
 * scene.
 */
using System.Collections;
using UnityEngine;

public class Cinematic : BaseMonoBehaviour
{
	// ==========
	// PROPERTIES
	// ==========

	public bool isPlaying { get; private set; }
	public float startTime { get; private set; }
	public float totalDuration { get; private set; }

	// ======
	// CLASSES
	// ======

	[System.Serializable]
	public class Shot
	{
		[System.Serializable]
		public class Fade
		{
			public float duration;
			public Color color = Color.black;
		}

		public AnimationGroup clips;
		public Fade fadeIn;
		public Fade fadeOut;

		/// <summary>
		/// A shot's object is the one holding the Animation of its first clip node, so clips needs
		/// at least one node.
		/// </summary>
		private GameObject gameObject { get {return clips.nodes[0].animation.gameObject;}}
		public void init()
		{
			setActive(false);
			this.gameObject.transform.positionY(0);
		}

		public void setActive(bool _active)
		{
			gameObject.SetActive(_active);
		}

		public IEnumerator play(MenuSprite _fader)
		{
			clips.play();
			// The fader starts transparent; with a fade-in, it takes that color and runs its
			// fadeOut over the duration.
			_fader.color.a = 0;

			if (fadeIn.duration > 0)
			{
				_fader.color = fadeIn.color;
				_fader.fadeOut(fadeIn.duration);
			}

			if (fadeOut.duration > 0)
			{
				// The fade-out starts its duration before the clips end; e.g. 5 s clips with a 1 s
				// fade wait 4 s, then 1 s, so the shot still lasts 5 s.
				yield return new WaitForSeconds(clips.length - fadeOut.duration);
				_fader.color = fadeOut.color;
				_fader.fadeIn(fadeOut.duration);
				yield return new WaitForSeconds(fadeOut.duration);
			}
			else
			{
				yield return new WaitForSeconds(clips.length);
			}
		}
	}

	// ======
	// EDITOR FIELDS
	// ======

	public LoadableSceneRoot sceneRoot;
	public AudioNodes musicTrack;
	public FeedbackLoop fxTrack;
	private FeedbackManager.LoopInstance fxHandle = null;
	public Shot[] shots;
	public MenuSprite fader;

	// ======
	// METHODS
	// ======

	protected void Start()
	{
		initTime();
		StartCoroutine(playSequence());
	}

	private IEnumerator playSequence()
	{
		isPlaying = true;

		onSequenceStarted();

		if(musicTrack)
			Manager.audio.MusicPlayer.PlayTrack(musicTrack); //can't be done by the feedback system atm.

		if(fxTrack)
			fxHandle = Manager.feedback.play(fxTrack);

		// ensure all shots are deactivated
		foreach (Shot shot in shots)
		{
			shot.init();
		}

		for (int i = 0 ; i < shots.Length ; ++i)
		{
			if (i > 0)
				StartCoroutine(delayDeactivation(shots[i-1]));
			Shot shot = shots[i];
			shot.setActive(true);
			yield return StartCoroutine(shot.play(fader));
		}

		finish();
	}

	private void finish()
	{
		isPlaying = false;

		if (fxHandle != null)
			Manager.feedback.stop(ref fxHandle);

		onSequenceFinished();
		sceneRoot.loadedScene.unload();
	}

	public void interrupt()
	{
		if (isPlaying)
		{
			// Stopping all coroutines also cancels any pending delayed deactivation of the
			// previous shot.
			StopAllCoroutines();
			finish();
		}
	}

	IEnumerator delayDeactivation(Shot _shot)
	{
		// we delay deactivation to allow the animator to deactivate the previous shot
		// and avoid being deactivated for one frame in the middle of the animation
		yield return null;
		_shot.setActive(false);
	}

	private void initTime()
	{
		startTime = Time.time;
		totalDuration = 0;
		foreach (Shot shot in shots)
		{
			// A plain sum of shot group lengths; fades add nothing since they fit inside each
			// shot's length.
			totalDuration += shot.clips.length;
		}
	}

	protected virtual void onSequenceStarted()
	{
		Debug.Log ("onSequenceStarted " + this.name);
	}

	protected virtual void onSequenceFinished()
	{
		Debug.Log ("onSequenceFinished " + this.name);
	}
}
