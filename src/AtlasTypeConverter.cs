/*
 * Converts between AtlasType values, their lower-case names and C type names. ToStr names six
 * types, and any other value gives "INVALID"; FromStr gives AtlasType.INVALID for a string
 * matching none. FromCType folds signed and unsigned types of one width into the same type and
 * maps double and float to Float. It reads AtlasXmlWriter.m_NoInt64 to decide whether 64-bit types
 * become Int or Int64.
 */
using System;

namespace xlast2c
{
    class AtlasTypeConverter
    {
        public static string ToStr(AtlasType type)
        {
            switch (type)
            {
                case AtlasType.Byte: return "byte";
                case AtlasType.Float: return "float";
                case AtlasType.Int: return "int";
                case AtlasType.Int64: return "int64";
                case AtlasType.Short: return "short";
                case AtlasType.String: return "string";
                default: return "INVALID";
            }
        }
        public static AtlasType FromStr(string s)
        {
            // Scans every enum value through ToStr, so matching is case-sensitive and "Byte" gives
            // INVALID. A null string matches nothing.
            foreach (AtlasType v in System.Enum.GetValues(typeof(AtlasType)))
            {
                if (s == ToStr(v))
                    return v;
            }
            return AtlasType.INVALID;
        }
        public static AtlasType FromCType(string ctype)
        {
            if (ctype == "double")
                return AtlasType.Float;
            if (ctype == "float")
                return AtlasType.Float;
            if (ctype == "rage::i8")
                return AtlasType.Byte;
            if (ctype == "rage::u8")
                return AtlasType.Byte;
            if (ctype == "rage::i16")
                return AtlasType.Short;
            if (ctype == "rage::u16")
                return AtlasType.Short;
            if (ctype == "rage::i32")
                return AtlasType.Int;
            if (ctype == "rage::u32")
                return AtlasType.Int;
            // With m_NoInt64 set, rage::i64 and rage::u64 map to Int, like the 32-bit types.
            if (AtlasXmlWriter.m_NoInt64)
            {
                if (ctype == "rage::i64")
                    return AtlasType.Int;
                if (ctype == "rage::u64")
                    return AtlasType.Int;
            }
            else
            {
                if (ctype == "rage::i64")
                    return AtlasType.Int64;
                if (ctype == "rage::u64")
                    return AtlasType.Int64;
            }
            // Any other name, such as "int", gives INVALID.
            return AtlasType.INVALID;
        }
    } // class AtlasTypeConverter
} // namespace
