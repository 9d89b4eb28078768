/*
 * Registers as Manager.update and, on each Update, invokes a multicast delegate of registered
 * callbacks.
 */
using UnityEngine;

public class UpdateManager : BaseMonoBehaviour
{
    public delegate void UpdateDelegate();
    UpdateDelegate update;
    void OnEnable()
    {
        Manager.update = this;
    }
    
    public void register(UpdateDelegate _delegate)
    {
        update += _delegate;
    }

    public void unregister(UpdateDelegate _delegate)
    {
        update -= _delegate;
    }

    void Update()
    {
        // The delegate is null until something registers, and again after the last callback is
        // removed, so it is checked before invoking.
        if (update != null)
        {
            update();
        }
    }
}
