using System;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;

namespace xlast2c
{
    /// <summary>
    /// One context, property, achievement or gamer picture: a friendly name, an id whose top four
    /// bits give the data type, and, for a context, its named values in document order.
    /// </summary>
    class Property
    {
        /// <summary>
        /// One named value of a context: the number it stands for and the id of its localized
        /// string.
        /// </summary>
        public class PropertyValue
        {
            uint m_Value;
            uint m_StringId;

            public PropertyValue(uint value, uint stringId)
            {
                m_Value = value;
                m_StringId = stringId;
            }
            public uint GetValue()
            {
                return m_Value;
            }
            public uint GetStringId()
            {
                return m_StringId;
            }
        }

        string m_Name;
        uint m_Id;
        OrderedDictionary m_Values = new OrderedDictionary();

        public bool IsUsedInLeaderboard;

        public string Name { get { return m_Name; } }
        public uint Id { get { return m_Id; } }
        public byte Type { get { return (byte)DataTypes.GetTypeFromId(m_Id); } }
        public string TypeStr { get { return DataTypes.GetTypeStrFromType(Type); } }

        /// <summary>
        /// Reads friendlyName and id, and a named value from each ContextValue child.
        /// </summary>
        public void Reset(XmlElement element)
        {
            Reset(element.GetAttribute("friendlyName"), ParseUInt(element.GetAttribute("id")));
            AddValues(element, "ContextValue", "value");
        }

        public void Reset(string name, uint id)
        {
            m_Name = name;
            m_Id = id;
            m_Values = new OrderedDictionary();
        }

        /// <summary>
        /// Adds a named value for each child element called childName, its number taken from the
        /// valueAttribute attribute, its name from friendlyName (without spaces when removeSpaces
        /// is set) and its string from stringId.
        /// </summary>
        public void AddValues(XmlElement parent, string childName, string valueAttribute, bool removeSpaces = false)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child != null && child.Name == childName)
                {
                    PropertyValue value = new PropertyValue(ParseUInt(child.GetAttribute(valueAttribute)), ParseUInt(child.GetAttribute("stringId")));
                    string name = child.GetAttribute("friendlyName");
                    m_Values.Add(removeSpaces ? name.Replace(" ", "") : name, value);
                }
            }
        }

        public bool HasValues()
        {
            return m_Values.Count > 0;
        }

        public int NumValues()
        {
            return m_Values.Count;
        }

        /// <summary>
        /// Keys are the values' friendly names and values their PropertyValue. Null when there
        /// are no values.
        /// </summary>
        public IDictionaryEnumerator GetValues()
        {
            if (!HasValues())
            {
                return null;
            }
            return m_Values.GetEnumerator();
        }

        /// <summary>
        /// Decimal, or hexadecimal after a 0x prefix.
        /// </summary>
        public static uint ParseUInt(string s)
        {
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return Convert.ToUInt32(s.Substring(2), 16);
            }
            return uint.Parse(s);
        }

        public string GetFieldIdName()
        {
            return "FIELD_ID_" + m_Name.Replace(" ", "_").ToUpper();
        }

        public string GetColumnIdName()
        {
            return "COLUMN_ID_" + m_Name.Replace(" ", "_").ToUpper();
        }

        public string GetFieldName()
        {
            return m_Name;
        }
    }
}
