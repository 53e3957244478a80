using System.Collections;
using System.Xml;
using System.Diagnostics;
using System;

namespace xlast2c
{
    //
    // This class represents one localized string with multiple translations
    //
    class LocalizedString
    {
        /// <summary>
        /// Maps a locale string to its translated text. A repeated locale keeps its last
        /// translation.
        /// </summary>
        private Hashtable m_htStrings;
        public String m_Name;

        #region Public Member Functions
        //
        // This method resets the data member from the specified node
        //
        public void Reset(XmlElement localizedString)
        {
            // Throws if friendlyName is missing, since GetNamedItem would return null.
            m_Name = localizedString.Attributes.GetNamedItem("friendlyName").Value;
            m_htStrings = new Hashtable();

            // Only element children are read; a comment or text node under the string is skipped.
            XmlElement translationNode = (XmlElement)localizedString.SelectSingleNode("*");
            Trace.WriteLine("  " + m_Name);
            while (translationNode != null)
            {
                if (translationNode.Name == "Translation")
                {
                    string locale = translationNode.Attributes.GetNamedItem("locale").Value;
                    m_htStrings[locale] = translationNode.InnerText;

                    Trace.WriteLine(String.Format("    {0} : \"{1}\"", locale, translationNode.InnerText));
                }

                translationNode = (XmlElement)translationNode.SelectSingleNode("following-sibling::*");
            }
        }
        //
        // Index access to access the data member
        //
        public String this[string locale]
        {
            // Gives null for a locale that has no translation.
            get { return (String)m_htStrings[locale]; }
        }
        #endregion
    }
}
