/*
 * An empty BaseMonoBehaviour subclass with no fields or behaviour of its own.
 */
using UnityEngine;

public class GenerateBackgroundFromPsd : BaseMonoBehaviour {

}
