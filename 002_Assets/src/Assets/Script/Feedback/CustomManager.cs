/*
 * Registers as Manager.custom; play instantiates a oneshot's object, lets the oneshot initialize
 * it, and returns it.
 */
using UnityEngine;

public class CustomManager : MonoBehaviour
{
    void OnEnable()
    {
        Manager.custom = this;
    }

    public Object play(CustomOneshot _oneshot)
    {
        Object instance = Instantiate(_oneshot.instanciationObject());
        _oneshot.initCustomParams(instance);
        return instance;
    }
}
