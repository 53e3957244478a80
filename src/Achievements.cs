/*
 * Reads achievement entries from a game-config XML document and turns them into source text for
 * several targets: a C++ Achievements class, a C++ AchievementHashes class and two script enums.
 * Reset must run first. It fills the shared m_Achievements map, keyed and sorted by each entry's
 * Property Id, and the To...String methods read that map, so they list entries by ascending Id.
 * Each entry also keeps its 1-based position in the document, which the generated IdToIndex and
 * IndexToId switches use. ToCEnumString also runs an external hash tool through StringToHash for
 * each name it writes.
 */
using System;
using System.Xml;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;


namespace xlast2c
{
    class Achievements
    {
        /// <summary>
        /// One parsed achievement element: the Property built from the element plus the numeric and
        /// flag attributes Reset reads from it.
        /// </summary>
        public class Achievement
        {
            /// <summary>
            /// Supplies the Id used as the map key and enum value, and the Name that becomes code
            /// identifiers.
            /// </summary>
            public Property m_Prop = null;

            public uint titleStringId = 0;
            public uint descriptionStringId = 0;
            public uint unachievedStringId = 0;
            public bool showUnachieved = false;
            /// <summary>
            /// Holds 1 to 7 for the seven type names Reset recognises; it stays 0 when
            /// achievementType matches none of them.
            /// </summary>
            public uint type = 0;
            public uint cred = 0;
            public uint imageId = 0;

            /// <summary>
            /// Position in the document, 1 for the first element; -1 until Reset numbers the entry.
            /// </summary>
            public int m_Index = -1;
        }

        /// <summary>
        /// Rebuilds the collection from scratch, replacing any earlier one, from
        /// DocumentElement/GameConfigProject/Achievements. If either element is missing, the
        /// null-conditional chain leaves achs null and the collection stays empty.
        /// </summary>
        public void Reset(XmlDocument doc)
        {
            Trace.WriteLine("Collecting achievements...");
            m_Achievements = new System.Collections.Generic.SortedDictionary<uint, Achievement>();
            XmlElement cs = (XmlElement)doc.DocumentElement["GameConfigProject"];
            XmlElement aa = (XmlElement)cs?["Achievements"];
            // Only element children of Achievements are read; a comment or text node is skipped.
            XmlElement achs = (XmlElement)aa?.SelectSingleNode("*");

            // Numbering starts at 1 because index 0 belongs to PLATINUM in the generated IndexToId
            // and IdToIndex.
            int index = 1;

            while (achs != null)
            {
                Achievement ach = new Achievement();
                ach.m_Prop = new Property();
                ach.m_Prop.Reset(achs);

                ach.m_Index = index;

                // A missing attribute makes GetNamedItem return null and throws here; uint.Parse
                // throws on text that is not a non-negative integer.
                ach.titleStringId = uint.Parse(achs.Attributes.GetNamedItem("titleStringId").Value);
                ach.descriptionStringId = uint.Parse(achs.Attributes.GetNamedItem("descriptionStringId").Value);
                ach.unachievedStringId = uint.Parse(achs.Attributes.GetNamedItem("unachievedStringId").Value);
                // Only the exact lower-case text "true" sets the flag; "True" or "1" gives false.
                ach.showUnachieved = achs.Attributes.GetNamedItem("showUnachieved").Value == "true";

                string achievementType = achs.Attributes.GetNamedItem("achievementType").Value;

                ach.type = 0;

                // Matching is case-sensitive. An unknown name only writes a debug line and keeps
                // type 0, so parsing goes on.
                if (achievementType == "Checkpoint")
                    ach.type = 1;
                else
                    if (achievementType == "Completion")
                        ach.type = 2;
                    else
                        if (achievementType == "Event")
                            ach.type = 3;
                        else
                            if (achievementType == "Leveling")
                                ach.type = 4;
                            else
                                if (achievementType == "Other")
                                    ach.type = 5;
                                else
                                    if (achievementType == "Tournament")
                                        ach.type = 6;
                                    else
                                        if (achievementType == "Unlock")
                                            ach.type = 7;
                                        else
                                            Debug.WriteLine("Unknown achievement type: " + achievementType);

                ach.cred = uint.Parse(achs.Attributes.GetNamedItem("cred").Value);
                ach.imageId = uint.Parse(achs.Attributes.GetNamedItem("imageId").Value);

                // Add throws on a duplicate Id. Keying by Id, not by position, is what orders all
                // later output by Id.
                m_Achievements.Add(ach.m_Prop.Id, ach);

                Trace.WriteLine("  " + ach.m_Prop.Name);
                // following-sibling::* picks the next element sibling in document order, skipping
                // text and comments; null after the last one ends the loop.
                achs = (XmlElement)achs.SelectSingleNode("following-sibling::*");
                index++;
            }
        }

