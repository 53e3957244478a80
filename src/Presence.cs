/*
 * Builds one rich presence mode from an XML element. Reset reads its context value, string id and
 * friendly name and loads its localized template. It then adds as members the properties that the
 * en-US template refers to. GetEnum extends the base enum text with a PRESENCE_ID entry.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using System.Diagnostics;

namespace xlast2c
{
    class Presence : Schema
    {
        string m_Name;
        uint m_Id;
        LocalizedString m_LString;
        uint m_StringId;
        public uint GetId() { return (m_Id); }
        public override string GetName() { return ("Presence_" + m_Name.Replace(" ", "")); }
        public string GetTemplateString(string locale)
        {
            return (m_LString[locale]);
        }
        public void Reset(XmlElement mode, PropertyCollection props, LocalizedStringCollection lstrings)
        {
            m_Id = Property.ParseUInt(mode.GetAttribute("contextValue"));
            m_StringId = Property.ParseUInt(mode.GetAttribute("stringId"));
            m_Name = mode.GetAttribute("friendlyName");

            m_LString = lstrings[m_StringId];

            // Matches tokens such as {c5} or {p0x10}: a c or p, then a decimal or hex id. Each id
            // is looked up in props by its text, and unknown ids are ignored, so members follow
            // token order in the en-US string only.
            Regex re = new Regex(@"\{[cp](?<id>(0[xX][0-9a-fA-F]+)|([0-9]+))\}");

            MatchCollection matches = re.Matches(m_LString["en-US"]);

            for(int i = 0; i < matches.Count; i++)
            {
                string fieldname = matches[i].Result("${id}");
                if(props[fieldname] != null)
                    AddMember(props[fieldname]);
            }

            Trace.WriteLine("  " + m_Name);
        }

        public override string GetEnum()
        {
            string ret = base.GetEnum();
            if(String.IsNullOrEmpty(ret) == false)
                ret = ret + "\n";

            ret = ret + "    enum\n";
            ret = ret + "    {\n";
            ret = ret + String.Format("        PRESENCE_ID = {0}\n", GetName().ToUpper());
            ret = ret + "    };";

            return (ret);
        }
        public uint Id
        {
            get { return (m_Id); }
        }
    }
}
