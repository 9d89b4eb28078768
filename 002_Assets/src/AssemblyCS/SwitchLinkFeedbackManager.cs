/*
 * Shows a moving particle from each matching switch to a switch observer when AddFeedback is
 * called, and plays a state feedback on ghost switches. Each SwitchLinkFeedbackItem owns one
 * looping feedback and moves it from start to end with eased interpolation over its duration. On
 * arrival it plays an end particle. LateUpdateManaged advances every item once per call and drops
 * those that report being done.
 */
using System.Collections.Generic;
using UnityEngine;

public class SwitchLinkFeedbackManager
{
    /// <summary>
    /// the const of the ghost switch
    /// </summary>
    private const int GhostSwitchID = 48;

    class SwitchLinkFeedbackItem
    {
        Vector3 from;
        Vector3 to;
        Vector3 pos;
        float time;
        float timeLeft;
        bool playEndParticle;
        BtmLevelScreen endScreen;
        FeedbackManager.LoopInstance feedbackH;

        /// <summary>
        /// Starts the looping feedback at the start point. Without a particle the loop is stopped
        /// at once and the end particle stays disabled.
        /// </summary>
        public void Init(Vector3 _from, Vector3 _to, float _time, BtmBlockSwitch.SwitchIconID _enumSwitchID, bool _bPlayEndParticle, BtmLevelScreen _endScreen)
        {
            from = _from;
            to = _to;
            time = _time;
            timeLeft = _time;
            endScreen = _endScreen;

            feedbackH = Manager.feedback.play(FeedbackBank.block.switchLink, null, _from, null);
            if(feedbackH != null)
            {
                if (feedbackH.particle == null)
                {
                    Manager.feedback.stop(ref feedbackH);
                    return;
                }
                if (feedbackH.particle.ParticleSystem == null)
                {
                    Debug.LogError("particle ParticleSystem handle Nil");
                    return;
                }

                // The particle material is picked by switch icon id, with the table's default used
                // when no id matches.
                feedbackH.particle.ParticleSystem.renderer.material = FeedbackBank.block.switchLinkMaterialTable.GetMaterial(_enumSwitchID);
                feedbackH.particle.ParticleSystem.startColor = Color.white;
                playEndParticle = _bPlayEndParticle;
            }
        }

        public bool Update()
        {
            // Once time is up, the loop stops and the end particle plays at most once, on the end
            // screen.
            if(timeLeft <= 0)
            {
                Manager.feedback.stop(ref feedbackH);
                if (playEndParticle)
                {
                    playEndParticle = false;
                    Manager.feedback.play(FeedbackBank.block.switchLinkEnd, endScreen, to, null);
                    
                }
            }
            
            // A null handle marks the item as finished, whether it ran out of time or never had a
            // particle.
            if (feedbackH == null)
            {
                return true;
            }

            timeLeft -= Time.deltaTime;

            // Progress goes from 0 to 1 as time runs out; e.g. time 2 and timeLeft 0.5 give 1 -
            // 0.25 = 0.75 before smoothing.
            float factorSmooth = 1.0f - Mathf.Clamp(timeLeft / time, 0.0f, 1.0f);
            factorSmooth = MathfExt.Smooth(factorSmooth);

            pos = Vector3.Lerp(from,to,factorSmooth);

            feedbackH.position = pos;

            return false;
        }
    }

    private BtmLevel level;

    List<SwitchLinkFeedbackItem> items = new List<SwitchLinkFeedbackItem>(10);
    List<SwitchLinkFeedbackItem> itemsDone = new List<SwitchLinkFeedbackItem>(10);

    List<BtmBlockSwitch> switchOnHelper = new List<BtmBlockSwitch>(10);
    List<BtmBlockSwitch> switchOffHelper = new List<BtmBlockSwitch>(10);

    public SwitchLinkFeedbackManager(BtmLevel _level)
    {
        level = _level;
    }
    /// <summary>
    /// Shared depth for both link anchors, so every link is drawn at the same z.
    /// </summary>
    private static float FeedbackZ = -12f;

