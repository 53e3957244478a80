/*
 * Turns schema definitions into C++ class source text and script enum text. Schema keeps an
 * ordered list of Property members, where a member's list position is its field index. Its virtual
 * string builders (enums, constructor body, accessors, raw-byte field storage) are joined by
 * ToCString into one class, by ToEnumString into script enums, and by ToRageScriptString into
 * ENUM/ENDENUM blocks. Leaderboard reads a stats view XmlElement and overrides most builders to
 * emit id tables instead of field storage. A Leaderboard must have Reset called before any output
 * method, since its name and column list are only set there.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace xlast2c
{
    abstract class Schema
    {
        public const int X_CONTEXT_GAME_TYPE = 0x800A;

        /// <summary>
        /// Supplies the generated C++ class name, which also prefixes the script enum names and is
        /// compared with MatchingAttributes.GetNameStatic() to decide whether field-name accessors
        /// are emitted.
        /// </summary>
        public abstract string GetName();

        /// <summary>
        /// When true, ToCString writes the class as deriving publicly from SchemaBase; otherwise it
        /// writes a class with no base.
        /// </summary>
        protected virtual bool InheritSchemaBase()
        {
            return true;
        }

		/// <summary>
		/// Null properties and properties already in the list are ignored, so each member holds one
		/// field index that stays fixed as later members are added.
		/// </summary>
		public void AddMember(Property prop)
        {
            if(prop!=null && !m_Members.Contains(prop))
            {
                m_Members.Add(prop);
            }
        }
        /// <summary>
        /// Casts the ArrayList entry back to Property; an index outside 0..count-1 throws.
        /// </summary>
        public Property GetField(int index)
        {
            return ((Property) m_Members[index]);
        }
        public int GetFieldCount()
        {
            return m_Members.Count;
        }
		/// <summary>
		/// Returns -1 when the property is not a member.
		/// </summary>
		public int GetFieldIndex(Property prop)
		{
			return m_Members.IndexOf(prop);
		}
        /// <summary>
        /// Base version writes nothing; GetEnum inserts whatever an override returns after the
        /// FIELD_COUNT enum, with its trailing newlines reduced to one.
        /// </summary>
        protected virtual string GetFieldIdEnum()
        {
            return "";
        }
        /// <summary>
        /// Writes one C enum per member whose property has values. The enum name is the property
        /// name with spaces removed, and each entry is PROPERTY_VALUE in upper case with spaces
        /// turned into underscores. For example, property "Game Mode" with value "Free Play" = 1
        /// gives enum GameMode { GAME_MODE_FREE_PLAY = 1, };.
        /// </summary>
        public virtual string GetCValuesEnum()
        {
            string s = "";
            int nFields = GetFieldCount();
            if(nFields>0)
            {
                for(int i=0; i<nFields; i++)
                {
                    Property prop = GetField(i);
                    if(prop.HasValues())
                    {
                        IDictionaryEnumerator values = prop.GetValues();
                        // A property can report values yet return a null enumerator; in that case
                        // no enum, not even an empty one, is written for it.
                        if(values!=null)
                        {
                            string nameNoSpace = prop.Name.Replace(" ", "");
                            s += string.Format("    enum {0}\n    {{\n", nameNoSpace);
                            while(values.MoveNext())
                            {
                                string rageValueName = prop.Name.Replace(" ", "_").ToUpper() + "_" + ((string)values.Key).Replace(" ", "_").ToUpper();
                                Property.PropertyValue iPropVal = (Property.PropertyValue) values.Value;
                                uint iValue = iPropVal.GetValue();
                                s += string.Format("        {0} = {1},\n", rageValueName, iValue);
                            }
                            s += "    };\n";
                        }
                    }
                }
                if(!String.IsNullOrEmpty(s))
                {
                    // Trailing newlines are trimmed and exactly one is put back, so GetEnum can
                    // append this text directly.
                    s = s.TrimEnd("\n".ToCharArray()) + "\n";
                }
            }
            return s;
        }
        public virtual string GetScriptValuesEnum()
        {
            return "";
        }
        /// <summary>
        /// Writes each valued member as a script ENUM ... ENDENUM block, prefixed with the schema
        /// name. For schema "My Schema" and property "Game Mode" with value "Free Play" = 1, the
        /// output is ENUM MYSCHEMA_GAME_MODE, then MYSCHEMA_GAME_MODE_NUM_VALUES = n, then
        /// MYSCHEMA_GAME_MODE_FREE_PLAY = 1, then ENDENUM.
        /// </summary>
        public virtual string GetRageScriptValuesEnum()
        {
            string s = "";
            int nFields = GetFieldCount();
            if(nFields>0)
            {
                for(int i=0; i<nFields; i++)
                {
                    Property prop = GetField(i);
                    if(prop.HasValues())
                    {
                        IDictionaryEnumerator values = prop.GetValues();
                        if(values!=null)
                        {
                            // Spaces are removed from the schema name but turned into underscores
                            // in the property name.
                            string schemaNameNoSpace = (GetName().Replace(" ", "")).ToUpper() + "_";
                            string enumName = schemaNameNoSpace + prop.Name.Replace(" ", "_").ToUpper();
                            // The separating blank line depends on the field index, not on whether
                            // an earlier enum was written, so output whose first valued field is
                            // not field 0 begins with a newline.
                            if(i>0)
                            {
                                s += "\n";
                            }
                            s += string.Format("ENUM {0}\n", enumName);
                            // The count entry comes first and takes its value from NumValues, not
                            // from the number of entries the enumerator yields.
                            s += string.Format("    {0}_NUM_VALUES = {1},\n", enumName, prop.NumValues());
                            int nVal = 0;
                            while(values.MoveNext())
                            {
                                string rageValueName = schemaNameNoSpace + prop.Name.Replace(" ", "_").ToUpper() + "_" + ((string)values.Key).Replace(" ", "_").ToUpper();
                                Property.PropertyValue iPropVal = (Property.PropertyValue) values.Value;
                                uint iValue = iPropVal.GetValue();
                                // Commas go between entries only, so the last value has no
                                // trailing comma, unlike the C enum form above.
                                if(nVal>0)
                                {
                                    s += ",\n";
                                }
                                s += string.Format("    {0} = {1}", rageValueName, iValue);
								++nVal;
                            }
                            s += "\nENDENUM\n";
                        }
                    }
                }
                if(!String.IsNullOrEmpty(s))
                {
                    // The final newline is stripped, and ToRageScriptString returns the text as it
                    // is.
                    s = s.TrimEnd("\n".ToCharArray());
                }
            }
            return s;
        }
        /// <summary>
        /// Builds the generated constructor body. It stores the field count, clears the presence
        /// mask, and writes each member's Id into its m_&lt;name&gt;_id bytes as eight hex digits,
        /// so an Id of 0x1A becomes 0x0000001a.
        /// </summary>
        public virtual string GetInitializerList()
        {
            string s = "";

            int nFields = GetFieldCount();
            s += string.Format("        *(rage::u32*) m_fieldCount = {0};\n", m_Members.Count);
            s += string.Format("        *(rage::u64*) m_fieldMask = 0;\n");
            for(int i=0; i<nFields; i++)
            {
                Property prop = GetField(i);
                string name = prop.Name.Replace(" ", "");
                s += string.Format( "        *(rage::u32*) m_{0}_id = 0x{1:x8};\n", name, prop.Id);
            }
            return s;
        }
        /// <summary>
        /// Combines a FIELD_COUNT enum with the optional field-id enum and the per-property value
        /// enums. The generated array accessors size their parameters with FIELD_COUNT, so those
        /// accessors depend on this enum.
        /// </summary>
        public virtual string GetEnum()
        {
            string s = "    enum\n    {\n";
            s += string.Format( "        FIELD_COUNT = {0},\n", m_Members.Count);
            s += "    };\n";
            
            string fieldIdEnum = GetFieldIdEnum();
            if(!String.IsNullOrEmpty(fieldIdEnum))
            {
                fieldIdEnum = fieldIdEnum.TrimEnd("\n".ToCharArray()) + "\n";
            }
            return s + fieldIdEnum + GetCValuesEnum();
        }
        public virtual string GetScriptEnum()
        {
            return GetScriptValuesEnum();
        }
        /// <summary>
        /// Emits a switch from each member's field-id name to its list position. Ids not in the
        /// switch fall through to -1.
        /// </summary>
        protected virtual string GetFieldIndexAccessor()
        {
            string s = "";
            int nFields = GetFieldCount();
            if(nFields>0)
            {
                s += "    static int GetFieldIndexFromFieldId(const FieldId fieldId)\n";
                s += "    {\n";
                s += "        switch((int)fieldId)\n";
                s += "        {\n";
                for(int i=0; i<nFields; i++)
                {
                    Property prop = GetField(i);
                    s += string.Format(         "        case {0}: ", prop.GetFieldIdName());
                    s += string.Format(         "return {0};\n", i);
                }
                s += "        }\n";
                s += "        return -1;\n";
                s += "    }";
            }
            return s;
        }
        /// <summary>
        /// Emits the inverse of the index-from-id switch, returning FieldId(-1) for an index
        /// outside the member range.
        /// </summary>
        protected virtual string GetFieldIdAccessor()
        {
            string s = "";
            int nFields = GetFieldCount();
            if(nFields>0)
            {
                s += "    static FieldId GetFieldIdFromFieldIndex(const int fieldIndex)\n";
                s += "    {\n";
                s += "        switch(fieldIndex)\n";
                s += "        {\n";
                for(int i=0; i<nFields; i++)
                {
                    Property prop = GetField(i);
                    s += string.Format(         "        case {0}: ", i);
                    s += string.Format(         "return {0};\n", prop.GetFieldIdName());
                }
                s += "        }\n";
                s += "        return FieldId(-1);\n";
                s += "    }";
            }
            return s;
        }
        /// <summary>
        /// Emits index-to-name lookup using each property's GetFieldName. Out-of-range indexes
        /// return NULL. ToCString writes this only for the MatchingAttributes schema.
        /// </summary>
        protected virtual string GetFieldNameAccessor()
        {
            string s = "";
            int nFields = GetFieldCount();
            if(nFields>0)
            {
                s += "    static const char* GetFieldNameFromFieldIndex(const int fieldIndex)\n";
                s += "    {\n";
                s += "        switch(fieldIndex)\n";
                s += "        {\n";
                for(int i=0; i<nFields; i++)
                {
                    Property prop = GetField(i);
                    s += string.Format(         "        case {0}: ", i);
                    s += string.Format(         "return \"{0}\";\n", prop.GetFieldName());
                }
                s += "        }\n";
                s += "        return NULL;\n";
                s += "    }";
            }
            return s;
        }
        /// <summary>
        /// Fills a caller array of FIELD_COUNT entries with the field-id names in member order.
        /// </summary>
        protected virtual string GetFieldIdArrayAccessor()
        {
            string s = "";
            int nFields = GetFieldCount();
            if(nFields>0)
            {
                s += "    static void GetFieldIds(unsigned (&fldIds)[FIELD_COUNT])\n";
                s += "    {\n";
                for(int i=0; i<nFields; i++)
                {
                    Property prop = GetField(i);
                    s += string.Format(         "        fldIds[{0}] = {1};\n", i, prop.GetFieldIdName());
                }
                s += "    }";
            }
            return s;
        }
        /// <summary>
        /// Each generated assignment calls GetFieldNameFromFieldIndex. ToCString gates this method
        /// with the same name check as that accessor, so the call has a definition in the same
        /// class.
        /// </summary>
        protected virtual string GetFieldNameArrayAccessor()
        {
            string s = "";
            int nFields = GetFieldCount();
            if(nFields>0)
            {
                s += "    static void GetFieldNames(const char* (&fldNames)[FIELD_COUNT])\n";
                s += "    {\n";
                for(int i=0; i<nFields; i++)
                {
					Property prop = GetField(i);
                    s += string.Format(         "        fldNames[{0}] = GetFieldNameFromFieldIndex({1});\n", i, i);
                }
                s += "    }";
            }
            return s;
        }
        /// <summary>
        /// The default return uses whatever DataTypes.GetFieldTypeStrFromType gives for
        /// uint.MaxValue, which is the type string for an index with no case.
        /// </summary>
        protected virtual string GetFieldTypeAccessor()
        {
            string s = "";
            int nFields = GetFieldCount();
            if(nFields>0)
            {
                s += "    static FieldType GetFieldTypeFromFieldIndex(const int fieldIndex)\n";
                s += "    {\n";
                s += "        switch(fieldIndex)\n";
                s += "        {\n";
                for(int i=0; i<nFields; i++)
                {
                    Property prop = GetField(i);
                    string fldTypeStr = DataTypes.GetFieldTypeStrFromType(prop.Type);
                    s += string.Format(         "        case {0}: ", i);
                    s += string.Format(         "return {0};\n", fldTypeStr);
                }
                s += "        }\n";
                s += string.Format(         "        return {0};\n", DataTypes.GetFieldTypeStrFromType(uint.MaxValue));
                s += "    }";
            }
            return s;
        }
        /// <summary>
        /// Each case returns sizeof of the property's C++ type string and carries a trailing
        /// comment naming the storage member. Unknown indexes return 0.
        /// </summary>
        protected virtual string GetFieldSizeAccessor()
        {
            string s = "";
            int nFields = GetFieldCount();
            if(nFields>0)
            {
                s += "    static unsigned GetSizeofFieldFromFieldIndex(const int fieldIndex)\n";
                s += "    {\n";
                s += "        switch(fieldIndex)\n";
                s += "        {\n";
                for(int i=0; i<nFields; i++)
                {
                    Property prop = GetField(i);
                    string nameNoSpace = prop.Name.Replace(" ", "");
                    s += string.Format( "        case {0}: ", i);
                    s += string.Format( "return (unsigned) sizeof({0}); //m_{1}\n", prop.TypeStr, nameNoSpace);
                }
                s += "        }\n";
                s += "        return 0;\n";
                s += "    }";
            }
            return s;
        }
        /// <summary>
        /// Emits the runtime field API over the 64-bit presence mask, where field index i owns bit
        /// i. It writes nil checks, clearing, raw get and set by index, and per-field named
        /// helpers.
        /// </summary>
        public virtual string GetAccessors()
        {
            string s = "";
            int nFields = GetFieldCount();
            if(nFields>0)
            {
                // A field reads as nil when its mask bit is 0. ClearField and ClearAllFields only
                // drop mask bits and leave the stored bytes as they are.
                s += "    bool IsFieldNil(const int fieldIndex) const\n";
                s += "    {\n";
                s += "        return 0 == (*((const rage::u64*) m_fieldMask) & (rage::u64(1) << fieldIndex));\n";
                s += "    }\n";
                s += "    void ClearField(const int fieldIndex)\n";
                s += "    {\n";
                s += "        *((rage::u64*) m_fieldMask) &= ~(rage::u64(1) << fieldIndex);\n";
                s += "    }\n";
                s += "    void ClearAllFields()\n";
                s += "    {\n";
                s += "        *((rage::u64*) m_fieldMask) = rage::u64(0);\n";
                s += "    }\n";

                // The generated setter copies only when sizeofData equals sizeof the member's byte
                // array. For example, passing 8 bytes for a 4-byte field returns false and leaves
                // both the data and the mask bit untouched. A matching size copies the data and
                // sets bit i.
                s += "    bool SetFieldData(const int fieldIndex, const void* data, const unsigned sizeofData)\n";
                s += "    {\n";
                s += "        switch(fieldIndex)\n";
                s += "        {\n";
                for(int i=0; i<nFields; i++)
                {
                    Property prop = GetField(i);
                    string nameNoSpace = prop.Name.Replace(" ", "");

                    s += string.Format(         "        case {0}:\n", i);
                    s += string.Format(         "        if(sizeof(m_{0})==sizeofData)\n", nameNoSpace);
                    s += string.Format(         "        {{\n");
                    s += string.Format(         "            *({1}*) m_{0} = *(const {1}*) data;\n", nameNoSpace, prop.TypeStr);
                    s += string.Format(         "            *((rage::u64*) m_fieldMask) |= (rage::u64(1)<<{0});\n", i);
                    s += string.Format(         "            return true;\n");
                    s += string.Format(         "        }}\n");
                    s += string.Format(         "        break;\n");
                }
                s += "        }\n";
                s += "        return false;\n";
                s += "    }\n";
                s += "    const void* GetFieldData(const int fieldIndex) const\n";
                s += "    {\n";
                s += "        switch(fieldIndex)\n";
                s += "        {\n";
                for(int i=0; i<nFields; i++)
                {
                    Property prop = GetField(i);
                    string nameNoSpace = prop.Name.Replace(" ", "");
                    s += string.Format(         "        case {0}: ", i);
                    // Returns the member's raw storage only while its mask bit is set, otherwise
                    // 0. A caller must check for a null result before reading.
                    s += string.Format(         "return (*((rage::u64*) m_fieldMask) & (rage::u64(1)<<{0})) ? m_{1} : 0;\n", i, nameNoSpace);
                }
                s += "        }\n";
                s += "        return 0;\n";
                s += "    }\n";
                for(int i=0; i<nFields; i++)
                {
                    Property prop = GetField(i);
                    string nameNoSpace = prop.Name.Replace(" ", "");
                    // These three mask expressions are built once per field and shared by the
                    // named Set, Clear and IsSet helpers, so all of them touch the same bit.
                    string setMaskStr = string.Format("*((rage::u64*) m_fieldMask) |= (rage::u64(1)<<{0})", i);
                    string clearMaskStr = string.Format("*((rage::u64*) m_fieldMask) &= ~(rage::u64(1)<<{0})", i);
                    string isSetStr = string.Format("(*((rage::u64*) m_fieldMask) & (rage::u64(1)<<{0})) != 0", i);

                    // Subclasses turn these flags off to leave out the named typed setters or
                    // getters. The index-based SetFieldData and GetFieldData are always written.
                    if(m_GenerateSetters)
                    {
                        s += string.Format("    void Set{0}(const {1} val) {{ *({1}*) m_{0} = val; {2}; }}\n", nameNoSpace, prop.TypeStr, setMaskStr);
                    }
                    if(m_GenerateGetters)
                    {
                        s += string.Format("    {0} Get{1}() const {{ return *({0}*) m_{1}; }}\n", prop.TypeStr, nameNoSpace);
                    }

                    s += string.Format("    void Clear{0}() {{{1}; }}\n", nameNoSpace, clearMaskStr);
                    s += string.Format("    bool IsSet{0}() const {{ return {1}; }}\n", nameNoSpace, isSetStr);
                }
            }

            return s;
        }

        /// <summary>
        /// Each field is stored as a u8 array sized to its C++ type, next to a u32 array holding
        /// its id. Every accessor reads and writes through pointer casts, which keeps the class
        /// layout a plain run of bytes: count, mask, then an id/value pair per member.
        /// </summary>
        public virtual string GetFieldDeclarations()
        {
            string s = "";
            int nFields = GetFieldCount();
            s = "    rage::u8 m_fieldCount[sizeof(rage::u32)];\n";
            s += "    rage::u8 m_fieldMask[sizeof(rage::u64)];\n";
            for(int i=0; i<nFields; i++)
            {
                Property prop = GetField(i);
                string name = prop.Name.Replace(" ", "");
                s += string.Format( "    rage::u8 m_{0}_id[sizeof(rage::u32)];\n", name);
                s += string.Format( "    rage::u8 m_{0}[sizeof({1})];\n", name, prop.TypeStr);
            }
            return s;
        }

        public virtual string GetInnerClasses()
        {
            string s = "";
            return s;
        }

        /// <summary>
        /// Assembles the whole class in a fixed order. The public part holds enums, indented inner
        /// classes, the constructor, the accessors and the static lookup tables; the private part
        /// holds field storage. Sections that return empty strings are skipped, and each kept
        /// section ends with exactly one newline.
        /// </summary>
        public virtual string ToCString()
        {
            string s;
            string id = GetName();
            if(InheritSchemaBase())
            {
                s = string.Format( "class {0} : public SchemaBase\n{{\n", id);
            }
            else
            {
                s = string.Format( "class {0}\n{{\n", id);
            }
            s += "public:\n";
            {
                string enumStr = GetEnum();
                if(!String.IsNullOrEmpty(enumStr))
                {
                    s += enumStr.TrimEnd("\n".ToCharArray()) + "\n";
                }
            }
            {
                string innerClassesStr = GetInnerClasses();
                // A null from an override is treated the same as empty, which avoids an exception
                // in the string concatenation below.
                if(innerClassesStr==null) { innerClassesStr = ""; }
                if(!String.IsNullOrEmpty(innerClassesStr))
                {
                    // Each match is one line including its newline, and each is indented four
                    // spaces. The extra newline appended first makes a final unterminated line
                    // match too, so input that already ends in a newline yields one extra indented
                    // blank line.
                    Regex rx = new Regex(".*\n");
                    MatchCollection linesMatches = rx.Matches(innerClassesStr+"\n");
                    foreach(Match m in linesMatches)
                    {
                        string currLine = m.ToString();
                        s += "    " + currLine;
                    }
                    s += "\n";
                }
            }


            // The constructor takes the class name, and its body is the initializer text.
            // Leaderboard supplies an empty body.
            s += string.Format( "    {0}()\n", id);
            s += "    {\n";
            s += GetInitializerList();
            s += "    }\n";

            {
                string accessorsStr = GetAccessors();
                if(!String.IsNullOrEmpty(accessorsStr))
                {
                    s += accessorsStr.TrimEnd("\n".ToCharArray()) + "\n";
                }
            }
            {
                string fieldIndexAccessorStr = GetFieldIndexAccessor();
                if(!String.IsNullOrEmpty(fieldIndexAccessorStr))
                {
                    s += fieldIndexAccessorStr.TrimEnd("\n".ToCharArray()) + "\n";
                }
            }
            {
                string fieldIdAccessorStr = GetFieldIdAccessor();
                if(!String.IsNullOrEmpty(fieldIdAccessorStr))
                {
                    s += fieldIdAccessorStr.TrimEnd("\n".ToCharArray()) + "\n";
                }
            }
            // Name lookups by index are generated only for the class whose name equals
            // MatchingAttributes.GetNameStatic(). Every other schema gets no string-name
            // accessors.
            if(id == MatchingAttributes.GetNameStatic())
            {
                string fieldNameAccessorStr = GetFieldNameAccessor();
                if(!String.IsNullOrEmpty(fieldNameAccessorStr))
                {
                    s += fieldNameAccessorStr.TrimEnd("\n".ToCharArray()) + "\n";
                }
            }
            {
                string fieldIdArrayAccessorStr = GetFieldIdArrayAccessor();
                if(!String.IsNullOrEmpty(fieldIdArrayAccessorStr))
                {
                    s += fieldIdArrayAccessorStr.TrimEnd("\n".ToCharArray()) + "\n";
                }
            }
            if(id == MatchingAttributes.GetNameStatic())
            {
                string fieldNameArrayAccessorStr = GetFieldNameArrayAccessor();
                if(!String.IsNullOrEmpty(fieldNameArrayAccessorStr))
                {
                    s += fieldNameArrayAccessorStr.TrimEnd("\n".ToCharArray()) + "\n";
                }
            }
            {
                string fieldTypeAccessorStr = GetFieldTypeAccessor();
                if(!String.IsNullOrEmpty(fieldTypeAccessorStr))
                {
                    s += fieldTypeAccessorStr.TrimEnd("\n".ToCharArray()) + "\n";
                }
            }
            {
                string fieldSizeAccessorStr = GetFieldSizeAccessor();
                if(!String.IsNullOrEmpty(fieldSizeAccessorStr))
                {
                    s += fieldSizeAccessorStr.TrimEnd("\n".ToCharArray()) + "\n";
                }
            }

            s += "private:\n";
            s += GetFieldDeclarations();
            s += "};";
            return s;
        }
        /// <summary>
        /// Emits the script enum text with its trailing newlines reduced to one. The base
        /// GetScriptValuesEnum returns empty, so this is empty unless a subclass overrides it.
        /// </summary>
        public virtual string ToEnumString()
        {
            string s = "";
            string scriptEnumStr = GetScriptEnum();
            if(!String.IsNullOrEmpty(scriptEnumStr))
            {
                s += scriptEnumStr.TrimEnd("\n".ToCharArray()) + "\n";
            }
            return s;
        }
        public virtual string ToRageScriptString()
        {
            string rageScriptEnumStr = GetRageScriptValuesEnum();
            return rageScriptEnumStr;
        }

        /// <summary>
        /// Holds the Property members, where list order is the field index used in every generated
        /// switch, array and mask bit.
        /// </summary>
        private ArrayList           m_Members = new ArrayList();
        protected bool              m_GenerateSetters = true;
        protected bool              m_GenerateGetters = true;
    }

    class Leaderboard : Schema
    {
        private uint m_LeaderboardId;
        private string m_Name;
        private bool m_IsHidden;
        private bool m_IsArbitrated;
        /// <summary>
        /// Starts true so a leaderboard without a resetType attribute counts as never reset,
        /// matching what Reset sets.
        /// </summary>
        private bool m_IsResetNever = true;
        private bool m_IsResetWeekly;
        private bool m_IsResetMonthly;
        private bool m_IsResetBimonthly;
        private bool m_IsResetAnnually;
        /// <summary>
        /// Built only for non-skill leaderboards, from the same stats view. Its fields become the
        /// INPUT_COUNT and input-id tables, and null means the leaderboard has no inputs.
        /// </summary>
        StatsRecord m_UpdateRecord;
        /// <summary>
        /// One leaderboard column: its attribute id, its underscored name, its AGG_ aggregation
        /// label, the source property it is updated from, and the per-leaderboard copy used for id
        /// names.
        /// </summary>
        public class Column
        {
            public uint m_Id;
            public string m_Name;
            public string m_AggregationMethod;
            public Property m_UpdateProp;
            public Property m_LbProp;
            public bool IsRatingColumn()
            {
                return (X_RATING_COLUMN_ID==m_Id);
            }
        };
        /// <summary>
        /// Stays null until Reset runs, so GetEnum and GetAccessors must only be called after
        /// Reset.
        /// </summary>
        private List<Column> m_Columns;

        public bool IsHidden { get { return m_IsHidden; } }
        public bool IsArbitrated { get { return m_IsArbitrated; } }
        public bool IsResetNever { get { return m_IsResetNever; } }
        public bool IsResetWeekly { get { return m_IsResetWeekly; } }
        public bool IsResetMonthly { get { return m_IsResetMonthly; } }
        public bool IsResetBimonthly { get { return m_IsResetBimonthly; } }
        public bool IsResetAnnually { get { return m_IsResetAnnually; } }
        public List<Column> Columns { get { return m_Columns; } }

        public Leaderboard()
        {
            // Turns off the typed Set helpers that the base GetAccessors would write.
            m_GenerateSetters = false;
        }
        /// <summary>
        /// An id counts as skill when its high bits contain either prefix mask. For example,
        /// 0xFFFF0001 &amp; 0xFFFF0000 = 0xFFFF0000 is ranked skill, and 0xFFFE0005 &amp;
        /// 0xFFFE0000 = 0xFFFE0000 is standard skill. An ordinary id such as 5 masks to 0 and is
        /// not skill. A ranked id also matches the standard mask.
        /// </summary>
        public bool IsSkill
        {
            get
            {
                return (X_SKILL_RANKED_LEADERBOARD_PREFIX==(m_LeaderboardId & X_SKILL_RANKED_LEADERBOARD_PREFIX))
                    || (X_SKILL_STD_LEADERBOARD_PREFIX==(m_LeaderboardId & X_SKILL_STD_LEADERBOARD_PREFIX));
            }
        }
        public bool IsRankedSkill
        {
            get
            {
                return (X_SKILL_RANKED_LEADERBOARD_PREFIX==(m_LeaderboardId & X_SKILL_RANKED_LEADERBOARD_PREFIX));
            }
        }

        /// <summary>
        /// Normalises the column's naming. "Top Score" becomes Top_Score, and an aggregation of
        /// "Sum" becomes AGG_SUM.
        /// </summary>
        protected internal void AddColumn(uint id, string name, string aggMethod, Property updateProp, Property lbProp)
        {
            Column c = new Column();
            c.m_Id = id;
            c.m_Name = name.Replace(" ", "_");
            c.m_AggregationMethod = "AGG_" + aggMethod.ToUpper();
            c.m_UpdateProp = updateProp;
            c.m_LbProp = lbProp;

            m_Columns.Add(c);
        }

        public string RawName { get { return m_Name; } }
        public uint LeaderboardId { get { return m_LeaderboardId; } }
        /// <summary>
        /// Builds names such as SkillLeaderboard_TopScores for name "Top Scores" on a skill id, or
        /// Leaderboard_TopScores otherwise.
        /// </summary>
        public override string GetName()
        {
            return ((IsSkill)?"Skill":"") + "Leaderboard_" + m_Name.Replace(" ", "");
        }
        /// <summary>
        /// Sets the name and id and returns every flag to its default. It gives a fresh empty
        /// column list and drops any update record, but leaves the inherited member list as it is.
        /// </summary>
        public void Reset(string name, uint leaderboardId)
        {
            m_Name = name;
            m_LeaderboardId = leaderboardId;
            m_Columns = new List<Column>();
            m_IsHidden = false;
            m_IsArbitrated = false;
            m_IsResetNever = true;
            m_IsResetWeekly = false;
            m_IsResetMonthly = false;
            m_IsResetBimonthly = false;
            m_IsResetAnnually = false;
            m_UpdateRecord = null;
        }
        /// <summary>
        /// Fills the leaderboard from a stats view element. It reads the name, id, flags and reset
        /// type, then turns each usable column into a Column plus a member property, and finally
        /// builds the update record for non-skill ids. Missing required attributes or child
        /// elements throw.
        /// </summary>
        public void Reset(XmlElement statsView, PropertyCollection props)
        {
            string name = statsView.Attributes.GetNamedItem("friendlyName").Value;
            string id = statsView.Attributes.GetNamedItem("id").Value;
            // The id attribute is parsed as decimal with UInt32.Parse and throws on any other
            // text.
            Reset(name, UInt32.Parse(id));

            XmlNode hiddenAttr = statsView.Attributes.GetNamedItem("hidden");
            XmlNode arbitratedAttr = statsView.Attributes.GetNamedItem("arbitrated");
            XmlNode resetTypeAttr = statsView.Attributes.GetNamedItem("resetType");
            // Only a case-insensitive "true" sets these flags; any other value or a missing
            // attribute leaves them false.
            m_IsHidden = (hiddenAttr != null)? (hiddenAttr.Value.ToLower()=="true") : false;
            m_IsArbitrated = (arbitratedAttr != null)? (arbitratedAttr.Value.ToLower()=="true") : false;
            if (resetTypeAttr != null)
            {
                // A recognised reset type sets exactly one flag. An unrecognised value leaves all
                // five flags false, which differs from a missing attribute, where the never flag
                // is true.
                m_IsResetNever = (resetTypeAttr.Value.ToLower()=="never");
                m_IsResetWeekly = (resetTypeAttr.Value.ToLower()=="weekly");
                m_IsResetMonthly = (resetTypeAttr.Value.ToLower()=="monthly");
                m_IsResetBimonthly = (resetTypeAttr.Value.ToLower()=="bimonthly");
                m_IsResetAnnually = (resetTypeAttr.Value.ToLower()=="annually");
            }
            else
            {
                m_IsResetNever = true;
                m_IsResetWeekly = m_IsResetMonthly = m_IsResetBimonthly = m_IsResetAnnually = false;
            }

            // Only element children of Columns are walked, so a comment is skipped.
            for(XmlElement currColumnElement=(XmlElement) statsView["Columns"].SelectSingleNode("*"); currColumnElement!=null; currColumnElement=(XmlElement) currColumnElement.SelectSingleNode("following-sibling::*"))
            {
                //This is the scope of the stat on the user so we read it and save it off.
                XmlElement propertyElement = currColumnElement["Property"];
                // The column's id comes from its Property child when there is one, otherwise from
                // its Context child.
                XmlAttribute id2Attr;
                if (null != propertyElement)
                {
                    id2Attr = (XmlAttribute)propertyElement.Attributes.GetNamedItem("id");
                }
                else
                {
                    XmlElement contextElement = currColumnElement["Context"];
                    id2Attr = (XmlAttribute)contextElement.Attributes.GetNamedItem("id");
                }
                Property prop = props[id2Attr.Value];
                // Columns whose id matches no known property, or that refer to the rank or
                // gamer-name field ids, are skipped and get no Column or member.
                if(prop==null || prop.Id==RANK_FIELD_ID || prop.Id==GAMER_NAME_FIELD_ID) { continue; }

                string columnName = currColumnElement.Attributes.GetNamedItem("friendlyName").Value;
                string columnAttributeId = currColumnElement.Attributes.GetNamedItem("attributeId").Value;
                // The column id comes from the column's attributeId, not the property's id. It is
                // emitted as the ColumnId value.
                uint columnId = Property.ParseUInt(columnAttributeId);
                // A Context column may have no Aggregation element; its value is the last one set.
                XmlElement aggregationElement = (propertyElement ?? currColumnElement["Context"])["Aggregation"];
                // The default "Last" becomes AGG_LAST in AddColumn.
                string columnAgg = (null != aggregationElement) ? aggregationElement.Attributes.GetNamedItem("type").Value : "Last";

                // tag property to be stored in our context data blob in the leaderboard
                prop.IsUsedInLeaderboard = true;

                // write our leaderboard properties - these are just a copy of the update properties for legacy denali leaderboards
                Property lbCopy = new Property();
                // The column is added first so the copy can be reset with the underscored column
                // name and the source property's Id. Each copy is a new object, so AddMember
                // always appends it as a new member.
                AddColumn(columnId, columnName, columnAgg, prop, lbCopy);
                lbCopy.Reset(m_Columns[m_Columns.Count-1].m_Name, prop.Id);
                AddMember(lbCopy);
            }

            // Skill leaderboards never get an update record, which later makes INPUT_COUNT 0 and
            // the input-id accessors return 0.
            if(!IsSkill)
            {
                m_UpdateRecord = new StatsRecord();
                m_UpdateRecord.Reset(this, statsView, props);
            }

            Trace.WriteLine("  " + m_Name);
        }

        /// <summary>
        /// Leaderboard output declares no field storage, so the generated constructor body stays
        /// empty.
        /// </summary>
        public override string GetInitializerList()
        {
            return ""; //Do NOT include the field initializers, since we do not have these as members
        }

        /// <summary>
        /// Replaces the base enums with a LEADERBOARD_ID constant, input and column counts, a
        /// ColumnId enum and a set of flag entries. FIELD_COUNT and value enums are not written.
        /// </summary>
        public override string GetEnum()
        {
            string s = "";
            s = s + string.Format(  "    static const unsigned LEADERBOARD_ID = 0x{0:x8};\n", m_LeaderboardId);
            // A skill leaderboard has a null update record, so this writes 0 for it.
            s = s + string.Format(  "    static const unsigned INPUT_COUNT = {0};\n", (m_UpdateRecord!=null) ? m_UpdateRecord.GetFieldCount() : 0);
            s = s + string.Format(  "    static const unsigned COLUMN_COUNT = {0};\n", m_Columns.Count);

            s = s + "    enum ColumnId\n    {\n";
            for(int i=0; i<m_Columns.Count; i++)
            {
                s = s + string.Format(  "        {0} = 0x{1:x8},\n", m_Columns[i].m_LbProp.GetColumnIdName(), m_Columns[i].m_Id);

                //Special handling of default rating column for easy access.
                if(X_RATING_COLUMN_ID==m_Columns[i].m_Id || (IsSkill && X_COLUMN_ID_SKILL==m_Columns[i].m_Id))
                {
                    s = s + string.Format(  "        RATING_COLUMN_ID = {0},\n", m_Columns[i].m_LbProp.GetColumnIdName());
                }
            }
            s = s + "    };\n";
            
            s = s + "    enum\n";
            s = s + "    {\n";
            // Each flag is written as true or false followed by a comma, inside an anonymous enum.
            s = s + string.Format(  "        IS_SKILL             = {0}\n", (IsSkill) ? "true," : "false,");
            s = s + string.Format(  "        IS_HIDDEN            = {0}\n", (IsHidden) ? "true," : "false,");
            s = s + string.Format(  "        IS_ARBITRATED        = {0}\n", (IsArbitrated) ? "true," : "false,");
            s = s + string.Format(  "        IS_RESET_NEVER       = {0}\n", (IsResetNever) ? "true," : "false,");
            s = s + string.Format(  "        IS_RESET_WEEKLY      = {0}\n", (IsResetWeekly) ? "true," : "false,");
            s = s + string.Format(  "        IS_RESET_MONTHLY     = {0}\n", (IsResetMonthly) ? "true," : "false,");
            s = s + string.Format(  "        IS_RESET_BIMONTHLY   = {0}\n", (IsResetBimonthly) ? "true," : "false,");
            s = s + string.Format(  "        IS_RESET_ANNUALLY    = {0}\n", (IsResetAnnually) ? "true," : "false,");
            s = s + "    };\n";

            return s;
        }

        /// <summary>
        /// These overrides return empty, and ToCString skips empty sections, so a leaderboard class
        /// has no index, id, type or size lookup tables.
        /// </summary>
        protected override string GetFieldIndexAccessor()
        {
            return ""; // no field access w/ leaderboards
        }
        protected override string GetFieldIdAccessor()
        {
            return ""; // no field access w/ leaderboards
        }
        protected override string GetFieldIdArrayAccessor()
        {
            return ""; // no field access w/ leaderboards
        }
        protected override string GetFieldTypeAccessor()
        {
            return ""; // no field access w/ leaderboards
        }
        protected override string GetFieldSizeAccessor()
        {
            return ""; // no field access w/ leaderboards
        }

        /// <summary>
        /// Emits static id tables in column order: input ids from the update record, column ids
        /// from each column's copied property, and the matching update-property id per column. It
        /// also emits the leaderboard name, so entry k of GetColumnIds and GetColumnInputIds
        /// describes the same column.
        /// </summary>
        public override string GetAccessors()
        {
            string s = "";
            s = s + "    static const unsigned* GetInputIds()\n";
            s = s + "    {\n";
            if(m_UpdateRecord!=null)
            {
                // Input ids list the update record's fields in that record's own order, which need
                // not match column order.
                s = s + "        static const unsigned s_InputIds[] = {";
                for(int i=0; i<m_UpdateRecord.GetFieldCount(); i++)
                {
                    Property inputProp = m_UpdateRecord.GetField(i);
                    s = s + string.Format("{0},", inputProp.GetFieldIdName());
                }
                s = s + "};\n";
                s = s + "        return s_InputIds;\n";
            }
            else
            {
                if(IsSkill)
                {
                    s = s + "        //This is a skill leaderboard, thus no inputs\n";
                }
                s = s + "        return 0;\n";
            }
            s = s + "    }\n";
            s = s + "    static const unsigned* GetColumnIds()\n";
            s = s + "    {\n";
            s = s + "        static const unsigned s_ColumnIds[] = {";
            for(int i=0; i<m_Columns.Count; i++)
            {
                s = s + string.Format("{0},", m_Columns[i].m_LbProp.GetColumnIdName());
            }
            s = s + "};\n";
            s = s + "        return s_ColumnIds;\n";
            s = s + "    }\n";
            s = s + "    static const unsigned* GetColumnInputIds()\n";
            s = s + "    {\n";
            if(m_UpdateRecord!=null)
            {
                s = s + "        static const unsigned s_ColumnInputIds[] = {";
                for(int i=0; i<m_Columns.Count; i++)
                {
                    // Each entry is the field id of the property the column is updated from, in
                    // the same position as the column in GetColumnIds.
                    s = s + string.Format("{0},", m_Columns[i].m_UpdateProp.GetFieldIdName());
                }
                s = s + "};\n";
                s = s + "        return s_ColumnInputIds;\n";
            }
            else
            {
                if(IsSkill)
                {
                    s = s + "        //This is a skill leaderboard, thus no inputs\n";
                }
                s = s + "        return 0;\n";
            }
            s = s + "    }\n";
            s = s + "    static const char* GetLeaderboardName()\n";
            s = s + "    {\n";
            s = s + string.Format("        return \"{0}\";\n", GetName());
            s = s + "    }\n";
            return s;
        }

        /// <summary>
        /// Leaderboard emits no field storage, so the private part of the class is empty.
        /// </summary>
        public override string GetFieldDeclarations()
        {
            return ""; // no field declarations required for leaderboard
        }

        public override string GetInnerClasses()
        {
            string s = base.GetInnerClasses();
            return s;
        }

        /// <summary>
        /// Columns that refer to these two property ids are skipped when columns are read.
        /// </summary>
        private const uint RANK_FIELD_ID      = 0x10008001;
        private const uint GAMER_NAME_FIELD_ID= 0x40008002;
        /// <summary>
        /// Prefix masks tested against the leaderboard id by IsSkill and IsRankedSkill.
        /// </summary>
        public const uint X_SKILL_RANKED_LEADERBOARD_PREFIX = 0xffff0000;
        public const uint X_SKILL_STD_LEADERBOARD_PREFIX = 0xfffe0000;

        /// <summary>
        /// Column ids that GetEnum aliases as RATING_COLUMN_ID. The second applies only to skill
        /// leaderboards.
        /// </summary>
        public const uint X_RATING_COLUMN_ID = 0xfffe;
        public const uint X_COLUMN_ID_SKILL = 61;
    }
}
