/*
 * Base custom oneshot: subclasses supply the object to instantiate and set up each instance.
 */
using UnityEngine;

public class CustomOneshot : BaseScriptableObjectDependency
{
    public virtual Object instanciationObject()
    {
        return null;
    }
    
    public virtual void initCustomParams(Object _instance)
    {
    }
}
