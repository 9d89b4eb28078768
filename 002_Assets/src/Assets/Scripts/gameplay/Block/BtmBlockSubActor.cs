/*
 * A block that calls AllowRegister(false) right after the base Awake.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class BtmBlockSubActor : BtmBlockBase
{
    public BtmBlockSubActor()
    {
    }

    public override void Awake()
    {
        base.Awake();
        this.AllowRegister(false);
    }
}
