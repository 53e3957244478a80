/*
 * Turns one XML query element into C++ source text for a matching filter. Reset must run first: it
 * reads the filter's name and id and resolves each filter element's left and right operands
 * against the property collections. Only conditions whose operands both resolve are kept. GetEnum
 * and GetAccessors then read that stored state to emit an enum block and static switch functions,
 * which map each condition index to its attribute, its parameter and its operator.
 */
using System;
using System.Xml;
using System.Diagnostics;

namespace xlast2c
{
    /// <summary>
    /// Builds its output by extending the Schema base class's enum and accessor text and adding the
    /// filter-specific parts.
    /// </summary>
    class MatchingFilter : Schema
    {
        /// <summary>
        /// One comparison from a filter element: the left operand is a property, the right operand
        /// is a property or a constant, and the operator text is taken from the element as it
        /// stands.
        /// </summary>
        private class Condition
        {
            public Property m_LeftOp;
            public Property m_RightOp;
            public string m_Op;
        }

        string m_Name;
        uint m_FilterId;

        /// <summary>
        /// The array is sized from the raw element count and can hold more slots than there are
        /// resolved conditions, so m_NumConditions, not the array length, bounds every loop over
        /// it.
        /// </summary>
        Condition[] m_Conditions;
        int m_NumConditions;

        /// <summary>
        /// Spaces are removed from the friendly name, so "Game Mode" gives
        /// "MatchingFilter_GameMode".
        /// </summary>
        public override string GetName()
        {
            return "MatchingFilter_" + m_Name.Replace(" ", "");
        }

        public void Reset(XmlElement query, PropertyCollection props, PropertyCollection constants)
        {
            // Both of these attributes must be present on the query element, and any element of
            // Filters that is read below must have left and right attributes.
            m_Name = query.Attributes.GetNamedItem("friendlyName").Value;

            m_FilterId = Property.ParseUInt(query.Attributes.GetNamedItem("id").Value);

            // The first element of Filters starts the walk over its element siblings, so an XML
            // comment between filters is skipped.
            XmlElement filter = (XmlElement)query["Filters"].SelectSingleNode("*");

            // Get count of conditions.
            m_NumConditions = 0;
            // The first pass only counts sibling elements so that the array can be allocated
            // before any condition is built.
            for (XmlElement condition = filter; null != condition; condition = (XmlElement)condition.SelectSingleNode("following-sibling::*"))
                m_NumConditions++;

            // The array gets one slot more than the counted elements: three filter elements give
            // four slots.
            m_NumConditions++;

            m_Conditions = new Condition[m_NumConditions];

            // Setup the conditions
            m_NumConditions = 0;
            // The second pass restarts m_NumConditions at zero and fills the array densely, so a
            // skipped element leaves no gap.
            for (; null != filter; filter = (XmlElement)filter.SelectSingleNode("following-sibling::*"))
            {
                string lhs = filter.Attributes.GetNamedItem("left").Value;
                string rhs = filter.Attributes.GetNamedItem("right").Value;

                Property lhsProp = props[lhs];
                Property rhsProp = props[rhs];

                // A right-hand name that is not a property falls back to the constants collection.
                // The left-hand name is looked up only among the properties.
                if (rhsProp == null)
                    rhsProp = constants[rhs];

                // An element whose operands do not both resolve is dropped without a message.
                // Three elements with one unresolved leave m_NumConditions at 2.
                if (lhsProp != null && rhsProp != null)
                {
                    int leftType = lhsProp.Type;
					int rightType = rhsProp.Type;

                    m_Conditions[m_NumConditions] = new Condition();

                    m_Conditions[m_NumConditions].m_LeftOp = lhsProp;
                    m_Conditions[m_NumConditions].m_RightOp = rhsProp;
                    m_Conditions[m_NumConditions].m_Op = filter.Attributes.GetNamedItem("op").Value;

                    m_NumConditions++;

                    // The member is looked up again in props by the right-hand name, not taken
                    // from rhsProp, so a right operand that came from constants is passed here as
                    // that lookup result.
                    AddMember(props[rhs]);
                }
            }

            Trace.WriteLine("  " + m_Name);
        }

        public override string GetEnum()
        {
            // Any trailing newlines from the base text are collapsed to a single one before the
            // filter's own enum is appended.
            string result = base.GetEnum();
            if (!String.IsNullOrEmpty(result))
                result = result.TrimEnd("\n".ToCharArray()) + "\n";

            result += String.Format("    enum\n    {{\n");
            result += String.Format("        FILTER_ID = {0},\n", m_FilterId);
            // This is the number of kept conditions, and it matches the cases emitted in
            // GetAccessors.
            result += String.Format("        CONDITION_COUNT = {0},\n", m_NumConditions);
            result += "    };";

            return result;
        }

