/*
 * Turns a psychobot's animation cues into feedback and holds its animation setup. Feedback plays a
 * one-shot bank entry at the bridge's own position, owned by the actor. FeedbackStart plays a
 * looping entry with no owner, and FeedbackStop halts a loop by its bank entry. Every lookup goes
 * through FeedbackBank.psy. SendAnimationEvent passes events to whatever is subscribed to
 * onAnimationEvent. PsychobotAnimationPlayer holds the robot's bones and animation nodes, plus a
 * debug GUI helper for driving an UberNode.
 */
using UnityEngine;
using System;

public class PsychobotAnimationBridge : BaseAnimationBridge
{
    /// <summary>
    /// The values are out of order and skip 7 and 15 to 21, which Loop uses, so no number appears
    /// in both enums.
    /// </summary>
    enum Oneshot
    {
        spitBlock = 0,
        sucked = 1,
        suckConfirm = 6,
        suck = 13,
        breakPathByBeam = 2,
        breakPath = 3,
        spitBlockCanon = 4,
        grabBlockCanon = 5,
        nope = 8,
        choked = 9,
        exclamation = 10,
        electrified = 11,
        laserTouch = 22,
        interrogation = 12,
        blowEmpty = 14,
        breakPathSoftShake = 23,
        breakPathSlime = 24,
        breakPathDoor = 25,
        shieldShow = 26,
    }

    enum Loop
    {
        prepareMoveLoop = 7,
        move = 15,
        flyAir = 16,
        flyWater = 17,
        flySlime = 18,
        suckBlock = 19,
        snooze = 20,
        rejectDirection = 21,
    }

    /// <summary>
    /// May be null for one-shots, which then get a null screen; FeedbackStart reads it without a
    /// check.
    /// </summary>
    public ActorBase m_actor;
    public Action<PsychobotAnimationEvent> onAnimationEvent;

    public PsychobotFeedbackBank bank { get { return FeedbackBank.psy; } }

    protected void SendAnimationEvent(PsychobotAnimationEvent _event)
    {
        // Does nothing when no handler is attached.
        if (onAnimationEvent != null)
            onAnimationEvent(_event);
    }

    void Feedback(Oneshot _oneshot)
    {
        var screen = m_actor ? m_actor.getScreen() : null;
        // Position comes from this bridge's transform, not the actor's.
        Vector3 pos = transform.position;

        switch (_oneshot)
        {
            case Oneshot.spitBlock:          Manager.feedback.play(bank.spitBlock, screen, pos, m_actor); break;
            case Oneshot.sucked:             Manager.feedback.play(bank.sucked, screen, pos, m_actor); break;
            case Oneshot.suckConfirm:        Manager.feedback.play(bank.suckConfirm, screen, pos, m_actor); break;
            case Oneshot.suck:               Manager.feedback.play(bank.suck, screen, pos, m_actor); break;
            case Oneshot.breakPathByBeam:    Manager.feedback.play(bank.breakPathByBeam, screen, pos, m_actor); break;
            case Oneshot.breakPath:          Manager.feedback.play(bank.breakPath, screen, pos, m_actor); break;
            case Oneshot.spitBlockCanon:     Manager.feedback.play(bank.spitBlockCanon, screen, pos, m_actor); break;
            case Oneshot.grabBlockCanon:     Manager.feedback.play(bank.grabBlockCanon, screen, pos, m_actor); break;
            case Oneshot.nope:               Manager.feedback.play(bank.nope, screen, pos, m_actor); break;
            case Oneshot.choked:             Manager.feedback.play(bank.choked, screen, pos, m_actor); break;
            case Oneshot.exclamation:        Manager.feedback.play(bank.exclamation, screen, pos, m_actor); break;
            case Oneshot.electrified:        Manager.feedback.play(bank.electrified, screen, pos, m_actor); break;
            case Oneshot.laserTouch:         Manager.feedback.play(bank.laserTouch, screen, pos, m_actor); break;
            case Oneshot.interrogation:      Manager.feedback.play(bank.interrogation, screen, pos, m_actor); break;
            case Oneshot.blowEmpty:          Manager.feedback.play(bank.blowEmpty, screen, pos, m_actor); break;
            case Oneshot.breakPathSoftShake: Manager.feedback.play(bank.breakPathSoftShake, screen, pos, m_actor); break;
            case Oneshot.breakPathSlime:     Manager.feedback.play(bank.breakPathSlime, screen, pos, m_actor); break;
            case Oneshot.breakPathDoor:      Manager.feedback.play(bank.breakPathDoor, screen, pos, m_actor); break;
            case Oneshot.shieldShow:         Manager.feedback.play(bank.shieldShow, screen, pos, m_actor); break;
            // Any value not listed, such as a cast integer, throws ArgumentOutOfRangeException.
            default:
                throw new ArgumentOutOfRangeException("_oneshot");
        }
    }

