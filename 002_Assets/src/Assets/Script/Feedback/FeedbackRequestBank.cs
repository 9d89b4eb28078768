/*
 * Empty asset type deriving from BaseScriptableObject, with no data of its own.
 */
using UnityEngine;

public class FeedbackRequestBank : BaseScriptableObject
{

}
