/*
 * Abstract base for the oneshot and loop feedback asset types, adding no members.
 */
using UnityEngine;

public abstract class Feedback : BaseScriptableObjectDependency
{
}