    void FeedbackStart(Loop _loop)
    {
        // Loops pass a null owner, unlike one-shots, so each start needs a matching FeedbackStop.
        var screen = m_actor.getScreen();
        Vector3 pos = transform.position;

        switch (_loop)
        {
            case Loop.prepareMoveLoop: Manager.feedback.play(bank.prepareMoveLoop, screen, pos, null); break;
            case Loop.move:            Manager.feedback.play(bank.move, screen, pos, null); break;
            case Loop.flyAir:          Manager.feedback.play(bank.flyAir, screen, pos, null); break;
            case Loop.flyWater:        Manager.feedback.play(bank.flyWater, screen, pos, null); break;
            case Loop.flySlime:        Manager.feedback.play(bank.flySlime, screen, pos, null); break;
            case Loop.suckBlock:       Manager.feedback.play(bank.suckBlock, screen, pos, null); break;
            case Loop.snooze:          Manager.feedback.play(bank.snooze, screen, pos, null); break;
            case Loop.rejectDirection: Manager.feedback.play(bank.rejectDirection, screen, pos, null); break;
            default:
                throw new ArgumentOutOfRangeException("_loop");
        }
    }

    void FeedbackStop(Loop _loop)
    {
        // Stops through stopAll with only the bank entry, so no screen, position or actor is
        // needed.
        switch (_loop)
        {
            case Loop.prepareMoveLoop: Manager.feedback.stopAll(bank.prepareMoveLoop); break;
            case Loop.move:            Manager.feedback.stopAll(bank.move); break;
            case Loop.flyAir:          Manager.feedback.stopAll(bank.flyAir); break;
            case Loop.flyWater:        Manager.feedback.stopAll(bank.flyWater); break;
            case Loop.flySlime:        Manager.feedback.stopAll(bank.flySlime); break;
            case Loop.suckBlock:       Manager.feedback.stopAll(bank.suckBlock); break;
            case Loop.snooze:          Manager.feedback.stopAll(bank.snooze); break;
            case Loop.rejectDirection: Manager.feedback.stopAll(bank.rejectDirection); break;
            default:
                throw new ArgumentOutOfRangeException("_loop");
        }
    }
}

/// <summary>
/// Exposes bone transforms and animation nodes; each UberNode pairs an in, a loop and an out node,
/// as loopGUI uses them.
/// </summary>
public class PsychobotAnimationPlayer : AnimationPlayerBase
{
    public Transform animationBoneEye;
    public Transform animationBoneBody;

    public AnimationNode nodeT;
    public AnimationNode nodeIdle;
    public AnimationNode nodeSpit;
    public AnimationNode nodeGrab;
    public AnimationNode nodeElec;
    public AnimationNode nodeSayNo;
    public AnimationNode nodeSayInterrogation;

    public UberNode nodeMove;
    public UberNode nodeMoveUp;
    public UberNode nodeMoveDown;
    public UberNode nodeSnooze;
    public AnimationNode nodePortalExit;

    /// <summary>
    /// Debug GUI state: interrupt picks the stop mode, and overrideSpeed keeps the last speed that
    /// parsed.
    /// </summary>
    bool interrupt = false;
    float overrideSpeed = 1.0f;

    /// <summary>
    /// Immediate-mode GUI, so it must run inside an OnGUI pass. Start plays the uber node, and stop
    /// ends it gracefully or by interrupt.
    /// </summary>
    private void loopGUI(UberNode _uberNode)
    {
        GUILayout.BeginHorizontal();
        if (GUILayout.Button("start loop"))
        {
            Play(_uberNode);
        }
        if (GUILayout.Button("stop loop"))
        {
            Stop(_uberNode, interrupt ? StopMode.Interrupt : StopMode.Graceful);
        }
        interrupt = GUILayout.Toggle(interrupt, "interrupt?");

        // The field is refilled each call from overrideSpeed at two decimals, so text that fails
        // to parse is dropped and the old speed is kept.
        string s = GUILayout.TextField(overrideSpeed.ToString("0.00"));
        float speed;
        if (float.TryParse(s, out speed))
            overrideSpeed = speed;

        GUILayout.FlexibleSpace();

        GUILayout.EndHorizontal();

        // Plays the in node, queues the loop, sets that loop to play once, then queues the out
        // node behind it.
        if (GUILayout.Button("hackish one-shot", GUILayout.ExpandWidth(false)))
        {
            Play(_uberNode.nodeIn, false, null, false, AnimSense.Default);
            PlayQueued(_uberNode.nodeLoop, QueueMode.CompleteOthers);
            // A queued clip with CompleteOthers waits for the others to finish, so a looping
            // middle clip would keep the out node from ever starting.
            _uberNode.nodeLoop.state.wrapMode = WrapMode.Once;
            PlayQueued(_uberNode.nodeOut, QueueMode.CompleteOthers);
        }
    }
}
