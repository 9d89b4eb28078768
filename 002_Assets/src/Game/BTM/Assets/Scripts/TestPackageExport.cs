/*
 * Declares an empty BaseScriptableObject subtype with no members of its own.
 */
using UnityEngine;

public class TestPackageExport : BaseScriptableObject {
}
