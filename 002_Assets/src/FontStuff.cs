/*
 * Declares an empty behaviour class with no members of its own.
 */
using UnityEngine;

public class dsfsd : BaseMonoBehaviour
{
    
}
