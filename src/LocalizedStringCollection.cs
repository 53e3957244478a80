/*
 * Loads localized strings and the list of supported locales from the LocalizedStrings element of
 * an XML project document. Reset rebuilds both from one document; Append then adds the strings of
 * further documents to the same table, giving clashing ids new keys. Strings are kept by numeric
 * id and can be looked up by id, found by friendly name, or enumerated along with the locales.
 */
using System.Collections;
using System.Xml;
using System.Diagnostics;
using System;

namespace xlast2c
{
    //
    // This class represents a collection of localized strings
    //
    class LocalizedStringCollection
    {
        /// <summary>
        /// Maps uint ids, parsed from each string's id attribute, to LocalizedString objects; null
        /// until Reset runs.
        /// </summary>
        private Hashtable m_htTranslations;
        /// <summary>
        /// Locale names in document order, filled only by Reset; Append leaves it unchanged.
        /// </summary>
        private ArrayList m_aLocales;

        #region Public methods
        //
        // This method resets the data member
        //
        public void Reset(XmlDocument doc)
        {
            Trace.WriteLine("Collecting strings...");
            XmlElement gameConfigProj = doc.DocumentElement["GameConfigProject"];

            // Reset needs GameConfigProject and LocalizedStrings to exist, since both are
            // dereferenced with no null check.
            XmlElement locStrings = gameConfigProj["LocalizedStrings"];

            XmlElement locNode = (XmlElement)locStrings.SelectSingleNode("*");

            // The first pass over the children collects SupportedLocale elements; the second pass,
            // from the first child again, reads LocalizedString elements.
            m_aLocales = new ArrayList();
            while (locNode != null)
            {
                if (locNode.Name == "SupportedLocale")
                {
                    string locale = locNode.Attributes.GetNamedItem("locale").Value;

                    m_aLocales.Add(locale);
                }

                locNode = (XmlElement)locNode.SelectSingleNode("following-sibling::*");
            }

            m_htTranslations = new Hashtable();
            locNode = (XmlElement)locStrings.SelectSingleNode("*");
            while (locNode != null)
            {
                if (locNode.Name == "LocalizedString")
                {
                    XmlAttribute nameAttr = (XmlAttribute)locNode.Attributes.GetNamedItem("id");

                    // In Reset a repeated id overwrites the earlier string, because the key is
                    // assigned without a check; only Append looks for clashes.
                    uint key = Property.ParseUInt(nameAttr.Value);

                    LocalizedString locStr = new LocalizedString();
                    locStr.Reset(locNode);

                    m_htTranslations[key] = locStr;
                }

                locNode = (XmlElement)locNode.SelectSingleNode("following-sibling::*");
            }
        }

        // This method appends the data specified
        public void Append(XmlDocument doc)
        {
            Trace.WriteLine("Collecting additional appended strings...");

            // Append expects Reset to have run first, because it adds to the table that Reset
            // creates.
            XmlElement gameConfigProj = doc.DocumentElement["GameConfigProject"];

            XmlElement locStrings = gameConfigProj["LocalizedStrings"];

            XmlElement locNode = (XmlElement)locStrings.SelectSingleNode("*");

            locNode = (XmlElement)locStrings.SelectSingleNode("*");
            while (locNode != null)
            {
                if (locNode.Name == "LocalizedString")
                {
                    XmlAttribute nameAttr = (XmlAttribute)locNode.Attributes.GetNamedItem("id");

                    uint key = Property.ParseUInt(nameAttr.Value);

                    // On an id clash the key is multiplied by 1000 until it is free. For example,
                    // 42 becomes 42000, and 0 becomes 1000. The uint product wraps on overflow.
                    while (m_htTranslations.Contains(key))
                    {
                        Trace.WriteLine(String.Format("Loc string hash collision detected for id {0} - {1}",
                                                key,
                                                ((XmlAttribute)locNode.Attributes.GetNamedItem("friendlyName")).Value));
                        key = (0 == key) ? 1000 : key * 1000;
                    }

                    LocalizedString locStr = new LocalizedString();
                    locStr.Reset(locNode);

                    // The string is stored under the first free key, so its id can differ from the
                    // one in the document.
                    m_htTranslations[key] = locStr;
                }

                locNode = (XmlElement)locNode.SelectSingleNode("following-sibling::*");
           }
        }
        //
        // index access into the data member
        //
        public LocalizedString this[uint id]
        {
            // A missing id returns null, as Hashtable does for an absent key.
            get { return (LocalizedString)m_htTranslations[id]; }
        }

        //
        // Method to access string ids by name
        //
        public bool GetNamedStringId(string name, out uint id)
        {
            // On a miss the method returns false with id left at 0.
            id=0;
            IDictionaryEnumerator val = m_htTranslations.GetEnumerator();
            val.Reset();
            
            // This is a linear scan in Hashtable order, so if two strings share a friendly name,
            // which id is returned is not fixed.
            while (val.MoveNext())
            {
                LocalizedString locStr = (LocalizedString)val.Value;
                if (locStr.m_Name == name)
                {
                    id = (uint)val.Key;
                    return true;
                }
            }
            return false;
        }

        //
        // This method returns an IDictionaryEnumerator that can be used to enumerate all the Key - value pairs
        //
        public IDictionaryEnumerator GetValues() 
        { 
            // Both getters return null before Reset instead of an empty enumerator, so callers
            // must check for null.
            if (m_htTranslations == null)
                return null;

            return m_htTranslations.GetEnumerator(); 
        }

        //
        // This method returns a IEnumerator that can be used to enumerate all locales
        //
        public IEnumerator GetLocales() 
        { 
            if (m_aLocales == null)
                return null;

            return m_aLocales.GetEnumerator(); 
        }
        #endregion
    }
}
