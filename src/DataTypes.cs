/*
 * Holds the numeric data-type codes and property-ID masks, and maps a type code to the C type,
 * field type or leaderboard column type string used in generated code. Property IDs pack the type
 * into the top four bits and the ID into the low fifteen.
 */
namespace xlast2c
{
	internal class DataTypes
	{
		public const uint XUSER_DATA_TYPE_INVALID = unchecked((uint)-1);
		public const uint XUSER_DATA_TYPE_CONTEXT = 0;
		public const uint XUSER_DATA_TYPE_INT32 = 1;
		public const uint XUSER_DATA_TYPE_INT64 = 2;
		public const uint XUSER_DATA_TYPE_DOUBLE = 3;
		public const uint XUSER_DATA_TYPE_UNICODE = 4;
		public const uint XUSER_DATA_TYPE_FLOAT = 5;
		public const uint XUSER_DATA_TYPE_BINARY = 6;
		public const uint XUSER_DATA_TYPE_DATETIME = 7;

		public const uint X_CONTEXT_GAME_MODE_ID = 32779;

		public const uint X_PROPERTY_TYPE_MASK = 0xF0000000;
		public const uint X_PROPERTY_SCOPE_MASK = 0x00008000;
		public const uint X_PROPERTY_ID_MASK = 0x00007FFF;

		/// <summary>
		/// E.g. 0x10000005 gives 1.
		/// </summary>
		public static uint GetTypeFromId(uint itemId)
		{
			return (itemId & X_PROPERTY_TYPE_MASK) >> 28;
		}

		/// <summary>
		/// E.g. type 1 and ID 5 give 0x10000005. Type bits above four and ID bits above fifteen are
		/// dropped, and the scope bit is never set.
		/// </summary>
		public static uint MakePropertyId(uint type, uint id)
		{
			return (((type) << 28) & X_PROPERTY_TYPE_MASK) | ((id) & X_PROPERTY_ID_MASK);
		}

		/// <summary>
		/// Unicode, binary and datetime have no mapping here and give the unknown marker; context
		/// maps the same as INT32.
		/// </summary>
		public static string GetTypeStrFromType(uint type)
		{
			switch (type)
			{
				case XUSER_DATA_TYPE_CONTEXT: return "rage::u32";
				case XUSER_DATA_TYPE_INT32: return "rage::u32";
				case XUSER_DATA_TYPE_INT64: return "rage::u64";
				case XUSER_DATA_TYPE_DOUBLE: return "double";
				case XUSER_DATA_TYPE_FLOAT: return "float";
			}

			return "**UNKNOWN_TYPE**";
		}

		public static string GetFieldTypeStrFromType(uint type)
		{
			switch (type)
			{
				case XUSER_DATA_TYPE_CONTEXT: return "FIELDTYPE_INT32";
				case XUSER_DATA_TYPE_INT32: return "FIELDTYPE_INT32";
				case XUSER_DATA_TYPE_INT64: return "FIELDTYPE_INT64";
				case XUSER_DATA_TYPE_DOUBLE: return "FIELDTYPE_DOUBLE";
				case XUSER_DATA_TYPE_FLOAT: return "FIELDTYPE_FLOAT";
			}

			return "FIELDTYPE_INVALID";
		}

		public static string GetColumnTypeStrFromType(uint type, eLeaderboardtypes leaderboardType)
		{
			string returnValue = "";

			// Clan boards get this prefix on every result, including the invalid one, e.g.
			// CLAN_LBCOLUMNTYPE_INT64.
			if (leaderboardType == eLeaderboardtypes.LEADERBOARD_TYPE_CLAN)
			{
				returnValue = "CLAN_";
			}

			switch (type)
			{
				case XUSER_DATA_TYPE_CONTEXT: return returnValue + "LBCOLUMNTYPE_INT32";
				case XUSER_DATA_TYPE_INT32: return returnValue + "LBCOLUMNTYPE_INT32";
				case XUSER_DATA_TYPE_INT64: return returnValue + "LBCOLUMNTYPE_INT64";
				case XUSER_DATA_TYPE_DOUBLE: return returnValue + "LBCOLUMNTYPE_DOUBLE";
				case XUSER_DATA_TYPE_FLOAT: return returnValue + "LBCOLUMNTYPE_FLOAT";
			}

			return returnValue + "LBCOLUMNTYPE_INVALID";
		}
	}
}
