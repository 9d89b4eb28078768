/*
 * A custom oneshot asset whose only added data is a BtmBlockCollectorFX prefab reference.
 */
using UnityEngine;

public class BlockCollectorFxOneshot : CustomOneshot
{
    public BtmBlockCollectorFX prefab; 
}
