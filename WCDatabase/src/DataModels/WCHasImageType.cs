/*
 * Bit flags marking present images; Front|Rear gives 3, None is 0.
 */
using System;


namespace WCDatabase.DataModels
{
    [Flags]
    public enum WCHasImageType
    {
        None = 0x00,
        Front = 0x01,
        Rear = 0x02,
        IDPhoto = 0x04,

        NoImage = None
    }
}
