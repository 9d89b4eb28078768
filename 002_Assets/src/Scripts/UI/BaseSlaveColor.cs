/*
 * Carries an editor color that is multiplied with the nearest ancestor MasterColor's combined
 * color, forming a chain up the hierarchy, and animates either the alpha or the whole color over
 * time with coroutines. Subclasses override updateColor to push the result onto their renderers.
 * The parent link is found in Awake and looked up again when an ancestor changes.
 */
using UnityEngine;
using System.Collections;

public abstract class BaseSlaveColor : BaseMonoBehaviour {
	//for editor
	[ColorAlpha] public Color color = Color.white;

	/**
	 * derived from the hierarchy
	 */
	private BaseSlaveColor parent;

	/** 
	 * search for nearest parent master color
	 */
	protected virtual void findParentColor() {
		parent = getComponentInAncestors<MasterColor>();
	}

	protected static void setParentColor(BaseSlaveColor _child, BaseSlaveColor _parent) {
		_child.parent = _parent;
	}

	/**
	 * combine with parent
	 */
	public Color combinedColor {
		get {
			// Multiplies component by component up the chain: a parent alpha of 0.5 times an own
			// alpha of 0.8 gives 0.4. With no parent it is just the own color.
			return parent ? parent.combinedColor * color : color;
		}
	}

	//--------------------------------------------------------------
	//-- EVENTS
	//--------------------------------------------------------------

	protected virtual void Awake() {
		findParentColor();
	}

	protected void onAncestorChanged() {
		findParentColor();
	}

	//--------------------------------------------------------------
	//-- API
	//--------------------------------------------------------------

	public void fadeIn(float _duration, float _toAlpha = 1) {
		fade(_duration, 0, _toAlpha);
	}

	public void fadeOut(float _duration, float _fromAlpha = 1) {
		fade(_duration, _fromAlpha, 0);
	}

	public void fade(float _duration, float _fromAlpha, float _toAlpha) {
		// Stops every coroutine on this component, so a new fade replaces any fade that is still
		// running.
		StopAllCoroutines();
		StartCoroutine(fadeCoroutine(_duration, _fromAlpha, _toAlpha));
	}

	private IEnumerator fadeCoroutine(float _duration, float _fromAlpha, float _toAlpha) {
		color.a = _fromAlpha;
		updateColor();

		// t adds up frame times, and the exact target is set after the loop. With a zero duration
		// the loop never runs and the target is set at once.
		float oneOverDuration = 1f / _duration;
		for (float t = 0; t < _duration; t += Time.deltaTime) {
			color.a = Mathf.Lerp(_fromAlpha, _toAlpha, t * oneOverDuration);
			yield return null;
		}

		color.a = _toAlpha;
	}

	public void fade(float _duration, Color _fromColor, Color _toColor) {
		StopAllCoroutines();
		StartCoroutine(fadeCoroutine(_duration, _fromColor, _toColor));
	}

	private IEnumerator fadeCoroutine(float _duration, Color _fromColor, Color _toColor) {
		color = _fromColor;
		updateColor();

		float oneOverDuration = 1f / _duration;
		for (float t = 0; t < _duration; t += Time.deltaTime) {
			color = Color.Lerp(_fromColor, _toColor, t * oneOverDuration);
			yield return null;
		}

		color = _toColor;
	}

	protected virtual void updateColor() {}
}
