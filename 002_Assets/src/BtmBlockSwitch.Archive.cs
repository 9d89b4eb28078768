/*
 * Captures a switch into a frame archive and restores it. Save copies the manual flag and the two
 * four-entry direction arrays into a FrameArchive. Load copies them back, then runs the full
 * active-change handling only when the overall active state differs, or else just notifies level
 * observers. Finally it calls the per-direction hook for all four directions.
 */
using UnityEngine;
using System;

public partial class BtmBlockSwitch
{
    #region frame
    public override bool useArchive
    {
        get { return true; }
    }

    public override Type archiveType
    {
        get { return typeof(FrameArchive); }
    }

    public override int sizeOf
    {
        get { return FrameArchive.sizeOf; }
    }

    public override object Save()
    {
        FrameArchive ret = new FrameArchive();
        SaveCommon(ret);
        return ret;
    }

    protected void SaveCommon(FrameArchive frame)
    {
        // Array.Copy fills the archive's own arrays, so later changes to the switch do not alter
        // the saved frame.
        Array.Copy(m_activatedDirs, frame.m_activatedDirs, 4);
        frame.m_bManuallyActivated = m_bManuallyActivated;
        Array.Copy(m_bActivatedAtLeastOneTime, frame.m_bActivatedAtLeastOneTime, 4);
    }

    public override void Load(object _frame)
    {
        FrameArchive frame = (FrameArchive)_frame;
        // The active state is read before and after copying, so sprite, feedback and blink run
        // only on a real transition.
        bool wasActive = IsSwitchActive();
        Array.Copy(frame.m_activatedDirs, m_activatedDirs, 4);
        m_bManuallyActivated = frame.m_bManuallyActivated;
        Array.Copy(frame.m_bActivatedAtLeastOneTime, m_bActivatedAtLeastOneTime, 4);
        bool isActive = IsSwitchActive();
        if (wasActive != isActive)
            _switchActiveChanged(IsSwitchActive());
        else
            m_level.NotifyObservers(this);

        _onActivatedDirChanged(0);
        _onActivatedDirChanged(3);
        _onActivatedDirChanged(1);
        _onActivatedDirChanged(2);
    }


    public class FrameArchive
    {
        public bool m_bManuallyActivated = false;
        public bool[] m_activatedDirs = new bool[4];
        public bool[] m_bActivatedAtLeastOneTime = new bool[4];

        public static int sizeOf
        {
            get
            {
                // One entry for the manual flag plus four for each of the two direction arrays: 1
                // + 8 = 9.
                return 1 + 2 * 4;
            }
        }
    }
    #endregion
}
