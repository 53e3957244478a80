/*
 * Builds one Presence for each PresenceMode child of GameConfigProject/Presence, in document
 * order, and joins their generated C++ text. Each Presence is reset against the properties and
 * localized strings, so those must be filled before Reset runs. Enumeration and ToCString read the
 * list that the last Reset built.
 */
using System.Collections;
using System.Diagnostics;
using System.Xml;

namespace xlast2c
{
    /// <summary>
    /// One Presence per Presence/PresenceMode element, in document order.
    /// </summary>
    class PresenceCollection
    {
        private ArrayList m_Presences = new ArrayList();

        public void Reset(XmlDocument doc, PropertyCollection props, LocalizedStringCollection lstrings)
        {
            Trace.WriteLine("Collecting presence modes...");
            // A fresh list means a second Reset starts empty and does not append to the modes of
            // the previous document.
            m_Presences = new ArrayList();
            XmlElement gameConfigProj = doc.DocumentElement["GameConfigProject"];
            XmlElement presenceNode = (gameConfigProj != null) ? gameConfigProj["Presence"] : null;
            if (presenceNode == null)
            {
                return;
            }
            foreach (XmlNode node in presenceNode.ChildNodes)
            {
                XmlElement mode = node as XmlElement;
                // Elements under Presence with any other name are skipped.
                if (mode != null && mode.Name == "PresenceMode")
                {
                    Presence p = new Presence();
                    p.Reset(mode, props, lstrings);
                    m_Presences.Add(p);
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            return m_Presences.GetEnumerator();
        }

        /// <summary>
        /// The presence classes joined by a blank line, as MatchingFilterCollection joins its
        /// filters.
        /// </summary>
        public virtual string ToCString()
        {
            string s = "";
            for (int i = 0; i < m_Presences.Count; i++)
            {
                s += ((Presence)m_Presences[i]).ToCString();
                // The separator goes only between entries. Three presences give A, blank line, B,
                // blank line, C, with nothing after C. No presences give an empty string.
                if (i < m_Presences.Count - 1)
                    s += "\n\n";
            }
            return s;
        }
    }
}
