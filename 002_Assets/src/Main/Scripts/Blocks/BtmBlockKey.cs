/*
 * A collectible key that registers with the level on start and blinks a chime while uncollected in
 * play mode, stopping it when collected.
 */
using UnityEngine;

public class BtmBlockKey : BtmBlockBase
{
    public ChimeFeedback ChimeBlink;

    public override void Start()
    {
        base.Start();
        
        m_level.AddKeyBlock(this);
    }

    public override void OnEditiorInstanciated()
    {
        base.OnEditiorInstanciated();

        // Placing a key in the editor removes every memory block from the level.
        m_level.EditorDestroyAllMemoryBlocks();
    }

    void _startChime()
    {
        if(m_level == null || m_level.IsInEditMode())
        {
            return;
        }
        ChimeBlink.enabled = true;
    }

    void _stopChime()
    {
        ChimeBlink.enabled = false;
    }

    public override void Collect()
    {
        _stopChime();
        _removeStick();

        base.Collect();
    }

    public override void Uncollect(bool _restorePos = false, float _x = -1, float _y = -1)
    {
        base.Uncollect(_restorePos, _x, _y);
        
        _startChime();
    }
}
