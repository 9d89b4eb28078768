/*
 * Declares an attribute that tags a member or type with a display name and an optional filter
 * type. Its other IAttributeProperty values are fixed: Visible and Save are always true, Desc is
 * empty, DisplayRoot is null and DisplayIndex stays -1.
 */
#define BTM_EDITOR

using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Enum, AllowMultiple = false)]
public class BtmEditorLiveDebugViewDataAttribute : Attribute, IAttributeProperty
{
    private Type m_filterType = null;
    private string m_friendlyName = System.String.Empty;
    private int m_displayIndex = -1;
    
    public BtmEditorLiveDebugViewDataAttribute(string _friendlyName, Type _filterType = null)
    {
        m_friendlyName = _friendlyName;
        m_filterType = _filterType;
    }
    
    public string Friendly { get { return m_friendlyName; } }
    /// <summary>
    /// Returns the same name as Friendly, because this attribute takes only a single name.
    /// </summary>
    public string FriendlyEditor { get { return m_friendlyName; } }
    public string Desc { get { return System.String.Empty; } }
    public bool Visible { get { return true; } }
    public bool Save { get { return true; } }
    public Type FilterType { get { return m_filterType; } }
    public int DisplayIndex { get { return m_displayIndex; } }
    public string DisplayRoot { get { return null; } }
}
