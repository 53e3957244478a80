/*
 * Builds an Atlas ruleset of keys, stats and rules from leaderboard definitions and writes it out
 * as XML. Reset must run first. It clears the three name-keyed lists, can reload a previous Atlas
 * XML so that existing names keep their IDs, and then adds the version and arena keys. It then
 * adds each leaderboard's entries, padding stats so that no leaderboard crosses a 1000-stat page.
 * AddKey, AddStat and AddRule hand out IDs and track the highest of each kind. WriteFile then
 * writes keys and rules in ID order and stats in name order, through WriteLine, which holds the
 * indentation and the stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace xlast2c
{
	internal class AtlasXmlWriter
	{
		/// <summary>
		/// Each list is keyed by name, so adding a name that is already present replaces that entry
		/// and keeps its ID; the IDs themselves are stored on the entries.
		/// </summary>
		SortedList<string, AtlasKey> m_Keys;
		SortedList<string, AtlasStat> m_Stats;
		SortedList<string, AtlasRule> m_Rules;
		/// <summary>
		/// Largest ID seen for each kind. An entry added with ID 0 gets one more than this, e.g. a
		/// highest of 7 gives 8.
		/// </summary>
		int m_HighestKeyId;
		int m_HighestStatId;
		int m_HighestRuleId;

		/// <summary>
		/// Path given to ProcessPrevAtlasXml, empty when there is none. WriteFile reads its Length,
		/// so Reset must run before WriteFile.
		/// </summary>
		string m_PrevAtlasXml;
		/// <summary>
		/// Counts taken after loading the previous file, including the padding stats for deleted
		/// IDs, and reported in WriteFile's closing comments.
		/// </summary>
		int m_NumPrevKeys;
		int m_NumPrevStats;
		int m_NumPrevRules;
		int m_NumDeletedPadStats;
		/// <summary>
		/// Filler stats added by Reset when a leaderboard would not fit on the current 1000-stat
		/// page.
		/// </summary>
		int m_NumPagePadStats;
		/// <summary>
		/// AddStat raises this for each Static-category stat, and paging subtracts it from the stat
		/// count. Reset does not clear it.
		/// </summary>
		int m_NumStaticStats;

		/// <summary>
		/// Only WriteFile opens this; WriteLine, WriteKey and WriteStat all need it open.
		/// </summary>
		StreamWriter m_StreamWriter;
		int m_IndentLevel;

		uint m_MajorVersion;
		uint m_MinorVersion;

		/// <summary>
		/// Reset sets this from its noInt64 argument; because it is static, all instances share it.
		/// </summary>
		public static bool m_NoInt64;

		/// <summary>
		/// Feeds Key, Stat and Rule elements under the previous file's Ruleset through AddKey,
		/// AddStat and AddRule, then fills gaps in the stat IDs. Returns true with nothing loaded
		/// for an empty name, and false with nothing loaded when the file is missing.
		/// </summary>
		public bool ProcessPrevAtlasXml(string filename)
		{
			m_PrevAtlasXml = filename;
			m_NumPrevKeys = 0;
			m_NumPrevStats = 0;
			m_NumPrevRules = 0;

			if (filename.Length < 1)
			{
				return true;
			}

			FileInfo lxlFileInfo = new FileInfo(filename);
			if (!lxlFileInfo.Exists)
			{
				Console.WriteLine(string.Format("\n{0} does not exist", filename));
				return false;
			}

			XmlDocument xmlDoc = new XmlDocument();
			// A null resolver keeps the loader from fetching external resources such as a DTD.
			xmlDoc.XmlResolver = null;
			string str = "file://" + lxlFileInfo.FullName;

			Console.WriteLine(string.Format("Opening {0}...", str));
			xmlDoc.Load(str);
			Console.WriteLine(string.Format("\nLoaded previous Atlas XML {0}, parsing...", filename));

			XmlElement ruleset = xmlDoc.DocumentElement["Ruleset"];
			// Only element children are taken, and other element names are ignored; a missing
			// Ruleset leaves the lists empty.
			for (XmlNode node = (ruleset != null) ? ruleset.FirstChild : null; node != null; node = node.NextSibling)
			{
				XmlElement xmlElement = node as XmlElement;
				if (xmlElement != null)
				{
					if (xmlElement.Name == "Key")
					{
						AddKey(new AtlasKey(xmlElement));
						continue;
					}

					if (xmlElement.Name == "Stat")
					{
						AddStat(new AtlasStat(xmlElement));
						continue;
					}

					if (xmlElement.Name == "Rule")
					{
						AddRule(new AtlasRule(xmlElement));
						continue;
					}
				}
			}

			// Create a sorted list based on stat ID
			SortedList<int, AtlasStat> sortedStats = new SortedList<int, AtlasStat>();
			// SortedList.Add throws on a duplicate key, so two previous stats that share an ID
			// stop processing here.
			foreach (KeyValuePair<string, AtlasStat> loopStat in m_Stats)
			{
				sortedStats.Add(loopStat.Value.GetId(), loopStat.Value);
			}

			m_NumDeletedPadStats = 0;
			// With stat IDs 1, 2 and 5, stats STAT_DELETED_PADDING_3 and STAT_DELETED_PADDING_4
			// are added under those IDs. AddStat keeps these IDs because they are nonzero and
			// below the highest.
			for (int id = 1; id < m_HighestStatId; id++)
			{
				if (!sortedStats.ContainsKey(id))
				{
					AtlasStat deletedPadStat = new AtlasStat(string.Format("STAT_DELETED_PADDING_{0}", id), AtlasType.Byte, "NONE", "Deleted Stat Padding", UsedForRating.NO);
					deletedPadStat.SetId(id);
					AddStat(deletedPadStat);
					m_NumDeletedPadStats++;
				}
			}

			// Taken after padding, so the previous stat count includes the padding stats.
			m_NumPrevKeys = m_Keys.Count;
			m_NumPrevStats = m_Stats.Count;
			m_NumPrevRules = m_Rules.Count;

			return true;
		}

		/// <summary>
		/// Order matters: the previous file is loaded first so its IDs win, then the fixed keys are
		/// added, then the leaderboards. If the previous file is missing, it returns after the
		/// message with empty lists.
		/// </summary>
		public void Reset(uint toolMajorVersion, uint toolMinorVersion, string prevAtlasXml, LeaderboardCollection leaderboards, bool noInt64)
		{
			m_MajorVersion = toolMajorVersion;
			m_MinorVersion = toolMinorVersion;
			m_NoInt64 = noInt64;

			m_Keys = new SortedList<string, AtlasKey>();
			m_Stats = new SortedList<string, AtlasStat>();
			m_Rules = new SortedList<string, AtlasRule>();
			m_HighestKeyId = 0;
			m_HighestStatId = 0;
			m_HighestRuleId = 0;
			m_NumDeletedPadStats = 0;
			m_NumPagePadStats = 0;

			if (!ProcessPrevAtlasXml(prevAtlasXml))
			{
				Console.WriteLine(string.Format("\nError processing previous Atlas XML file"));
				return;
			}

			// Version
            string strVersionKey = string.Format("XLAST2C_VERSION_{0}_{1}", m_MajorVersion, m_MinorVersion);
            // The key name carries the tool version, so a run with a different version adds a new
            // key while the older version key loaded from the previous file stays.
            AddKey(new AtlasKey(strVersionKey, AtlasType.Int, "NONE", "Version of XLAST2C that generated Atlas XML"));
			
			// Synthetic key for single-stat triple-key rating update for FFA ARENA mode
			AddKey(new AtlasKey("ARENA_FFA_PLACE", AtlasType.String ,"NONE", "ARENA_FFA_PLACE"));

			// Leaderboards
			ArrayList lbs = leaderboards.GetLeaderboards();
			// i advances only when a leaderboard is added. After a padding pass the loop runs
			// again at the same index, now at a page start.
			for (int i = 0; i < lbs.Count; )
			{
				int currStatCount = m_Stats.Count - m_NumStaticStats;
				
				// Page boundary: write page-level Gamer Handle and Gamer Name rules
				if ((currStatCount % 1000) == 0)
				{
					// E.g. 2000 counted stats give page 3. When the names are new, this pair of
					// Replace rules adds two stats, so a fresh page leaves 998 slots.
					int pageNum = (currStatCount / 1000) + 1;
					AddSimpleReplaceRule("rs_GamerHandle", string.Format("rs_GamerHandle_p{0}", pageNum), "NONE", "Gamer Handle", AtlasType.String, UsedForRating.NO);
					AddSimpleReplaceRule("rs_GamerName", string.Format("rs_GamerName_p{0}", pageNum), "NONE", "Gamer Name", AtlasType.String, UsedForRating.NO);
				}

				// Don't start a leaderboard on this page unless it will fit
				Leaderboard lb = (Leaderboard)lbs[i];
				// With 995 counted stats, 5 slots are left. A leaderboard needing 6 triggers five
				// page-padding stats, which brings the count to 1000, so the next pass writes page
				// 2's rules.
				int statsLeftOnPage = 1000 - ((m_Stats.Count - m_NumStaticStats) % 1000);
				if (statsLeftOnPage < GetNumStatsRequiredByLb(lb))
				{
					for (int padStat = 0; padStat < statsLeftOnPage; padStat++)
					{
						// The name uses the next stat ID, so each padding stat name differs.
						AddStat(new AtlasStat(string.Format("STAT_PAGE_PADDING_{0}", m_HighestStatId + 1), AtlasType.Byte, "NONE", "Page Padding", UsedForRating.NO));
						m_NumPagePadStats++;
					}
				}
				else
				{
					AddLeaderboard(lb);
					i++;
				}
			}
		}

		/// <summary>
		/// This counts one EXISTS stat plus one stat per column, or for a skill board 2 for
		/// rating and games played instead of the columns. It gives the page-fit size and must
		/// match what AddLeaderboard adds.
		/// </summary>
		public int GetNumStatsRequiredByLb(Leaderboard lb)
		{
			int numStatsRequired = 1 + lb.Columns.Count;
			if (lb.IsSkill)
			{
				numStatsRequired = 1 + 2;
			}

			return numStatsRequired;
		}

		/// <summary>
		/// Adds the EXISTS key, stat and Replace rule, then either one key, stat and rule per
		/// column or the fixed skill set. The stats added must total GetNumStatsRequiredByLb, or
		/// Reset's paging goes wrong.
		/// </summary>
		private void AddLeaderboard(Leaderboard lb)
		{
			AddExistsStat(lb);

			if (!lb.IsSkill)
			{
				for (int i = 0; i < lb.Columns.Count; i++)
				{
					Leaderboard.Column c = lb.Columns[i];

					ArrayList keys = new ArrayList();
					ArrayList statAggregationInputs = new ArrayList();
					
					// Input key, i.e. the XToast
					string inputKeyName = ComposeKeyName(string.Format("{0:x8}_{1:x8}", lb.LeaderboardId, c.m_UpdateProp.Id));
					AddKey(new AtlasKey(inputKeyName, AtlasTypeConverter.FromCType(c.m_UpdateProp.TypeStr), lb.GetName(), c.m_UpdateProp.GetFieldName()));
					keys.Add(inputKeyName);

					// Stat matching the data type in LBP, e.g. each column/property being copied up
					string statName = ComposeStatName(string.Format("{0:x8}_{1:x8}", lb.LeaderboardId, c.m_Id));
					// The stat is named after the column ID, so each column gets its own stat;
					// IsRatingColumn marks it as used for rating.
					AddStat(new AtlasStat(statName, AtlasTypeConverter.FromCType(c.m_LbProp.TypeStr), lb.GetName(), c.m_LbProp.GetFieldName(), c.IsRatingColumn() ? UsedForRating.YES : UsedForRating.NO));

					// All rules except for "Replace" use LBP stat as input
					string ruleOp = GetAtlasRuleOp(c.m_AggregationMethod);
					// Add, Maximum and Minimum also take the stat itself as an input. An unmapped
					// method gives UNKNOWN and is handled the same way.
					if (ruleOp != "Replace")
					{
						statAggregationInputs.Add(statName);
					}

					// Rule for updating LBP stat from XToast
					AddRule(new AtlasRule(ComposeRuleName(string.Format("{0:x8}_{1:x8}", lb.LeaderboardId, c.m_Id)), ruleOp, keys, statAggregationInputs, statName));
				}

				return;
			}

			/* Create stats, keys, and update rules for skill-based leaderboards - don't support other configurations */

			// Stats
			string ratingStatName = ComposeStatName(string.Format("{0:x8}_0000003d", lb.LeaderboardId));
			AddStat(new AtlasStat(ratingStatName, AtlasType.Int, lb.GetName(), "Rating", UsedForRating.YES));

			// This name has no STAT_ prefix, and neither do the names of the two Increment rules
			// below.
			string numGamesStatName = string.Format("NUM_GAMES_PLAYED_{0:x8}", lb.LeaderboardId);
			AddStat(new AtlasStat(numGamesStatName, AtlasType.Int, lb.GetName(), "NUM_GAMES_PLAYED", UsedForRating.NO));

			// On player eliminated
			string eloTeamInput = ComposeKeyName(string.Format("{0:x8}_ELO_TEAM", lb.LeaderboardId));
			AddKey(new AtlasKey(eloTeamInput, AtlasType.Byte, lb.GetName(), "Elo Team"));

			// On match finished
			string eloFfaKey = ComposeKeyName(string.Format("{0:x8}_ELO_FFA", lb.LeaderboardId));
			AddKey(new AtlasKey(eloFfaKey, AtlasType.Byte, lb.GetName(), "Elo FFA"));

			// Team game Elo update, typically on event Player Eliminated
			ArrayList testKeys = new ArrayList();
			testKeys.Add(eloTeamInput);
			ArrayList statInputs = new ArrayList();
			statInputs.Add(numGamesStatName);
			// Each Elo key raises the games-played count through its own rule, so team and FFA
			// results are both counted.
			AddRule(new AtlasRule(string.Format("NUM_GAMES_PLAYED_{0:x8}_ELO_TEAM", lb.LeaderboardId), "Increment", testKeys, statInputs, numGamesStatName));

			// FFA game Elo update, typically for use on event "End match" or similar
			ArrayList ffaKeys = new ArrayList();
			ffaKeys.Add(eloFfaKey);
			statInputs = new ArrayList();
			statInputs.Add(numGamesStatName);
			AddRule(new AtlasRule(string.Format("NUM_GAMES_PLAYED_{0:x8}_ELO_FFA", lb.LeaderboardId), "Increment", ffaKeys, statInputs, numGamesStatName));

			// Team game Elo update, typically on event Player Eliminated
			ArrayList teamInputKeys = new ArrayList();
			teamInputKeys.Add(eloTeamInput);
			ArrayList teamInputStats = new ArrayList();
			teamInputStats.Add(ratingStatName);
			teamInputStats.Add(numGamesStatName);
			AddRule(new AtlasRule(ComposeRuleName(string.Format("{0:x8}_0000003d_ELO_TEAM", lb.LeaderboardId)), "StandardELO", teamInputKeys, teamInputStats, ratingStatName));

			// FFA game Elo update, typically for use on event "End match" or similar
			ArrayList singleInputFFAKeys = new ArrayList();
			singleInputFFAKeys.Add(eloFfaKey);
			// Reset registers ARENA_FFA_PLACE before any leaderboard is added; without it,
			// WriteFile would leave this input out and print a warning.
			singleInputFFAKeys.Add("ARENA_FFA_PLACE");
			ArrayList ffaInputStats = new ArrayList();
			ffaInputStats.Add(ratingStatName);
			ffaInputStats.Add(numGamesStatName);
			AddRule(new AtlasRule(ComposeRuleName(string.Format("{0:x8}_0000003d_ELO_FFA", lb.LeaderboardId)), "StandardELO", singleInputFFAKeys, ffaInputStats, ratingStatName));
		}

		/// <summary>
		/// Only the description is escaped; the name is written as stored, so names must not
		/// contain quotes or angle brackets.
		/// </summary>
		public void WriteKey(AtlasKey key)
        {
			WriteLine(string.Format("<Key name=\"{0}\" id=\"{1}\" type=\"{2}\" desc=\"{3}\" />",
				key.GetName(),
				key.GetId(),
				AtlasTypeConverter.ToStr(key.GetAtlasType()),
				System.Security.SecurityElement.Escape(key.GetDesc())));
		}

		public void WriteStat(AtlasStat stat)
		{
			// Any category other than Player is written as Static, with a value attribute.
			if (stat.GetCategory() == AtlasStat.StatCategory.Player)
			{
				WriteLine(string.Format("<Stat name=\"{0}\" id=\"{1}\" category=\"{2}\" type=\"{3}\" desc=\"{4}\" />",
					stat.GetName(),
					stat.GetId(),
					"Player",
					AtlasTypeConverter.ToStr(stat.GetAtlasType()),
					System.Security.SecurityElement.Escape(stat.GetDesc())));
			}
			else
			{
				WriteLine(string.Format("<Stat name=\"{0}\" id=\"{1}\" category=\"{2}\" type=\"{3}\" desc=\"{4}\" value=\"{5}\"/>",
					stat.GetName(),
					stat.GetId(),
					"Static",
					AtlasTypeConverter.ToStr(stat.GetAtlasType()),
					System.Security.SecurityElement.Escape(stat.GetDesc()),
					stat.GetValue()));
			}
		}

		/// <summary>
		/// Writes the XML declaration and the Ruleset with keys, stats and rules, then closing
		/// comments after the root element. An existing read-only file stops it before anything is
		/// written; otherwise the file is created or overwritten.
		/// </summary>
		public void WriteFile(string filename, string gamespyGameName, string atlasVersion)
		{
			FileInfo lxlFileInfo = new FileInfo(filename);
			if (lxlFileInfo.Exists && lxlFileInfo.IsReadOnly)
			{
				Console.WriteLine(string.Format("\nCould not write Atlas XML: {0} is read-only", lxlFileInfo.FullName));
				return;
			}

			m_StreamWriter = File.CreateText(lxlFileInfo.FullName);
			// Lines end with a bare line feed on every platform.
			m_StreamWriter.NewLine = "\n";

			Console.WriteLine(string.Format("Writing Atlas XML to {0}...", lxlFileInfo.FullName));

			m_IndentLevel = 0;
			WriteLine("<?xml version=\"1.0\" ?>");
			WriteLine("<Atlas>");
			m_IndentLevel++;
			WriteLine("<!--RULESET DEFINITION-->");
			WriteLine(string.Format("<Ruleset gameName=\"{0}\" version=\"{1}\">", gamespyGameName, atlasVersion));
			WriteLine("");
			m_IndentLevel++;
			WriteLine("<!--KEYS-->");

			// Create a sorted list based on key ID
			SortedList<int, AtlasKey> sortedKeys = new SortedList<int, AtlasKey>();
			foreach (KeyValuePair<string, AtlasKey> loopKey in m_Keys)
			{
				sortedKeys.Add(loopKey.Value.GetId(), loopKey.Value);
			}

			foreach (KeyValuePair<int, AtlasKey> loopKey in sortedKeys)
			{
				WriteKey(loopKey.Value);
			}

			WriteLine("");
			WriteLine("<!--STATS-->");

			// Stats are written in the name order of m_Stats, not by ID.
			foreach (KeyValuePair<string, AtlasStat> loopStat in m_Stats)
			{
				WriteStat(loopStat.Value);
			}

			WriteLine("");
			WriteLine("<!--RULES-->");

			// Create a sorted list based on rule ID
			SortedList<int, AtlasRule> sortedRules = new SortedList<int, AtlasRule>();
			foreach (KeyValuePair<string, AtlasRule> loopRule in m_Rules)
			{
				sortedRules.Add(loopRule.Value.GetId(), loopRule.Value);
			}

			foreach (KeyValuePair<int, AtlasRule> loopRule in sortedRules)
			{
				AtlasRule rule = loopRule.Value;
				WriteLine(string.Format("<Rule name=\"{0}\" id=\"{1}\" operation=\"{2}\" desc=\"\">",
					rule.GetName(), rule.GetId(), rule.GetOperation()));
				m_IndentLevel++;

				// A reference to a name that is not in the lists is left out of the XML and
				// reported on the console instead.
				for (int i = 0; i < rule.GetKeyInputs().Count; i++)
				{
					string name = (string)rule.GetKeyInputs()[i];
					if (IsKeyRegistered(name))
					{
						WriteLine(string.Format("<InputKey name=\"{0}\" />", name));
					}
					else
					{
						Console.WriteLine("Key {0} referenced by rule {1} is not registered; XML will fail Atlas import", name, rule.GetName());
					}
				}

				for (int i = 0; i < rule.GetStatInputs().Count; i++)
				{
					string name = (string)rule.GetStatInputs()[i];
					if (IsStatRegistered(name))
					{
						WriteLine(string.Format("<InputStat name=\"{0}\" />", name));
					}
					else
					{
						Console.WriteLine("Stat {0} referenced by rule {1} is not registered; XML will fail Atlas import", name, rule.GetName());
					}
				}

				if (IsStatRegistered(rule.GetStatOutput()))
				{
					WriteLine(string.Format("<OutputStat name=\"{0}\" />", rule.GetStatOutput()));
				}
				else
				{
					Console.WriteLine("Output stat {0} referenced by rule {1} is not registered; XML will fail Atlas import", rule.GetStatOutput(), rule.GetName());
				}

				m_IndentLevel--;
				WriteLine("</Rule>");
			}

			WriteLine("");
			m_IndentLevel--;
			WriteLine("</Ruleset>");
			m_IndentLevel--;
			WriteLine("</Atlas>");

			// These comments come after </Atlas>, which XML allows after the root element.
			WriteLine(string.Format("<!-- GENERATED WITH XLAST2C V{0}.{1} -->",
				m_MajorVersion,
				m_MinorVersion));
			WriteLine(string.Format("<!-- {0} keys, {1} stats ({2} page padding, {3} static), {4} rules, {5} SAKE fields -->",
				m_Keys.Count,
				m_Stats.Count,
				m_NumPagePadStats,
				m_NumStaticStats,
				m_Rules.Count,
				GetNumSakeFields()));

			// Details of the previous file appear only when a path was given.
			if (m_PrevAtlasXml.Length > 0)
			{
				WriteLine(string.Format("<!-- This file extended file {0}, which had {1} keys, {2} stats, and {3} rules -->", m_PrevAtlasXml, m_NumPrevKeys, m_NumPrevStats, m_NumPrevRules));
				WriteLine(string.Format("<!-- Padding stats were addded for {0} ID gaps in {1} -->", m_NumDeletedPadStats, m_PrevAtlasXml));
			}

			m_StreamWriter.Close();
		}

		/// <summary>
		/// The null check covers calls made before Reset has created the lists.
		/// </summary>
		private bool IsKeyRegistered(string name)
		{
			return m_Keys != null && m_Keys.ContainsKey(name);
		}

		private bool IsStatRegistered(string name)
		{
			return m_Stats != null && m_Stats.ContainsKey(name);
		}

		/// <summary>
		/// If the name exists, the new key takes the old ID and replaces the old entry. A higher
		/// nonzero ID then raises the maximum, ID 0 gets the next one, and a lower nonzero ID is
		/// kept. E.g. with a maximum of 4, ID 0 becomes 5, and ID 9 raises the maximum to 9.
		/// </summary>
		private void AddKey(AtlasKey v)
		{
			AtlasKey existingKey;
			if (m_Keys.TryGetValue(v.GetName(), out existingKey))
			{
				// Replacing - preserve ID
				v.SetId(existingKey.GetId());
				m_Keys.Remove(existingKey.GetName());
			}

			if (v.GetId() > m_HighestKeyId)
			{
				m_HighestKeyId = v.GetId();
			}
			else if (v.GetId() == 0)
			{
				v.SetId(++m_HighestKeyId);
			}

			m_Keys.Add(v.GetName(), v);
		}

		/// <summary>
		/// Uses the same ID rules as AddKey, and also counts Static stats for paging.
		/// </summary>
		private void AddStat(AtlasStat v)
		{
			AtlasStat existingStat;
			if (m_Stats.TryGetValue(v.GetName(), out existingStat))
			{
				// Replacing - preserve ID
				v.SetId(existingStat.GetId());
				m_Stats.Remove(existingStat.GetName());
			}

			if (v.GetId() > m_HighestStatId)
			{
				m_HighestStatId = v.GetId();
			}
			else if (v.GetId() == 0)
			{
				v.SetId(++m_HighestStatId);
			}

			if (v.GetCategory() == AtlasStat.StatCategory.Static)
			{
				m_NumStaticStats++;
			}

			m_Stats.Add(v.GetName(), v);
		}

		/// <summary>
		/// Uses the same ID rules as AddKey.
		/// </summary>
		private void AddRule(AtlasRule v)
		{
			AtlasRule existingRule;
			if (m_Rules.TryGetValue(v.GetName(), out existingRule))
			{
				// Replacing - preserve ID
				v.SetId(existingRule.GetId());
				m_Rules.Remove(existingRule.GetName());
			}

			if (v.GetId() > m_HighestRuleId)
			{
				m_HighestRuleId = v.GetId();
			}
			else if (v.GetId() == 0)
			{
				v.SetId(++m_HighestRuleId);
			}

			m_Rules.Add(v.GetName(), v);
		}

		private int GetNumSakeFields()
		{
			return m_Stats.Count + 2; // stats plus 'playerId' and 'timestamp'
		}
		
		private string ComposeKeyName(string name)
		{
			return "KEY_" + name;
		}

		private string ComposeStatName(string name)
		{
			return "STAT_" + name;
		}

		private string ComposeRuleName(string name)
		{
			return "RULE_" + name;
		}

		/// <summary>
		/// Makes a Replace rule that copies KEY_ plus the key part into STAT_ plus the stat part,
		/// with no stat inputs. E.g. rs_GamerHandle with rs_GamerHandle_p2 gives rule
		/// RULE_rs_GamerHandle_p2. Every page shares KEY_rs_GamerHandle, and adding it again keeps
		/// its ID.
		/// </summary>
		private void AddSimpleReplaceRule(string shortKeyName, string shortStatName, string lbName, string friendlyName, AtlasType type, UsedForRating usedForRating)
		{
			string inputKeyNameName = ComposeKeyName(shortKeyName);
			string statName = ComposeStatName(shortStatName);
			AddKey(new AtlasKey(inputKeyNameName, type, lbName, friendlyName));
			AddStat(new AtlasStat(statName, type, lbName, friendlyName, usedForRating));

			ArrayList keys = new ArrayList();
			keys.Add(inputKeyNameName);
			ArrayList statAggregationInputs = new ArrayList();
			AddRule(new AtlasRule(ComposeRuleName(shortStatName), "Replace", keys, statAggregationInputs, statName));
		}

		private void AddSimpleReplaceRule(string name, string lbName, string friendlyName, AtlasType type, UsedForRating usedForRating)
		{
			AddSimpleReplaceRule(name, name, lbName, friendlyName, type, usedForRating);
		}

		/// <summary>
		/// Gives the same key name that AddExistsStat creates, since it passes one short name as
		/// both the key part and the stat part.
		/// </summary>
		private string GetExistsKeyName(Leaderboard lb)
		{
			return ComposeKeyName(string.Format("{0:x8}_EXISTS", lb.LeaderboardId));
		}

		private string GetExistsStatName(Leaderboard lb)
		{
			return ComposeStatName(string.Format("{0:x8}_EXISTS", lb.LeaderboardId));
		}

		private void AddExistsStat(Leaderboard lb)
		{
			AddSimpleReplaceRule(string.Format("{0:x8}_EXISTS", lb.LeaderboardId), lb.GetName(), "Exists", AtlasType.Byte, UsedForRating.NO);
		}

		/// <summary>
		/// Any other value, including null, gives UNKNOWN, which is still written as the operation.
		/// </summary>
		private string GetAtlasRuleOp(string aggregationMethod)
		{
			if (aggregationMethod == "AGG_LAST")
			{
				return "Replace";
			}

			if (aggregationMethod == "AGG_SUM")
			{
				return "Add";
			}

			if (aggregationMethod == "AGG_MAX")
			{
				return "Maximum";
			}

			if (aggregationMethod == "AGG_MIN")
			{
				return "Minimum";
			}

			return "UNKNOWN";
		}

		/// <summary>
		/// Adds one tab per indent level; it throws if WriteFile has not opened the stream.
		/// </summary>
		private void WriteLine(string text)
		{
			string s = "";
			for (int i = 0; i < m_IndentLevel; i++)
			{
				s = s + "\t";
			}
			s = s + text;

			m_StreamWriter.WriteLine(s);
		}
	}
}
