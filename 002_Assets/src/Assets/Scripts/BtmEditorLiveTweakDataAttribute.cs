/*
 * Declares an attribute that carries a runtime name, a separate editor name and an optional filter
 * type. Visible and Save are constant true, Desc is empty, DisplayRoot is null and DisplayIndex
 * stays -1.
 */
#define BTM_EDITOR

using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Enum, AllowMultiple = false)]
public class BtmEditorLiveTweakDataAttribute : Attribute, IAttributeProperty
{
    private Type m_filterType = null;
    private string m_friendlyName = System.String.Empty;
    private string m_friendlyNameEditor = System.String.Empty;
    private int m_displayIndex = -1;

    /// <summary>
    /// In the single-name form, the one name becomes both Friendly and FriendlyEditor, so passing
    /// "Speed" yields "Speed" for both.
    /// </summary>
    public BtmEditorLiveTweakDataAttribute(string _friendlyName, Type _filterType = null)
    {
        m_friendlyName = _friendlyName;
        m_friendlyNameEditor = _friendlyName;

        _constructor(_friendlyName, _friendlyName, _filterType);
    }

    public BtmEditorLiveTweakDataAttribute(string _friendlyName, string _friendlyNameEditor, Type _filterType = null)
    {
        _constructor(_friendlyName, _friendlyNameEditor, _filterType);
    }

    /// <summary>
    /// Both constructors call this, so all three fields are assigned in one place; a null filter
    /// type is stored as is.
    /// </summary>
    private void _constructor(string _friendlyName, string _friendlyNameEditor, Type _filterType)
    {
        m_friendlyName = _friendlyName;
        m_friendlyNameEditor = _friendlyNameEditor;
        m_filterType = _filterType;
    }

    public string Friendly { get { return m_friendlyName; } }
    public string FriendlyEditor { get { return m_friendlyNameEditor; } }
    public string Desc { get { return System.String.Empty; } }
    public bool Visible { get { return true; } }
    public bool Save { get { return true; } }
    public Type FilterType { get { return m_filterType; } }
    public int DisplayIndex { get { return m_displayIndex; } }
    public string DisplayRoot { get { return null; } }
}
