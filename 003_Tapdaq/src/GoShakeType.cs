/*
 * Defines bit flags for shake channels, with power-of-two values so they combine, e.g. Position |
 * Eulers is 5.
 */
using System;


[Flags]
public enum GoShakeType
{
    Position = 1,
    Scale = 2,
    Eulers = 4
}
