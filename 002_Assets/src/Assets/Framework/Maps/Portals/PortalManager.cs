/*
 * Keeps each portal of a level in one list per portal type and pairs portals of the same type that
 * share an ID. RegisterPortal and UnregisterPortal maintain the lists and a running count.
 * ResolveLinks gives an unnumbered portal an ID, then links it with the first other portal
 * carrying that ID and unlinks any further matches. After the first ResolveLinks, and outside edit
 * mode, LateUpdateManaged refreshes obstruction feedback on every portal and hands each actor that
 * became grid-aligned this frame to the portal on its cell. onGUI and CheckIntegrity use the same
 * per-type ID counts to flag IDs not shared by exactly two portals.
 */
using UnityEngine;
using System.Collections.Generic;

public class BtmPortalManager
{
    protected BtmLevel m_level;
    /// <summary>
    /// One list per portal type, indexed by the integer value of Portal.Type; the constructor makes
    /// three, so that value must lie in 0..2.
    /// </summary>
    protected List<Portal>[] m_registeredPortals;
    /// <summary>
    /// Running total across all lists, used as a quick check that any portal exists before
    /// scanning.
    /// </summary>
    protected int m_registerCount = 0;
    /// <summary>
    /// Stays false until ResolveLinks runs once, and LateUpdateManaged does nothing before then.
    /// </summary>
    private bool firstLinkResolved = false;
    /// <summary>
    /// False on the first frame in which LateUpdateManaged does its work and true afterwards, so
    /// the first feedback refresh is passed false.
    /// </summary>
    private bool canEmitFeedback = false;

    public BtmPortalManager(BtmLevel _owner)
    {
        m_level = _owner;
        m_registeredPortals = new List<Portal>[3];
        for (int f = 0; f < m_registeredPortals.Length; f++)
        {
            m_registeredPortals[f] = new List<Portal>(10); // 10 init capacity
        }
    }

    public void RegisterPortal(Portal _portal)
    {
        // List.Add accepts duplicates, so registering the same portal twice stores it twice and
        // counts it twice.
        m_registeredPortals[(int)_portal.Type].Add(_portal);
        ++m_registerCount;
    }

    public void UnregisterPortal(Portal _portal)
    {
        m_registeredPortals[(int)_portal.Type].Remove(_portal);
        --m_registerCount;
    }