    public void AddFeedback(BlockSwitchObserver _to)
    {
        if (!BtmGameplayTable.Current.SwitchLinkFeedbackActivated)
        {
            return;
        }
        BtmBlockSwitch.SwitchIconID toId = _to.GetSwitchID();

        if (toId == BtmBlockSwitch.SwitchIconID.None)
        {
            return;
        }

        // Returns before the ghost helper lists are cleared, so they are only touched for an
        // active level.
        if (!level.Activated)
        {
            return;
        }

        BtmLevelScreen _toScreen = _to.getScreen();

        switchOnHelper.Clear();
        switchOffHelper.Clear();

        // Every switch in the level with the same icon id that allows link feedback gets its own
        // item.
        for (int i = 0; i < level.Switches.Count; ++i)
        {
            BtmBlockSwitch switchIter = level.Switches[i];
            if (switchIter.SwitchID == toId && switchIter.AllowLinkFeedback)//this switchIter can be rendered
            {
                {
                    SwitchLinkFeedbackItem feedbackItem = new SwitchLinkFeedbackItem();

                    float switchFeedbackSpeed = BtmGameplayTable.Current.SwitchActivatedBlockBlinkTime;

                    Vector3 posFrom = _to.GetLinkAnchor();
                    Vector3 posTo = switchIter.GetLinkAnchor();


                    posFrom.z = FeedbackZ;
                    posTo.z = FeedbackZ;

                    // Only the observer's anchor is tested against the current screen.
                    bool isBlockOnCurrentScreen = level.CurrentScreen.Contains(posFrom.x, posFrom.y);

                    if (!isBlockOnCurrentScreen)
                    {
                        float distBetweenLinkAnchor = Vector3.Magnitude(posFrom - posTo);
                        float screenTransitionTime = BtmGameplayTable.Current.SwitchLinkFeedbackSpeedBetweenScreen;
                        // Off-screen links take time in proportion to distance, e.g. 10 units at
                        // 0.1 per unit last 1 s, instead of the fixed blink time.
                        switchFeedbackSpeed = distBetweenLinkAnchor * screenTransitionTime;
                    }

                    // posTo is passed as the start, so the particle travels from the switch to the
                    // observer, and its end particle plays on the observer's screen.
                    feedbackItem.Init(posTo, posFrom, switchFeedbackSpeed, switchIter.SwitchID, true, _toScreen);
                    items.Add(feedbackItem);

                    // Ghost switches are sorted by state for the feedback played after the loop.
                    if (switchIter.ID == GhostSwitchID)
                    {
                        if (switchIter.IsSwitchActive())
                        {
                            switchOnHelper.Add(switchIter);
                        }
                        else
                        {
                            switchOffHelper.Add(switchIter);
                        }
                    }
                }


            }
        }

        if (switchOnHelper.Count > 0 || switchOffHelper.Count > 0)
        {
            // If no ghost switch is off, each one plays the full feedback; otherwise only the off
            // ones play the empty feedback and the on ones play nothing.
            if (switchOffHelper.Count == 0)
            {

                foreach (var switchIter in switchOnHelper)
                {
                    Manager.feedback.play(FeedbackBank.block.switchGhostFull, switchIter.getScreen(), switchIter.position, switchIter);
                }
            }
            else
            {
                foreach (var switchIter in switchOffHelper)
                {
                    Manager.feedback.play(FeedbackBank.block.switchGhostEmpty, switchIter.getScreen(), switchIter.position, switchIter);
                }
            }

            switchOnHelper.Clear();
            switchOffHelper.Clear();
        }

    }

    public void LateUpdateManaged()
    {
        if (items.Count > 0)
        {

            // Finished items are collected rather than removed here, since removing inside this
            // index loop would skip the item that follows.
            for (int i = 0; i < items.Count; ++i)
            {
                SwitchLinkFeedbackItem item = items[i];

                if (item.Update())
                {
                    itemsDone.Add(item);
                }
            }
        }

        if (itemsDone.Count > 0)
        {
            // Each finished item is removed by reference after the pass over all items.
            for (int i = 0; i < itemsDone.Count; ++i)
            {
                items.Remove(itemsDone[i]);
            }
            itemsDone.Clear();
        }
    }


    public void Destroy()
    {
        // Drops all items and pending removals.
        items.Clear();
        itemsDone.Clear();
    }
}
