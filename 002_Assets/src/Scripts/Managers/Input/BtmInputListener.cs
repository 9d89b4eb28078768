/*
 * Marks an input listener with an InputListenerType for the manager's priority stack.
 */
using System;
using UnityEngine;

public class BtmInputListener
{
    public BtmInputListener() {}

    public BtmInputListener(InputListenerType _type)
    {
        Type = _type;
    }


    public InputListenerType Type { get; set; }
}