    public void ResolveLinks(Portal _portal)
    {
        // Set before anything else, so the per-frame update starts from now on even if no partner
        // is found.
        firstLinkResolved = true;
        // Only a portal with a negative ID gets one here, so the comparisons below already see its
        // final ID.
        _autoAffectStartID(_portal);

        int pt = (int)_portal.Type;
        if (m_registeredPortals[pt].Count > 0)
        {
            bool first = false;
            Portal curr;
            List<Portal> portalList = m_registeredPortals[pt]; // Cache this list !
            for (int curr_i = 0; curr_i < portalList.Count; curr_i++)
            {
                curr = portalList[curr_i];
                if (curr == _portal) continue;

                if (curr.PortalID == _portal.PortalID)
                {
                    // Only the first matching portal is linked, in both directions; every later
                    // portal with the same ID is unlinked. Example: three portals with ID 4, one
                    // of them _portal: the first other one is linked with it and the second is
                    // unlinked.
                    if (!first)
                    {
                        first = true;
                        curr.Link(_portal);
                        _portal.Link(curr);
                    }
                    else
                    {
                        curr.Unlink();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Assigns IDs across one type's list in order; each assignment changes the counts seen by the
    /// next portal, and portals with an ID of zero or more are left as they are.
    /// </summary>
    protected void _autoAffectStartIDs(int _portalType)
    {
        List<Portal> linkedPortals = m_registeredPortals[_portalType];
        for (int curr_i = 0; curr_i < linkedPortals.Count; curr_i++)
        {
            _autoAffectStartID(linkedPortals[curr_i]);
        }
    }

    protected void _autoAffectStartID(Portal _portal)
    {
        // An ID of zero or more is kept; only -1 and below mean unassigned.
        if (_portal.PortalID > -1)
            return;

        int pt = (int)_portal.Type;
        List<Portal> portalList = m_registeredPortals[pt];
        bool valid = true;
        int count = 0;
        int incr = 0;
        // Searches upward from 0 for the first ID that at most one portal of this type uses, so
        // the new portal either starts a new ID or completes a pair. Example: existing IDs 0, 0, 1
        // give 1; existing IDs 0, 0, 1, 1 give 2. The portal itself is not counted because its ID
        // is still negative.
        do
        {
            valid = true;
            count = 0;
            for (int b_i = 0; b_i < portalList.Count; b_i++)
            {
                if (portalList[b_i].PortalID == incr)
                {
                    count++;
                    if (count > 1)
                    {
                        valid = false;
                        incr++;
                        break;
                    }
                }
            }
        }
        while (!valid);

        _portal.PortalID = incr;
    }
    

    public void LateUpdateManaged()
    {
        if (m_level.IsInEditMode() || !firstLinkResolved)
            return;

        if (m_registerCount > 0)
        {

            int affectedLen = m_level.GetActorGridAlignedThisFrameListCount();
            ActorBase affectedActor;
            int affectedDirx;
            int affectedDiry;
            BtmBlockBase.eBlockState affectedState;

            // re-send feedback for obtrused every frame until its resolved, that or ad a callback here.
            Portal curr;
            // Every portal refreshes its obstruction feedback each frame; canEmitFeedback is false
            // only on the first pass.
            for (int p = 0; p < m_registeredPortals.Length; p++)
            {
                List<Portal> portalList = m_registeredPortals[p]; // Cache this list !
                for (int curr_i = 0; curr_i < portalList.Count; curr_i++)
                {
                    curr = portalList[curr_i];
                    curr.UpdateObstrudedFeedback(canEmitFeedback);
                }
            }

            if (affectedLen > 0)
            {
                Portal sourcePortal;
                // For each actor that became grid-aligned this frame, the portal on the same
                // global cell, if any, gets to absorb it with the actor's direction and block
                // state.
                for (int a = 0; a < affectedLen; a++)
                {
                    m_level.GetActorGridAlignedThisFrameList(a, out affectedActor, out affectedDirx, out affectedDiry, out affectedState);
                    sourcePortal = _getPortalAt(affectedActor.GlobalLiID, affectedActor.GlobalCoID);

                    if (sourcePortal)
                    {
                        sourcePortal.TryAbsorb(affectedActor, affectedDirx, affectedDiry, affectedState);
                    }
                }
            }

            // Set only after a pass with registered portals, so a frame with none does not use up
            // the first-pass state.
            canEmitFeedback = true;
        }
    }

    /// <summary>
    /// Linear scan over all types; returns the first portal on the given global line and column, or
    /// null when none matches or nothing is registered.
    /// </summary>
    protected Portal _getPortalAt(int _globalLi, int _globalCo)
    {
        if (m_registerCount > 0)
        {            
            Portal curr;
            for (int p = 0; p < m_registeredPortals.Length; p++)
            {
                List<Portal> portalList = m_registeredPortals[p]; // Cache this list !
                for (int curr_i = 0; curr_i < portalList.Count; curr_i++)
                {
                    curr = portalList[curr_i];
                    if (curr.GlobalLiID == _globalLi &&
                        curr.GlobalCoID == _globalCo)
                        return curr;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Labels each portal with its type string and ID: green when exactly two portals of its type
    /// share the ID, magenta when it is alone, red when three or more share it.
    /// </summary>
    public void onGUI()
    {
        if (Manager.ingameLabel == null)
            return;

        if (m_registerCount > 0)
        { 
            Portal curr;
            Dictionary<int, int> idRefCount = new Dictionary<int, int>(10);
            for (int p = 0; p < m_registeredPortals.Length; p++)
            {
                List<Portal> portalList = m_registeredPortals[p]; // Cache this list !
                // Counts are rebuilt per type, so equal IDs on different types never count against
                // each other.
                _fillRefCount(ref portalList, ref idRefCount);

                for (int curr_i = 0; curr_i < portalList.Count; curr_i++)
                {
                    curr = portalList[curr_i];
                    int currRefCount;
                    idRefCount.TryGetValue(curr.PortalID, out currRefCount);
                    Color drawColor = Color.green;

                    if (currRefCount <= 1)
                        drawColor = Color.magenta;
                    else
                        if (currRefCount > 2)
                        drawColor = Color.red;

                    Manager.ingameLabel.DrawLabel(curr.x, curr.y, curr.PortalTypeStr + curr.PortalID.ToString(), drawColor);
                }
            }
        }
    }

    /// <summary>
    /// Clears the dictionary, then counts how many portals in the list carry each ID; example: IDs
    /// 2, 2, 5 give {2: 2, 5: 1}.
    /// </summary>
    private void _fillRefCount(ref List<Portal> portals, ref Dictionary<int, int> idRefCount)
    {
        idRefCount.Clear();
        for (int p = 0; p < portals.Count; p++)
        {
            Portal port = portals[p];

            if (idRefCount.ContainsKey(port.PortalID))
                idRefCount[port.PortalID]++;
            else
                idRefCount.Add(port.PortalID, 1);
        }
    }


    #region Debugging
    /// <summary>
    /// Adds one message per portal whose ID is not shared by exactly two portals of its type, so
    /// three portals sharing an ID yield three messages; returns false if any message was added,
    /// and appends without clearing the caller's list.
    /// </summary>
    internal bool CheckIntegrity(ref List<string> _errorList)
    {
        bool valid = true;
        Dictionary<int, int> idRefCount = new Dictionary<int, int>(10);
        
        for (int p = 0; p < m_registeredPortals.Length; p++) {
            List<Portal> portalList = m_registeredPortals [p]; // Cache this list!
            _fillRefCount (ref portalList, ref idRefCount);
                 
            for (int curr_i = 0; curr_i < portalList.Count; curr_i++) {
                Portal curr = portalList [curr_i];
                int currRefCount;
                idRefCount.TryGetValue (curr.PortalID, out currRefCount);
                    
                if (currRefCount <= 1) {
                        _errorList.Add (string.Format ("A portal of type '{0}' and ID '{1}' is not linked to any other portal. Please check the links.", (Portal.ePortalType)p, curr.PortalID));
                        valid = false;
                } else
                if (currRefCount > 2) {
                        _errorList.Add (string.Format ("A portal of type '{0}' and ID '{1}' is linked to more than another portal. Please check the links.", (Portal.ePortalType)p, curr.PortalID));
                        valid = false;
                }
            }
        }
        return valid;
    }
    #endregion
}
