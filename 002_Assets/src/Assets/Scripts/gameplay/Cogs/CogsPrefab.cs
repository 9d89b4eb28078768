/*
 * Holds the central and four lateral cog sprites that Cogs reads and rotates.
 */
using UnityEngine;

public class CogsPrefab : MonoBehaviour
{
    public tk2dSprite CogCentral;

    public tk2dSprite CogN;

    public tk2dSprite CogS;

    public tk2dSprite CogE;

    public tk2dSprite CogW;

    public CogsPrefab()
    {
    }
}
