/*
 * Builds the list of leaderboards for one leaderboard type from an XML project document and writes
 * it out as text in several formats. Reset must run first, because it creates the list that every
 * output method reads. Reset takes each element child of StatsViews in document order, then adds a
 * Ranked and a Standard board for every GAME_MODE value. ToCString emits each board's own C text
 * followed by a LeaderboardInfo lookup struct. ToCUtilString, ToEnumString and ToSummary emit only
 * the boards whose IsSkill is false.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;

namespace xlast2c
{
    //
    // This class represents the leaderboard collection
    //
    class LeaderboardCollection
    {      
        /// <summary>
        /// Holds Leaderboard objects in the order Reset adds them; it stays null until Reset runs,
        /// and each Reset replaces it with a new list.
        /// </summary>
        ArrayList m_Leaderboards;
        /// <summary>
        /// Set once by the constructor; ToEnumString uses it to pick the clan prefixes, and
        /// ToSummary passes it on to choose column type names.
        /// </summary>
        eLeaderboardtypes m_LeaderboardType;
        #region Public methods
        public LeaderboardCollection(eLeaderboardtypes leaderboardType)
        {
            m_LeaderboardType = leaderboardType;
        }

        /// <summary>
        /// Returns the live list rather than a copy, or null before the first Reset.
        /// </summary>
        public ArrayList GetLeaderboards() 
        { 
            return m_Leaderboards; 
        }

        //
        // This method resets the contents of the collection
        //
        public void Reset(XmlDocument doc, PropertyCollection props)
        {
            Trace.WriteLine("Collecting leaderboards...");
            // A missing GameConfigProject or StatsViews element leaves statsView null, so the
            // standard loop adds nothing and only the game-mode boards are built.
            XmlElement gameConfigProj = doc.DocumentElement["GameConfigProject"];

            //find the "StatsViews" node
            XmlElement statsViews = (gameConfigProj != null) ? gameConfigProj["StatsViews"] : null;
            // Only element children of StatsViews are read; a comment or text node is skipped.
            XmlElement statsView = (statsViews != null) ? (XmlElement)statsViews.SelectSingleNode("*") : null;

            // The list is rebuilt on every call, so a second Reset drops the boards from the
            // first.
            m_Leaderboards = new ArrayList();

            // The standard set of leaderboards
            Leaderboard leaderboard;
            // Each StatsView element becomes one Leaderboard, added in document order; that order
            // later sets the index cases written by the output methods.
            while (statsView != null)
            {
                leaderboard = new Leaderboard();
                leaderboard.Reset(statsView, props);
                m_Leaderboards.Add(leaderboard);
                // Steps to the next element sibling, or null after the last one, which ends the
                // loop.
                statsView = (XmlElement)statsView.SelectSingleNode("following-sibling::*");
            }

            // Gamemode specific leaderboards
            Property gameModeProperty = props.FindByName("GAME_MODE");
            // GAME_MODE values are read as name-to-PropertyValue pairs; a null enumerator skips
            // the game-mode loop.
            IDictionaryEnumerator gameModeEnum = gameModeProperty.GetValues();

            // These four Property objects are built once and then added as members and columns to
            // every generated board, so all game-mode boards share the same instances.
            Property skill = new Property();
            Property gamesPlayed = new Property();
            Property mu = new Property();
            Property sigma = new Property();
            
            // The same four column ids are used on both the Ranked and Standard board of every
            // game mode.
            uint skillColId = 61;
            uint gamesPlayedColId = 62;
            uint muColId = 63;
            uint sigmaColId = 64;

            uint skillPropId = DataTypes.MakePropertyId(2, 1);
            uint gamesPlayedPropId = DataTypes.MakePropertyId(2, 2);
            uint muPropId = DataTypes.MakePropertyId(3, 3);
            uint sigmaPropId = DataTypes.MakePropertyId(3, 4);

            // Each shared property gets its name and the id built by DataTypes.MakePropertyId just
            // above.
            skill.Reset("Skill", skillPropId);
            gamesPlayed.Reset("GamesPlayed", gamesPlayedPropId);
            mu.Reset("Mu", muPropId);
            sigma.Reset("Sigma", sigmaPropId);

            // Two boards are added for each game mode, so n modes add 2n entries after the
            // standard ones.
            while (gameModeEnum != null && gameModeEnum.MoveNext())
            {
                string gamename = (string)gameModeEnum.Key;
                Property.PropertyValue gameValue = (Property.PropertyValue)gameModeEnum.Value;
                uint enumValue = gameValue.GetValue();

                // The game-mode value goes in the low bits and a fixed high pattern goes above it.
                // For example, value 3 gives ranked id 0xFFFF0003 and standard id 0xFFFE0003. The
                // two masks differ only in bit 16, so the pair stays distinct while the value fits
                // in 16 bits.
                uint rankedLbId = (enumValue | 0xffff0000);
                uint standardLbId = (enumValue | 0xfffe0000);

                Leaderboard rankedLb = new Leaderboard();
                Leaderboard standardLb = new Leaderboard();

                // Board names are the mode name plus a suffix, for example a mode "Race" gives
                // "RaceRanked" and "RaceStandard".
                rankedLb.Reset(gamename + "Ranked", rankedLbId);
                standardLb.Reset(gamename + "Standard", standardLbId);

                // Each property is added as a member and then as a column that uses it as both of
                // its property arguments; GAMESPLAYED aggregates with "Sum" and the other three
                // with "Last".
                rankedLb.AddMember(skill);
                rankedLb.AddColumn(skillColId, "SKILL", "Last", skill, skill);

                rankedLb.AddMember(gamesPlayed);
                rankedLb.AddColumn(gamesPlayedColId, "GAMESPLAYED", "Sum", gamesPlayed, gamesPlayed);

                rankedLb.AddMember(mu);
                rankedLb.AddColumn(muColId, "MU", "Last", mu, mu);

                rankedLb.AddMember(sigma);
                rankedLb.AddColumn(sigmaColId, "SIGMA", "Last", sigma, sigma);

                // The Standard board gets the same four columns, with the same ids and
                // aggregation, as the Ranked one.
                standardLb.AddMember(skill);
                standardLb.AddColumn(skillColId, "SKILL", "Last", skill, skill);

                standardLb.AddMember(gamesPlayed);
                standardLb.AddColumn(gamesPlayedColId, "GAMESPLAYED", "Sum", gamesPlayed, gamesPlayed);

                standardLb.AddMember(mu);
                standardLb.AddColumn(muColId, "MU", "Last", mu, mu);

                standardLb.AddMember(sigma);
                standardLb.AddColumn(sigmaColId, "SIGMA", "Last", sigma, sigma);

                // The Ranked board is added before the Standard board for each mode.
                m_Leaderboards.Add(rankedLb);
                m_Leaderboards.Add(standardLb);
            }
        }
        //
        // General output to a C++ header format
        //
        public virtual String ToCString()
        {
            String str = "";
            // Every board's C text is joined with a blank line between neighbours but not after
            // the last; skill boards are included here.
            for (int i = 0; i < m_Leaderboards.Count; i++)
            {
                str += ((Leaderboard)m_Leaderboards[i]).ToCString();
                if (i < m_Leaderboards.Count - 1)
                {
                    str += "\n\n";
                }
            }

            //also add an helper class that maps a leaderboard id to its inputs
            str += "\nstruct LeaderboardInfo\n{\n    LeaderboardInfo()\n    : LeaderBoardId(-1)\n    , NumInputs(0)\n    , InputIds(0)\n    , NumColumns(0)\n    , ColumnIds(0)\n    , ColumnInputIds(0)\n    {}\n    int GetColumnIndex(const unsigned columnId) const\n    {\n        for(int i = 0; i < (int)NumColumns; ++i)\n        {\n            if(columnId == ColumnIds[i]){return i;}\n        }\n        return -1;\n    }\n    int LeaderBoardId;\n    unsigned NumInputs;\n    const unsigned* InputIds;\n    unsigned NumColumns;\n    const unsigned* ColumnIds;\n    const unsigned* ColumnInputIds;\n    static bool GetLeaderboardInfo(const int lbId, LeaderboardInfo* lbInfo)\n    {\n        switch(lbId)\n        {\n";
            for (int i = 0; i < m_Leaderboards.Count; i++)
            {
                Leaderboard lb = (Leaderboard)m_Leaderboards[i];
                // Every board, skill ones included, gets a case that fills lbInfo from that
                // board's generated constants and id getters and returns true; an unknown id falls
                // through to return false.
                str += "        case " + lb.GetName() + "::LEADERBOARD_ID:\n            lbInfo->LeaderBoardId = " + lb.GetName() + "::LEADERBOARD_ID;\n            lbInfo->NumInputs = " + lb.GetName() + "::INPUT_COUNT;\n            lbInfo->InputIds = " + lb.GetName() + "::GetInputIds();\n            lbInfo->NumColumns = " + lb.GetName() + "::COLUMN_COUNT;\n            lbInfo->ColumnIds = " + lb.GetName() + "::GetColumnIds();\n            lbInfo->ColumnInputIds = " + lb.GetName() + "::GetColumnInputIds();\n            return true;\n";
            }
            // Closes the switch, GetLeaderboardInfo and the struct, so the emitted C++ is balanced
            // even when the list is empty.
            str += "        }\n        return false;\n    }\n};\n";
            return str;
        }

        /// <summary>
        /// Outputs the string.
        /// </summary>
        public virtual String ToCUtilString()
        {
            String str = "";

            // add an helper class that maps leaderboard utility functions
            str += "\nclass LeaderboardUtil\n{\npublic:\n      \n";

            // output leaderboard ids
            str += "    enum LeaderboardIds\n    {\n";

            // Counts skill boards so they can be left out of LEADERBOARDS_COUNT; for example 5
            // boards with 2 skill ones give a count of 3.
            int skillLeaderboards = 0;
            for (int i = 0; i < m_Leaderboards.Count; ++i)
            {
                Leaderboard lb = (Leaderboard)m_Leaderboards[i];
                if (lb.IsSkill)
                {
                    ++skillLeaderboards;
                }
                else
                {
                    // Enum names are the board name with spaces turned into underscores and
                    // upper-cased, for example "Race Time" becomes "RACE_TIME".
                    String lwrClassName = lb.GetName().Replace(" ", "_").ToUpper();
                    str += String.Format("        {0} = {1},\n", lwrClassName, lb.LeaderboardId);
                }
            }
            // output the count
            str += "        LEADERBOARDS_COUNT = " + (m_Leaderboards.Count - skillLeaderboards) + "\n";
            str += "    };\n    \n    \n    ";

            // output the static function to obtain the count
            str += "static unsigned GetLeaderboardCount() { return LEADERBOARDS_COUNT; }\n    \n    \n    ";

            // output the static function to obtain names for leaderboards'
            str += "static const char* GetLeaderboardName(const int lbId)\n    {\n        switch(lbId)\n        {\n";
            // GetLeaderboardName maps each non-skill enum value back to the board's original name;
            // an unmatched id reaches Assert(0) and returns "UNKNOWN".
            for (int i = 0; i < m_Leaderboards.Count; ++i)
            {
                Leaderboard lb = (Leaderboard)m_Leaderboards[i];
                if (!lb.IsSkill)
                {
                    String lwrClassName = lb.GetName().Replace(" ", "_").ToUpper();
                    str += String.Format("        case {0}: return \"{1}\";\n", lwrClassName, lb.GetName());
                }
            }
            str += "        }\n        Assert(0);\n        return \"UNKNOWN\";\n    }\n    \n    \n    ";

            // output the static function to obtain leaderboard ids by index
            str += "static int IndexToId(const int index)\n    {\n        switch(index)\n        {\n";
            for (int i = 0; i < m_Leaderboards.Count; ++i)
            {
                Leaderboard lb = (Leaderboard)m_Leaderboards[i];
                if (!lb.IsSkill)
                {
                    String lwrClassName = lb.GetName().Replace(" ", "_").ToUpper();
                    // The case label is the board's position in the full list, skill boards
                    // included, so labels skip the positions of skill boards and need not run from
                    // 0 to LEADERBOARDS_COUNT - 1.
                    str += String.Format("        case {0}: return {1};\n", i, lwrClassName);
                }
            }
            str += "        }\n        Assert(0);\n        return 0;\n    }\n    \n    \n    ";

            // output the static function to check if the leaderboard is valid
            str += "static bool GetIsValid(const int lbId)\n    {\n        switch(lbId)\n        {\n";
            // GetIsValid returns true only for ids of non-skill boards and false for everything
            // else.
            for (int i = 0; i < m_Leaderboards.Count; ++i)
            {
                Leaderboard lb = (Leaderboard)m_Leaderboards[i];
                if (!lb.IsSkill)
                {
                    String lwrClassName = lb.GetName().Replace(" ", "_").ToUpper();
                    str += String.Format("        case {0}: return true;\n", lwrClassName, lb.GetName());
                }
            }
            str += "        }\n        return false;\n    }\n};\n";
            return str;
        }

        /// <summary>
        /// Outputs the string.
        /// </summary>
        public virtual String ToEnumString()
        {
            String str = "";

            // Clan output prefixes every enum name and function name with CLAN_, and every
            // returned name string with Clan_.
            bool isClan = (m_LeaderboardType == eLeaderboardtypes.LEADERBOARD_TYPE_CLAN);

            str += "    \nUSING \"commands_misc.sch\"    \n    \n";

            // The LEADERBOARDS_TYPES_ENUM block is written only for the non-clan type, so it
            // appears once across the clan and non-clan outputs.
            if(!isClan)
            {
                str += "    \n    //PURPOSE\n";
                str += "    //   Enum with all leaderboard types.\n";
                str += "    ENUM LEADERBOARDS_TYPES_ENUM\n";
                str += string.Format("        LEADERBOARD_TYPE_INVALID = 0,\n");
                str += string.Format("        LEADERBOARD_TYPE_PLAYER,\n");
                str += string.Format("        LEADERBOARD_TYPE_GROUP,\n");
                str += string.Format("        LEADERBOARD_TYPE_GROUP_MEMBER\n");
                str += "    ENDENUM\n";
                str += "    \n";
            }

            // output leaderboard ids
            str += "    \n    //PURPOSE\n";
            str += "    //   Enum with all leaderboard ids.\n";
            str += "    ENUM ";
            if(isClan)
            {
                str += "CLAN_";
            }
            str += "LEADERBOARDS_ENUM\n";

            // Skill boards are counted and skipped, so the emitted enum lists only non-skill
            // boards with their LeaderboardId values.
            int skillLeaderboards = 0;
            for (int i = 0; i < m_Leaderboards.Count; ++i)
            {
                Leaderboard lb = (Leaderboard)m_Leaderboards[i];
                if (lb.IsSkill)
                {
                    ++skillLeaderboards;
                }
                else
                {
                    String lwrClassName = lb.GetName().Replace(" ", "_").ToUpper();
                    if(isClan)
                    {
                        str += String.Format("        CLAN_{0} = {1},\n", lwrClassName, lb.LeaderboardId);
                    }
                    else
                    {
                        str += String.Format("        {0} = {1},\n", lwrClassName, lb.LeaderboardId);
                    }
                }
            }
            // output the count
            str += "        ";
            if(isClan)
            {
                str += "CLAN_";
            }
            // The count line ends with a comma because the INVALID entry, fixed at 0, follows it
            // as the last enum member.
            str += string.Format("LEADERBOARDS_COUNT = {0},\n", m_Leaderboards.Count - skillLeaderboards);
            str += "        ";
            if(isClan)
            {
                str += "CLAN_";
            }
            str += string.Format("LEADERBOARDS_INVALID = 0\n", m_Leaderboards.Count - skillLeaderboards);
            str += "    ENDENUM\n    \n    \n\t";

            // output the function to obtain names for leaderboards'
            str += "//PURPOSE\n";
            str += "\t//   Returns the leaderboard name.\n";
            if(isClan)
            {
                str += "\tFUNC STRING GET_CLAN_LEADERBOARD_NAME(CLAN_LEADERBOARDS_ENUM lbId)\n";
            }
            else
            {
                str += "\tFUNC STRING GET_LEADERBOARD_NAME(LEADERBOARDS_ENUM lbId)\n";
            }
            str += "    \n\t\tSWITCH lbId\n";
            // Name cases return the board's original name, prefixed with Clan_ in clan output; the
            // enum name is the upper-case form from the same board.
            for (int i = 0; i < m_Leaderboards.Count; ++i)
            {
                Leaderboard lb = (Leaderboard)m_Leaderboards[i];
                if (!lb.IsSkill)
                {
                    String lwrClassName = lb.GetName().Replace(" ", "_").ToUpper();
                    if(isClan)
                    {
                        str += String.Format("\t\t\tCASE CLAN_{0} RETURN \"Clan_{1}\"\n", lwrClassName, lb.GetName());
                    }
                    else
                    {
                        str += String.Format("\t\t\tCASE {0} RETURN \"{1}\"\n", lwrClassName, lb.GetName());
                    }
                }
            }
            str += "\t\tENDSWITCH\n\n\t\tRETURN \"UNKNOWN\"\n\tENDFUNC\n\n    \n    \n\t";

            // output the function to obtain leaderboard ids by index
            str += "//PURPOSE\n";
            str += "\t//   Returns the leaderboard Id by index.\n";
            if(isClan)
            {
                str += "\tFUNC INT GET_CLAN_LEADERBOARD_ID_BY_INDEX(INT index)\n";
            }
            else
            {
                str += "\tFUNC INT GET_LEADERBOARD_ID_BY_INDEX(INT index)\n";
            }
            str += "    \n\t\tSWITCH index\n";
            // As in ToCUtilString, the index is the position in the full list, so skill boards
            // leave gaps in the cases.
            for (int i = 0; i < m_Leaderboards.Count; ++i)
            {
                Leaderboard lb = (Leaderboard)m_Leaderboards[i];
                if (!lb.IsSkill)
                {
                    String lwrClassName = lb.GetName().Replace(" ", "_").ToUpper();
                    if(isClan)
                    {
                        str += String.Format("\t\t\tCASE {0} RETURN CLAN_{1}\n", i, lwrClassName);
                    }
                    else
                    {
                        str += String.Format("\t\t\tCASE {0} RETURN {1}\n", i, lwrClassName);
                    }
                }
            }
            // An index with no case returns the INVALID enum value.
            str += "\t\tENDSWITCH\n\n\t\tRETURN ";
            if(isClan)
            {
                str += "CLAN_";
            }
            str += string.Format("LEADERBOARDS_INVALID\n", m_Leaderboards.Count - skillLeaderboards);
            str += "\tENDFUNC\n\n";

            // output the function to obtain the leaderboard enum by name
            str += "\t//PURPOSE\n\t//   Returns the leaderboard enum given the game.\n";
            if(isClan)
            {
                str += "\tFUNC CLAN_LEADERBOARDS_ENUM GET_CLAN_LEADERBOARD_ENUM_BY_NAME(STRING lbName)\n";
            }
            else
            {
                str += "\tFUNC LEADERBOARDS_ENUM GET_LEADERBOARD_ENUM_BY_NAME(STRING lbName)\n";
            }
            // The name lookup compares hashes: the input name is hashed once and tested against
            // the hash of each board's name string.
            str += "\n\t\tINT hashedLbName =  GET_HASH_KEY(lbName)\n";
            bool isFirstTest = true;
            for (int i = 0; i < m_Leaderboards.Count; ++i)
            {
                Leaderboard lb = (Leaderboard)m_Leaderboards[i];
                if (!lb.IsSkill)
                {
                    String lwrClassName = lb.GetName().Replace(" ", "_").ToUpper();
                    if(isClan)
                    {
                        lwrClassName = "CLAN_" + lwrClassName;
                    }
                    // IF goes only on the first test written, as skill leaderboards are skipped.
                    String str2 = "ELIF";
                    if(isFirstTest)
                    {
                        str2 = "IF";
                        isFirstTest = false;
                    }
                    if(isClan)
                    {
                        str += String.Format("\t\t{2} GET_HASH_KEY(\"Clan_{0}\") = hashedLbName\n\t\t\tRETURN {1}\n", lb.GetName(), lwrClassName, str2);
                    }
                    else
                    {
                        str += String.Format("\t\t{2} GET_HASH_KEY(\"{0}\") = hashedLbName\n\t\t\tRETURN {1}\n", lb.GetName(), lwrClassName, str2);
                    }
                }
            }
            // ENDIF is written only if at least one IF was written; with no non-skill boards the
            // function just returns the INVALID value.
            if(!isFirstTest)
            {
                str += "\t\tENDIF\n";
            }
            str += "\n\t\tRETURN ";
            if(isClan)
            {
                str += "CLAN_";
            }
            str += string.Format("LEADERBOARDS_INVALID\n", m_Leaderboards.Count - skillLeaderboards);
            str += "\tENDFUNC\n\n";

            return str;
        }

        /// <summary>
        /// To the summary.
        /// </summary>
        public String ToSummary()
        {
            // The summary is wrapped in a C block comment, so it can be appended to generated
            // source without being compiled.
            String str = "\n\n\n/*";
            str += "\n";
            for (int i = 0; i < m_Leaderboards.Count; i++)
            {
                Leaderboard lb = (Leaderboard)m_Leaderboards[i];

                if(lb.IsSkill == false)
                {
                    str += "---------------------------------------------------------\n";
                    String nm = lb.GetName().Replace(" ","_").ToUpper();
                    // Only non-skill boards are listed, each under a dashed separator with its
                    // upper-case name, id and column count.
                    str += "Name: " + nm + "\nID: " + lb.LeaderboardId+ "\nNum Cols: " + lb.Columns.Count +"\nColumn Info: \n";
                    
                    for (int j = 0; j < lb.Columns.Count; j++)
                    {
                        Leaderboard.Column col = (Leaderboard.Column)lb.Columns[j];
                        String star = "";
                        // A leading star marks columns whose IsRatingColumn is true.
                        if(col.IsRatingColumn())
                        {
                            star = "*";
                        }
                        star += col.m_Name;

                        // Each column line shows its name, aggregation method, the update
                        // property's column id name and a type name that depends on the
                        // leaderboard type.
                        str += "    " + star + "( "+ col.m_AggregationMethod + " ) : " + col.m_UpdateProp.GetColumnIdName() + " - " + DataTypes.GetColumnTypeStrFromType(col.m_UpdateProp.Type, m_LeaderboardType) + "\n";
                    }
                    str += "\n\n";
                }
            }
            str += "*/";
            return str;        
        }
#endregion Public methods
    }
}
