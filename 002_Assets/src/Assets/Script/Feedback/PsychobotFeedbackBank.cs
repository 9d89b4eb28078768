/*
 * A bank of psychobot feedback assets, mixing oneshots and loops. Each field carries an
 * AutogenEnum attribute holding an EffectLine value cast to int. The 27 fields use PsyLine0
 * through PsyLine26, each exactly once, but not in declaration order. When adding a field, pick an
 * EffectLine not yet used here, and do not infer the value from the field's position.
 */
using UnityEngine;

public class PsychobotFeedbackBank : FeedbackBank
{
    [AutogenEnum((int)EffectLine.PsyLine0)]
    public FeedbackOneshot  spitBlock;
    [AutogenEnum((int)EffectLine.PsyLine1)]
    public FeedbackOneshot  sucked;
    [AutogenEnum((int)EffectLine.PsyLine6)]
    public FeedbackOneshot  suckConfirm;
    /// <summary>
    /// suck is declared fourth but takes PsyLine13, so field order and line numbers diverge from
    /// here on.
    /// </summary>
    [AutogenEnum((int)EffectLine.PsyLine13)]
    public FeedbackOneshot  suck;
    [AutogenEnum((int)EffectLine.PsyLine2)]//casSpecial
    public FeedbackOneshot  breakPathByBeam;
    [AutogenEnum((int)EffectLine.PsyLine3)]
    public FeedbackOneshot  breakPath;
    [AutogenEnum((int)EffectLine.PsyLine4)]//casSpecial
    public FeedbackOneshot  spitBlockCanon;
    [AutogenEnum((int)EffectLine.PsyLine5)]//casSpecial
    public FeedbackOneshot  grabBlockCanon;
    [AutogenEnum((int)EffectLine.PsyLine7)]
    public FeedbackLoop     prepareMoveLoop;
    [AutogenEnum((int)EffectLine.PsyLine8)]
    public FeedbackOneshot  nope;
    [AutogenEnum((int)EffectLine.PsyLine9)]// must use some effect to establish a difference with a mechanic generated one
    public FeedbackOneshot  choked;
    [AutogenEnum((int)EffectLine.PsyLine10)]
    public FeedbackOneshot  exclamation;
    [AutogenEnum((int)EffectLine.PsyLine11)]// must use some effect to establish a difference with a mechanic generated one
    public FeedbackOneshot  electrified;
    /// <summary>
    /// laserTouch takes PsyLine22 while sitting between PsyLine11 and PsyLine12, another break in
    /// the sequence.
    /// </summary>
    [AutogenEnum((int)EffectLine.PsyLine22)]// psybot touch laser effect
    public FeedbackOneshot          laserTouch;
    [AutogenEnum((int)EffectLine.PsyLine12)]
    public FeedbackOneshot  interrogation;
    [AutogenEnum((int)EffectLine.PsyLine14)]
    public FeedbackOneshot  blowEmpty;
    [AutogenEnum((int)EffectLine.PsyLine15)]
    public FeedbackLoop     move;
    [AutogenEnum((int)EffectLine.PsyLine16)]//casSpecial
    public FeedbackLoop     flyAir;
    [AutogenEnum((int)EffectLine.PsyLine17)]//casSpecial
    public FeedbackLoop     flyWater;
    [AutogenEnum((int)EffectLine.PsyLine18)]//casSpecial
    public FeedbackLoop     flySlime;
    [AutogenEnum((int)EffectLine.PsyLine19)]//casSpecial
    public FeedbackLoop     suckBlock;
    [AutogenEnum((int)EffectLine.PsyLine20)]
    public FeedbackLoop     snooze;
    [AutogenEnum((int)EffectLine.PsyLine21)]
    public FeedbackLoop     rejectDirection;
    /// <summary>
    /// The last four fields continue from PsyLine23 to PsyLine26, after rejectDirection's PsyLine21
    /// and laserTouch's PsyLine22.
    /// </summary>
    [AutogenEnum((int)EffectLine.PsyLine23)]//casSpecial
    public FeedbackOneshot  breakPathSoftShake;
    [AutogenEnum((int)EffectLine.PsyLine24)]//casSpecial
    public FeedbackOneshot  breakPathSlime;
    [AutogenEnum((int)EffectLine.PsyLine25)]//casSpecial
    public FeedbackOneshot  breakPathDoor;
    [AutogenEnum((int)EffectLine.PsyLine26)]//casSpecial
    public FeedbackOneshot  shieldShow;
}
