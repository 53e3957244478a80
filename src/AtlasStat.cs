using System.Xml;

namespace xlast2c
{
	/// <summary>
	/// One stat of the Atlas ruleset: a player stat that rules update, or a static one that holds
	/// a fixed value. The id stays 0 until AtlasXmlWriter assigns one, or is read back from a
	/// previous ruleset.
	/// </summary>
	internal class AtlasStat
	{
		public enum StatCategory
		{
			Player,
			Static
		}

		string m_Name;
		int m_Id;
		StatCategory m_Category = StatCategory.Player;
		AtlasType m_Type;
		string m_Desc;
		string m_Value = "";

		/// <summary>
		/// A player stat. The leaderboard name and whether it rates say where it comes from; the
		/// ruleset does not hold them.
		/// </summary>
		public AtlasStat(string name, AtlasType type, string lbName, string desc, UsedForRating usedForRating)
		{
			m_Name = name;
			m_Type = type;
			m_Desc = desc;
		}

		/// <summary>
		/// Reads a Stat element as WriteStat writes it; only a Static one has a value.
		/// </summary>
		public AtlasStat(XmlElement element)
		{
			m_Name = element.GetAttribute("name");
			m_Id = int.Parse(element.GetAttribute("id"));
			if (element.GetAttribute("category") == "Static")
			{
				m_Category = StatCategory.Static;
				m_Value = element.GetAttribute("value");
			}
			m_Type = AtlasTypeConverter.FromStr(element.GetAttribute("type"));
			m_Desc = element.GetAttribute("desc");
		}

		public string GetName()
		{
			return m_Name;
		}

		public int GetId()
		{
			return m_Id;
		}

		public void SetId(int id)
		{
			m_Id = id;
		}

		public StatCategory GetCategory()
		{
			return m_Category;
		}

		public AtlasType GetAtlasType()
		{
			return m_Type;
		}

		public string GetDesc()
		{
			return m_Desc;
		}

		public string GetValue()
		{
			return m_Value;
		}
	}
}
