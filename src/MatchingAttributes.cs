/*
 * Collects the session attributes that matchmaking advertises. Reset walks each element child of
 * GameConfigProject/Matchmaking/Schema and adds the property whose id matches that child's id
 * attribute, so props must already be filled.
 */
using System.Diagnostics;
using System.Xml;

namespace xlast2c
{
    /// <summary>
    /// The session attributes that matchmaking advertises: one field per child of
    /// Matchmaking/Schema, taken from the properties by its id.
    /// </summary>
    class MatchingAttributes : Schema
    {
        public static string GetNameStatic()
        {
            return "MatchingAttributes";
        }

        public override string GetName()
        {
            return GetNameStatic();
        }

        public void Reset(XmlDocument doc, PropertyCollection props)
        {
            Trace.WriteLine("Collecting matchmaking attributes...");
            XmlElement gameConfigProj = doc.DocumentElement["GameConfigProject"];
            XmlElement matchmaking = (gameConfigProj != null) ? gameConfigProj["Matchmaking"] : null;
            XmlElement schema = (matchmaking != null) ? matchmaking["Schema"] : null;
            // If GameConfigProject, Matchmaking or Schema is missing, the schema ends up with no
            // members instead of failing.
            if (schema == null)
            {
                return;
            }
            foreach (XmlNode node in schema.ChildNodes)
            {
                XmlElement attribute = node as XmlElement;
                if (attribute != null)
                {
                    // The indexer parses the id as decimal, or as hex after 0x, and gives null for
                    // an id that no property has.
                    AddMember(props[attribute.GetAttribute("id")]);
                }
            }
        }
    }
}