        public override string GetAccessors()
        {
            string result = base.GetAccessors();

            result += "    typedef MatchingAttributes MatchingAttributesType;\n";

            // Start of comments
            result += "    //Returns the id of the session attribute that will be filtered\n";
            result += "    //against by the operation at the given condition index.\n";
            result += "    //This represents the id of the attribute advertised by the\n";
            result += "    //session host and corresponds to the left hand side of the filter\n";
            result += "    //operation.\n";

            // Each generated function is a switch with one case per kept condition, indexed 0 to
            // m_NumConditions minus one, and each falls through to a sentinel for any other index.
            result += "    static FieldId GetAttributeIdForCondition(const unsigned conditionIndex)\n";
            result += "    {\n";
            result += "        switch(conditionIndex)\n";
            result += "        {\n";

            for (int i = 0; i < m_NumConditions; i++)
            {
                result += String.Format("        case {0}: ", i);
                result += String.Format("return {0};\n", m_Conditions[i].m_LeftOp.GetFieldIdName());
            }

            result += "        }\n";
            result += "        return FieldId(-1);\n";
            result += "    }\n";


            // Start of comments
            result += "    //Returns the index of the session attribute that will be filtered\n";
            result += "    //against by the operation at the given condition index.\n";
            result += "    //This represents the index of the attribute advertised by the\n";
            result += "    //session host and corresponds to the left hand side of the filter\n";
            result += "    //operation.\n";

            result += "    static int GetAttributeIndexForCondition(const unsigned conditionIndex)\n";
            result += "    {\n";
            result += "        switch(conditionIndex)\n";
            result += "        {\n";

            for (int i = 0; i < m_NumConditions; i++)
            {
                result += String.Format("        case {0}: ", i);
                // The left-hand index call names MatchingAttributes, while the right-hand one
                // below is emitted unqualified.
                result += String.Format("return MatchingAttributes::GetFieldIndexFromFieldId({0});\n", m_Conditions[i].m_LeftOp.GetFieldIdName());
            }

            result += "        }\n";
            result += "        return -1;\n";
            result += "    }\n";


            // Start of comments
            result += "    //Returns the id of the filter parameter for the given condition.\n";
            result += "    //This represents the right hand side of the filter operation.\n";
            result += "    static FieldId GetParamIdForCondition(const unsigned conditionIndex)\n";
            result += "    {\n";
            result += "        switch(conditionIndex)\n";
            result += "        {\n";

            for (int i = 0; i < m_NumConditions; i++)
            {
                result += String.Format("        case {0}: ", i);
                result += String.Format("return {0};\n", m_Conditions[i].m_RightOp.GetFieldIdName());
            }

            result += "        }\n";
            result += "        return FieldId(-1);\n";
            result += "    }\n";


            // Start of comments
            result += "    //Returns the index of the filter parameter for the given condition.\n";
            result += "    //This represents the right hand side of the filter operation.\n";
            result += "    static int GetParamIndexForCondition(const unsigned conditionIndex)\n";
            result += "    {\n";
            result += "        switch(conditionIndex)\n";
            result += "        {\n";

            for (int i = 0; i < m_NumConditions; i++)
            {
                result += String.Format("        case {0}: ", i);
                result += String.Format("return GetFieldIndexFromFieldId({0});\n", m_Conditions[i].m_RightOp.GetFieldIdName());

            }

            result += "        }\n";
            result += "        return -1;\n";
            result += "    }\n";


            result += "    static unsigned GetOperator(const unsigned conditionIndex)\n";
            result += "    {\n";
            result += "        switch(conditionIndex)\n";
            result += "        {\n";

            for (int i = 0; i < m_NumConditions; i++)
            {
                result += String.Format("        case {0}: ", i);
                // The operator text is wrapped in single quotes, so an op of "=" produces return
                // '='; in the generated code.
                result += String.Format("return '{0}';\n", m_Conditions[i].m_Op);
            }

            result += "        }\n";
            result += "        return 0;\n";
            result += "    }\n";


            result += "    static const char* GetFilterName()\n";
            result += "    {\n";
            // The same space-stripped name used by GetName is emitted as a C++ string literal.
            result += @"        return """ + m_Name.Replace(" ", "") + @""";";
            result += "\n";
            result += "    }\n";
            return result;
        }
    }
}
