/*
 * Maps an enum's saved numeric value to the current member with that name.
 */
using System.Collections.Generic;

public class FSaveEnumInfo
{
    public Dictionary<long, object> ValToEnum = new Dictionary<long, object>();
}
