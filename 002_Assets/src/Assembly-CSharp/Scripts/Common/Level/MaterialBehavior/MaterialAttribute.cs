/*
 * Attribute that holds one Type in ClassType; its internal constructor limits where it can be
 * created.
 */
using System;

public class MaterialAttributeOfAttribute : Attribute
{
	internal MaterialAttributeOfAttribute(Type _type)
	{
      ClassType = _type;
   }

   public Type ClassType { get; private set; }
}
