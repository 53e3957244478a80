/*
 * Lists the value kinds AtlasType can name; INVALID is zero, the default.
 */
using System;

namespace xlast2c
{
    enum AtlasType
    {
        INVALID,Byte,Int,Int64,Float,Short,String
    }
}
