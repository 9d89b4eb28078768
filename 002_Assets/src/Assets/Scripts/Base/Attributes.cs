using UnityEngine;
using System;


// Add this attribute to the default ctor of a serializable class to create a
// factory that will save most of the members and properties of this object.
// You should make the getter and setter of the properties public !!
// Use [NonSerialized] and [NonSerializedProperty] to skip some of them.

public sealed class JsonFactoryAttribute : System.Attribute {
    
	// Should we generate a static factory?
	// For example, you can't have static factories on overrided types...
	public bool isStatic = false;

	// If set to true, only serialize members found in this class,
	// skipping inherited members from bases classes.
	public bool ignoreInheritedMembers = false;

	// Should a factory be generated at all? Useful if you want
	// to use a tag without generating code.
	public bool generate = true;
	/// <summary>
	/// Each flag turns one member kind on or off for this attribute independently of the other.
	/// </summary>
	public bool serializeFields = true;
	public bool serializeProperties = true;

	// Class constructor
	public JsonFactoryAttribute() {
	}
}

/// <summary>
/// Allowed only on properties. Because Inherited is false, an override does not take this mark from
/// its base property and must be marked again.
/// </summary>
[AttributeUsageAttribute(AttributeTargets.Property, Inherited = false)]
public sealed class NonSerializedPropertyAttribute : Attribute {
    
}
