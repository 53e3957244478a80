/*
 * Builds one MatchingFilter per child element under GameConfigProject/Matchmaking/Queries, in
 * document order. Each filter is given the caller's properties plus a player-type
 * PropertyCollection created in Reset, and the collection then joins the filters' C or RageScript
 * text. Reset must run before either string method, because the list is null until then.
 */
namespace xlast2c
{
    internal class MatchingFilterCollection
    {
        private System.Collections.ArrayList m_Filters = null;

        public void Reset(System.Xml.XmlDocument doc, PropertyCollection props)
        {
            // The element indexer returns the first child with that name, so GameConfigProject
            // must sit directly under the root. If any level is missing, the later nodes stay null
            // and the list ends up empty.
            System.Xml.XmlElement root = (System.Xml.XmlElement)(doc.DocumentElement["GameConfigProject"]);
            System.Xml.XmlElement matchMakingNode = (root != null) ? root["Matchmaking"] : null;
            System.Xml.XmlElement filtersNode = (matchMakingNode != null) ? matchMakingNode["Queries"] : null;
            System.Xml.XmlElement constsNode = (matchMakingNode != null) ? matchMakingNode["Constants"] : null;
            // Picks the first child element of Queries, which starts the sibling walk below.
            System.Xml.XmlElement iterator = (filtersNode != null) ? (System.Xml.XmlElement)filtersNode.SelectSingleNode("*") : null;

            // create a fake property collection
            PropertyCollection fake_props = new PropertyCollection(eLeaderboardtypes.LEADERBOARD_TYPE_PLAYER);

            System.Diagnostics.Trace.WriteLine("Collecting matchmaking queries...");
            // A new list is created on each call, so calling Reset again replaces the earlier
            // filters instead of adding to them.
            m_Filters = new System.Collections.ArrayList();
            // Only element siblings are walked, so a comment or text node between queries is
            // skipped.
            for (; iterator != null; iterator = (System.Xml.XmlElement)iterator.SelectSingleNode("following-sibling::*"))
            {
                MatchingFilter mf = new MatchingFilter();
                mf.Reset(iterator, props, fake_props);
                m_Filters.Add(mf);
            }
        }

        public virtual string ToCString()
        {
            string s = "";
            for (int i = 0; i < m_Filters.Count; i++)
            {
                s += ((MatchingFilter)m_Filters[i]).ToCString();
                // The blank-line separator goes only between entries, so three filters get two
                // separators and none trail the last one.
                if (i < m_Filters.Count - 1)
                    s += "\n\n";
            }

            return s;
        }

        public virtual string ToRageScriptString()
        {
            string s = "";
            for (int i = 0; i < m_Filters.Count; i++)
            {
                s += ((MatchingFilter)m_Filters[i]).ToRageScriptString();
                // This uses the same joining rule as ToCString, so no filters give an empty string
                // and one filter gives its text alone.
                if (i < m_Filters.Count - 1)
                    s += "\n\n";
            }

            return s;
        }
    }
}