        public int GetCount()
        {
            return m_Achievements.Count;
        }

        /// <summary>
        /// Yields Achievement values in ascending Id order, or returns null if Reset has not run.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_Achievements?.Values.GetEnumerator();
        }

        /// <summary>
        /// Builds the C++ Achievements class. Each name becomes an identifier by turning spaces
        /// into underscores and upper-casing, so "First Blood" becomes FIRST_BLOOD, with the
        /// Property Id as its enum value. Under RSG_NP an extra PLATINUM = 0 entry exists, so COUNT
        /// is one larger there: three achievements give COUNT = 4 under RSG_NP and 3 otherwise.
        /// </summary>
        public virtual string ToCString()
        {
            string result = "";
            result += "class Achievements\n{\n";

            result += "public:\n";
            result += "    enum\n    {\n";
            result += "#if RSG_NP\n";
            result += string.Format("        COUNT = {0}\n", m_Achievements.Count + 1);
            result += "#else\n";
            result += string.Format("        COUNT = {0}\n", m_Achievements.Count);
            result += "#endif //RSG_NP\n";
            result += "    };\n";

            result += "    enum\n    {\n";
            result += "#if RSG_NP\n";
            result += "        PLATINUM = 0,\n";
            result += "#endif //RSG_NP\n";
            var enumi = m_Achievements.GetEnumerator();
            while (enumi.MoveNext())
            {
                Property p = enumi.Current.Value.m_Prop;
                string nameInCode = p.Name.Replace(" ", "_").ToUpper();
                result += string.Format("        {0} = {1},\n", nameInCode, p.Id);
            }
            result += "    };\n\n";

            // For elements with Ids 5 and then 2 in the document, the cases list Id 2 first.
            // IdToIndex(2) returns 2 and IdToIndex(5) returns 1; unmatched input returns -1.
            if (m_Achievements.Count > 0)
            {

                result += "    static int IdToIndex(const int achId)\n";
                result += "    {\n";
                result += "        switch(achId)\n";
                result += "        {\n";
                result += "#if RSG_NP \n";
                // PLATINUM takes index 0, which no entry shares because Reset numbers from 1.
                result += "        case PLATINUM: return 0;\n";
                result += "#endif\n";
                enumi = m_Achievements.GetEnumerator();
                while (enumi.MoveNext())
                {
                    Achievement ach = enumi.Current.Value;
                    string nameInCode = ach.m_Prop.Name.Replace(" ", "_").ToUpper();
                    result += string.Format("        case {0}: return {1};\n", nameInCode, ach.m_Index);
                }
                result += "        }\n";
                result += "        return -1;\n";
                result += "    }\n";
                result += "\n";
                result += "    static int IndexToId(const int index)\n";
                result += "    {\n";
                result += "        switch(index)\n";
                result += "        {\n";
                result += "#if RSG_NP \n";
                result += "        case 0: return PLATINUM;\n";
                result += "#endif\n";
                enumi = m_Achievements.GetEnumerator();
                while (enumi.MoveNext())
                {
                    Achievement ach = enumi.Current.Value;
                    string nameInCode = ach.m_Prop.Name.Replace(" ", "_").ToUpper();
                    result += string.Format("        case {0}: return {1};\n", ach.m_Index, nameInCode);
                }
                result += "        }\n";
                result += "        return -1;\n";
                result += "    }\n";

                result += " \n";
                // IdToChar returns the identifier as text, so FIRST_BLOOD yields "FIRST_BLOOD".
                // With entries, it is emitted only inside the __STEAM_BUILD block.
                result += "#if __STEAM_BUILD\n";
                result += "\t" + "static const char* IdToChar(const int achId)\n";
                result += "\t" + "{\n";
                result += "\t\t" + "switch(achId)\n";
                result += "\t\t" + "{\n";
                enumi = m_Achievements.GetEnumerator();
                while (enumi.MoveNext())
                {
                    Achievement ach = enumi.Current.Value;
                    string nameInCode = ach.m_Prop.Name.Replace(" ", "_").ToUpper();
                    result += string.Format("   \t     case {0}: return \"{1}\";\n", nameInCode, nameInCode);
                }
                result += "\t\t" + "}\n";
                result += "\t\t" + "return \"\";\n";
                result += "}\n";
                result += "#endif\n";
            }
            else
            {
                // With no entries, stubs keep the same three function names so callers still
                // compile. Here IdToChar sits outside any __STEAM_BUILD guard.
                result += "    static int IdToIndex(const int /*achId*/)\n";
                result += "    {\n";
                result += "        return -1;\n";
                result += "    }\n\n";
                result += "    static int IndexToId(const int /*achId*/)\n";
                result += "    {\n";
                result += "        return -1;\n";
                result += "    }\n";
                result += "    static const char* IdToChar(const int /*achId*/)\n";
                result += "    {\n";
                result += "        return \"\";\n";
                result += "    }\n";
            }
            result += "};\n";
            return result;
        }

