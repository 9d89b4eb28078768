/*
 * Defines the attribute that marks data for the editor with a name, description, display root,
 * visibility, save flag, filter type and display index. It also defines an overridable filter base
 * class.
 */
#define BTM_EDITOR

using System;

/// <summary>
/// The default filter shows every object and every enum value; subclasses override Display or
/// DisplayEnum to hide entries.
/// </summary>
public abstract class AttributeFilter
{
    protected AttributeFilter()
    {
    }

    public virtual bool Display(object obj)
    {
        return true;
    }

    public virtual bool DisplayEnum(object obj, int enumValue)
    {
        return true;
    }
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Enum, AllowMultiple = false)]
public class BtmEditorDataAttribute : Attribute, IAttributeProperty
{
    /// <summary>
    /// Leaves every property at its type default: null strings, false for Visible and Save, and 0
    /// for DisplayIndex, unlike the true values and the -1 that the other constructors use.
    /// </summary>
    public BtmEditorDataAttribute()
    {
    }

    public BtmEditorDataAttribute(string _friendlyName, string _desc, string _displayRoot, Type _filterType, int _displayIndex = -1)
        : this(_friendlyName, _desc, _displayRoot, true, true, _filterType, _displayIndex)
    {
    }

    public BtmEditorDataAttribute(string _friendlyName, string _desc, Type _filterType)
        : this(_friendlyName, _desc, null, true, true, _filterType)
    {
    }

    public BtmEditorDataAttribute(string _friendlyName, string _desc, bool _bVisible, bool _bSave, Type _filterType = null)
        : this(_friendlyName, _desc, null, _bVisible, _bSave, _filterType)
    {
    }

    public BtmEditorDataAttribute(string _friendlyName, bool _bVisible)
        : this(_friendlyName, null, null, _bVisible, true, null)
    {
    }

    public BtmEditorDataAttribute(string _friendlyName, Type _filterType)
        : this(_friendlyName, null, null, true, true, _filterType)
    {
    }

    public BtmEditorDataAttribute(string _friendlyName, bool _bVisible, bool _bSave, Type _filterType = null)
        : this(_friendlyName, null, null, _bVisible, _bSave, _filterType)
    {
    }

    /// <summary>
    /// Every other constructor chains here. A call with two strings binds the second one to _desc,
    /// so ("Connector4", "Connector 3") sets Friendly to "Connector4" and Desc to "Connector 3".
    /// </summary>
    public BtmEditorDataAttribute(string _friendlyName, string _desc = null, string _displayRoot = null, bool _bVisible = true, bool _bSave = true, Type _filterType = null, int _displayIndex = -1)
    {
        Friendly = _friendlyName;
        Desc = _desc;
        DisplayRoot = _displayRoot;
        Visible = _bVisible;
        Save = _bSave;
        FilterType = _filterType;
        DisplayIndex = _displayIndex;
    }

    public string Friendly { get; set; }

    /// <summary>
    /// Mirrors Friendly, since this attribute has no separate editor name.
    /// </summary>
    public string FriendlyEditor { get { return Friendly; } }

    public string Desc { get; set; }

    public bool Visible { get; set; }

    public bool Save { get; set; }

    public Type FilterType { get; set; }

    public int DisplayIndex { get; set; }

    public string DisplayRoot { get; set; }
}
