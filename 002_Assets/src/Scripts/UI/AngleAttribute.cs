using System;

// Inspector hint: the float field is an angle in radians, edited in degrees.
[AttributeUsage(AttributeTargets.Field)]
public class AngleAttribute : Attribute
{
}
