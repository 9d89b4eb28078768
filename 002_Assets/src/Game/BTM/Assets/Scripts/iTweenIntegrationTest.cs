/*
 * Replays a scale tween whenever a live-tweaked property is set, and starts looping scale and move
 * tweens on the up arrow.
 */
using UnityEngine;
using System.Collections;

public class iTweenIntegrationTest : MonoBehaviour
{
    protected bool m_bDo = false;
    public float _Scale = 1.5f;
    public iTween.EaseType _EaseType = iTween.EaseType.linear;
    public float _Speed = 1f;

    [BtmEditorLiveTweakData("Speed")]
    public float Speed { get { return _Speed; } set { _Speed = value; m_bDo = true; } }

    [BtmEditorLiveTweakData("Scale")]
    public float Scale { get { return _Scale; } set { _Scale = value; m_bDo = true; } }

    [BtmEditorLiveTweakData("EaseType")]
    public iTween.EaseType EaseType { get { return _EaseType; } set { _EaseType = value; m_bDo = true; } }

    /// <summary>
    /// Works as a button: reading it always gives false, and any write only requests a replay.
    /// </summary>
    [BtmEditorLiveTweakData("DoTween")]
    public bool Do { get { return false; } set { m_bDo = true; } }

	void Start ()
    {
	
	}
	
	void Update ()
    {
        if (m_bDo)
        {
            m_bDo = false;
            // Scale is reset to one first because ScaleFrom animates from the given scale back to
            // the current one. The time value is the tween's duration, so a larger Speed plays
            // more slowly.
            gameObject.transform.localScale = Vector3.one;
            iTween.ScaleFrom(gameObject, new Hashtable() {
            {"scale", new Vector3(_Scale, _Scale, _Scale)},
            {"easetype", _EaseType},
            {"time", _Speed}});
        }

        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            iTween.ScaleFrom(gameObject, new Hashtable() {
            {"scale", new Vector3(_Scale * 5, _Scale, _Scale)},
            {"easetype", _EaseType},
            {"time", _Speed},
            {"looptype", iTween.LoopType.pingPong}});

            iTween.MoveFrom(gameObject, new Hashtable() {
            {"position", new Vector3(5, 5, 5)},
            {"easetype", _EaseType},
            {"time", _Speed},
            {"looptype", iTween.LoopType.loop}});
        }
	}
}