        /// <summary>
        /// The hash tool that StringToHash runs; the command line's -cmdhash sets it.
        /// </summary>
        public string m_CmdHashPath = "X:\\payne\\src\\dev\\rage\\tools\\base\\exes\\cmdhash.exe";

        /// <summary>
        /// Gets a hash string by running an external tool with the name, escaping backslashes and
        /// quotes for the command line. If the tool has not exited within two seconds, it is
        /// killed and the literal "0" is returned. The tool's output is appended after "0x" as it
        /// stands, including any trailing newline.
        /// </summary>
        public string StringToHash(string str)
        {
            string result = "0";
            ProcessStartInfo startInfo = new ProcessStartInfo(m_CmdHashPath);
            startInfo.RedirectStandardOutput = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.UseShellExecute = false;
            // Backslashes are doubled before quotes are escaped, so the backslash added before a
            // quote is not itself doubled. The name a"b gives -name "a\"b" -hex.
            startInfo.Arguments = "-name \"" + (str ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\" -hex";
            // Process.Start throws if the executable is not present at that path.
            Process p = Process.Start(startInfo);
            StreamReader reader = p.StandardOutput;
            // Waits at most 2000 ms. HasExited then decides between reading the output and killing
            // the process.
            p.WaitForExit(2000);

            if (p.HasExited)
                result = "0x" + reader.ReadToEnd();
            else
                p.Kill();
            p.Dispose();
            return result;
        }

        /// <summary>
        /// Builds the C++ AchievementHashes class, mapping each enum value to the hash of its
        /// upper-cased identifier and back. Each name is hashed twice and PLATINUM twice, so three
        /// achievements start eight processes, each able to wait up to two seconds. The hash text
        /// goes into the case labels exactly as StringToHash returns it.
        /// </summary>
        public virtual string ToCEnumString()
        {
            string result = "";
            result += "class AchievementHashes\n{\n";
            result += "public:\n";

            if (m_Achievements.Count > 0)
            {
                result += "    static int IdToHash(const int achId)\n";
                result += "    {\n";
                result += "        switch(achId)\n";
                result += "        {\n";
                result += "#if RSG_NP \n";
                result += string.Format("        case Achievements::PLATINUM: return {0};\n", StringToHash("PLATINUM"));
                result += "#endif\n";

                SortedDictionary<uint, Achievement>.Enumerator enumi = m_Achievements.GetEnumerator();
                while (enumi.MoveNext())
                {
                    Achievement ach = enumi.Current.Value;
                    string nameInCode = ach.m_Prop.Name.Replace(" ", "_").ToUpper();
                    result += string.Format("        case Achievements::{0}: return {1};\n", nameInCode, StringToHash(nameInCode));
                }
                result += "        }\n";
                result += "        return -1;\n";
                result += "    }\n";

                result += "\n";
                result += "    static int HashToId(const int index)\n";
                result += "    {\n";
                result += "        switch(index)\n";
                result += "        {\n";
                result += "#if RSG_NP \n";
                result += string.Format("        case {0}: return Achievements::PLATINUM;\n", StringToHash("PLATINUM"));
                result += "#endif\n";

                enumi = m_Achievements.GetEnumerator();
                while (enumi.MoveNext())
                {
                    Achievement ach = enumi.Current.Value;
                    string nameInCode = ach.m_Prop.Name.Replace(" ", "_").ToUpper();
                    result += string.Format("        case {0}: return Achievements::{1};\n", StringToHash(nameInCode), nameInCode);
                }
                result += "        }\n";
                result += "        return -1;\n";
                result += "    }\n";
            }
            else
            {
                // With no entries, both lookups are stubs returning -1, and no hash process is
                // started.
                result += "    static int IdToHash(const int /*achId*/)\n";
                result += "    {\n";
                result += "        return -1;\n";
                result += "    }\n\n";
                result += "    static int HashToId(const int /*achId*/)\n";
                result += "    {\n";
                result += "        return -1;\n";
                result += "    }\n";
            }

            result += "};\n";
            return result;
        }

        /// <summary>
        /// Builds script source with ACHIEVEMENT_ENUM and two name lookups. PLATINUM appears only
        /// inside generated comments, yet ACHIEVEMENT_COUNT is still Count + 1, so two achievements
        /// give ACHIEVEMENT_COUNT = 3.
        /// </summary>
        public virtual string ToEnumString()
        {
            string result = "    ";
            result += "\n";
            result += "USING \"commands_misc.sch\"    \n";
            result += "    \n";

            result += "//PURPOSE\n";
            result += "//   Enum with all achievements ids.\n";
            result += "ENUM ACHIEVEMENT_ENUM\n";
            result += "// REMEMBER THAT IN PS3 THERE IS ONE EXTRA ACHIEVEMENT\n";
            result += "// #IF RSG_NP\n";
            result += "//        PLATINUM = 0,\n";
            result += "// #ENDIF //RSG_NP\n";
            var enumi = m_Achievements.GetEnumerator();
            while (enumi.MoveNext())
            {
                Property p = enumi.Current.Value.m_Prop;
                string nameInCode = p.Name.Replace(" ", "_").ToUpper();
                result += string.Format("        {0} = {1},\n", nameInCode, p.Id);
            }

            result += string.Format("    ACHIEVEMENT_COUNT = {0}\n", m_Achievements.Count + 1);
            result += "ENDENUM\n\n";

            result += string.Format("\t//PURPOSE\n");
            result += string.Format("\t//   Returns the achievement enum given the name.\n");
            result += string.Format("\tFUNC ACHIEVEMENT_ENUM GET_ACHIEVEMENT_ENUM_BY_NAME_HASH(INT nameHash)\n");
            enumi = m_Achievements.GetEnumerator();

            int achIndx = 0;
            while (enumi.MoveNext())
            {
                Property p = enumi.Current.Value.m_Prop;
                // The hashed string keeps the original case with spaces as underscores, while the
                // returned enum is upper-cased. "First Blood" is matched by
                // GET_HASH_KEY("First_Blood") and returns FIRST_BLOOD.
                string nameOfString = p.Name.Replace(" ", "_");
                string nameOfEnum = p.Name.Replace(" ", "_").ToUpper();

                string sIF = "ELIF";
                // The first test opens with IF and the rest chain with ELIF. With no achievements,
                // there is no IF and no ENDIF.
                if (achIndx == 0)
                {
                    sIF = "IF";
                }
                achIndx++;

                result += string.Format("\t\t{2} GET_HASH_KEY(\"{0}\") = nameHash\n\t\t\tRETURN {1}\n", nameOfString, nameOfEnum, sIF);
            }
            if (achIndx > 0)
            {
                result += "\t\tENDIF\n";
            }
            // A hash that matches no name falls through to ACHIEVEMENT_COUNT, which serves as the
            // not-found result.
            result += "\n\t\tRETURN ACHIEVEMENT_COUNT\n";
            result += "\tENDFUNC\n\n";

            result += string.Format("\t//PURPOSE\n");
            result += string.Format("\t//   Hash the given string for getting the achievement.\n");
            result += string.Format("\tFUNC ACHIEVEMENT_ENUM GET_ACHIEVEMENT_ENUM_BY_NAME_STRING(STRING lbName)\n");
            result += "\n\t\tINT nameHash = GET_HASH_KEY(lbName)\n";
            result += "\t\tRETURN GET_ACHIEVEMENT_ENUM_BY_NAME_HASH(nameHash)\n";
            result += "\tENDFUNC\n";

            return result;
        }

        /// <summary>
        /// Builds a script enum whose first member, ACHIEVEMENT_NUM_ACHIEVEMENTS, is the plain
        /// count with no PLATINUM adjustment. Each identifier follows with an ACHIEVEMENT_ prefix
        /// and its Id as value.
        /// </summary>
        public virtual string ToRageScriptString()
        {
            string result = "";
            result += "ENUM ACHIEVEMENTS\n";
            result += string.Format("    ACHIEVEMENT_NUM_ACHIEVEMENTS = {0},\n", m_Achievements.Count);

            SortedDictionary<uint, Achievement>.Enumerator enumi = m_Achievements.GetEnumerator();
            // The loop runs Count times and advances the enumerator once per pass, so it never
            // reads past the end. Only the last entry gets no trailing comma.
            for (int i = 0; i < m_Achievements.Count; i++)
            {
                enumi.MoveNext();
                Property p = enumi.Current.Value.m_Prop;
                string nameInCode = p.Name.Replace(" ", "_").ToUpper();
                result += string.Format("    ACHIEVEMENT_{0} = {1}", nameInCode, p.Id);
                if (i < m_Achievements.Count - 1)
                    result += ",\n";
                else
                    result += "\n";
            }
            result += "ENDENUM\n";
            return result;
        }

        /// <summary>
        /// Filled by Reset and null before it, so GetCount and the To...String methods need Reset
        /// to have run first.
        /// </summary>
        SortedDictionary<uint, Achievement> m_Achievements;



    } // Achievements class
} // namespace
