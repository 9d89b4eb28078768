/*
 * Lists timing settings per channel: a tick period and offset, and an optional AnimationCurve
 * signal with its own time factor and offset.
 */
using System;
using UnityEngine;

public class BtmTickManagerSettings : ScriptableObject
{
    // ------------------------------------------------------------------------
    // Types
    // ------------------------------------------------------------------------

    [Serializable]
    public class ChannelInfo
    {
        public float tickTime = 1.0f;
        public float tickTimeOffset = 0.0f;
        public bool useCustomSignal = false;
        public AnimationCurve customSignal = null;
        /// <summary>
        /// This has no initializer, so new entries start at 0, unlike tickTime, which starts at 1.
        /// </summary>
        public float customSignalTimeFactor;
        public float customSignalOffset = 0.0f;
    }

    // ------------------------------------------------------------------------
    // Data
    // ------------------------------------------------------------------------

    public ChannelInfo[] channelInfos;
}
