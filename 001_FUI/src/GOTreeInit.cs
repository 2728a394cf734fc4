/*
 * Marker attribute for methods; it can be applied once per method and carries no data.
 */
using System;


[AttributeUsage(AttributeTargets.Method, AllowMultiple=false)]
public class GOTreeInit : System.Attribute
{
}
