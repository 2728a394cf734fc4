/*
 * Marker attribute; enums carrying it have their name-value tables written into savegames.
 */
using System;

public class SaveEnum : Attribute
{
}
