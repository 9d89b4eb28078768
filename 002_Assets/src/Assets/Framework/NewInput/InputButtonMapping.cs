using System.Collections;
using UnityEngine;

// An action is a state that uses various inputs, can be automatically detected, and stored as a mapping.
public abstract class InputAction
{
    /// <summary>
    /// rawInputs is untyped so each action can expose its own kind of input.
    /// </summary>
    public string name;
    public abstract IList rawInputs { get; }
}
