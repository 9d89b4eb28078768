/*
 * Scriptable asset that stores a version number as a string.
 */
using UnityEngine;

public class VersionInfo : BaseScriptableObject
{
    public string versionNumber;
}
