using System;

// Inspector hint: the Color field is edited with its alpha.
[AttributeUsage(AttributeTargets.Field)]
public class ColorAlphaAttribute : Attribute
{
}
