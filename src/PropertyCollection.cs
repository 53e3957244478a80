/*
 * Collects every context and property element, then appends two synthetic contexts, GAME_MODE and
 * PRESENCE, whose values come from the GameModes and Presence sections. Members keep the order
 * they were added in, which is also the order of the generated FieldId enum. The indexer and
 * FindByName search that list from the start and return the first match, or null. Reset must run
 * before the other collections that look properties up.
 */
using System.Diagnostics;
using System.Xml;

namespace xlast2c
{
    /// <summary>
    /// Every context and property of the configuration file, plus the GAME_MODE and PRESENCE
    /// system contexts. It is generated as the C++ class SchemaBase, which holds the FieldId enum
    /// that every other generated class derives and uses.
    /// </summary>
    class PropertyCollection : Schema
    {
        /// <summary>
        /// This is the id of the synthetic PRESENCE context, and it goes into FieldId like any
        /// other member.
        /// </summary>
        public const uint X_CONTEXT_PRESENCE_ID = 0x8001;

        eLeaderboardtypes m_LeaderboardType;

        public PropertyCollection(eLeaderboardtypes leaderboardType)
        {
            m_LeaderboardType = leaderboardType;
        }

        public override string GetName()
        {
            return "SchemaBase";
        }

        /// <summary>
        /// The generated SchemaBase is the base class itself, so it does not derive from
        /// SchemaBase.
        /// </summary>
        protected override bool InheritSchemaBase()
        {
            return false;
        }

        public void Reset(XmlDocument doc)
        {
            Trace.WriteLine("Collecting contexts and properties...");
            // GameConfigProject is required here. Unlike in MatchingAttributes, a missing one
            // throws at the first indexer use below.
            XmlElement gameConfigProj = doc.DocumentElement["GameConfigProject"];

            AddChildren(gameConfigProj["Contexts"]);
            AddChildren(gameConfigProj["Properties"]);

            Property gameMode = new Property();
            gameMode.Reset("GAME_MODE", DataTypes.X_CONTEXT_GAME_MODE_ID);
            if (gameConfigProj["GameModes"] != null)
            {
                gameMode.AddValues(gameConfigProj["GameModes"], "GameMode", "value");
            }
            // GAME_MODE is added even when there is no GameModes section, so its FieldId entry is
            // present in every output.
            AddMember(gameMode);

            Property presence = new Property();
            presence.Reset("PRESENCE", X_CONTEXT_PRESENCE_ID);
            if (gameConfigProj["Presence"] != null)
            {
                // Named as Presence.GetName names the mode, so its PRESENCE_ID matches.
                presence.AddValues(gameConfigProj["Presence"], "PresenceMode", "contextValue", true);
            }
            AddMember(presence);
        }

        private void AddChildren(XmlElement section)
        {
            if (section == null)
            {
                return;
            }
            foreach (XmlNode node in section.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element != null)
                {
                    Property prop = new Property();
                    prop.Reset(element);
                    AddMember(prop);
                    Trace.WriteLine("  " + prop.Name);
                }
            }
        }

        /// <summary>
        /// The member whose id equals the parsed id text, or null.
        /// </summary>
        public Property this[string id]
        {
            get
            {
                // The texts 0x10000001 and 268435457 find the same member, because ParseUInt reads
                // hex after 0x and decimal otherwise. An empty or malformed id throws.
                uint uiId = Property.ParseUInt(id);
                for (int i = 0; i < GetFieldCount(); i++)
                {
                    if (GetField(i).Id == uiId)
                    {
                        return GetField(i);
                    }
                }
                return null;
            }
        }

        public Property FindByName(string name)
        {
            for (int i = 0; i < GetFieldCount(); i++)
            {
                if (GetField(i).Name == name)
                {
                    return GetField(i);
                }
            }
            return null;
        }

        protected override string GetFieldIdEnum()
        {
            string s = "    enum FieldId\n    {\n";
            for (int i = 0; i < GetFieldCount(); i++)
            {
                Property prop = GetField(i);
                // A property named Top Score with id 268435457 gives FIELD_ID_TOP_SCORE =
                // 0x10000001, with the id as eight lowercase hex digits.
                s += string.Format("        {0} = 0x{1:x8},\n", prop.GetFieldIdName(), prop.Id);
            }
            s += "    };\n";
            return s;
        }
    }
}
