using System.Xml;

namespace xlast2c
{
	/// <summary>
	/// One input key of the Atlas ruleset. The id stays 0 until AtlasXmlWriter assigns one, or is
	/// read back from a previous ruleset.
	/// </summary>
	internal class AtlasKey
	{
		string m_Name;
		int m_Id;
		AtlasType m_Type;
		string m_Desc;

		/// <summary>
		/// The leaderboard name says where the key comes from; the ruleset does not hold it.
		/// </summary>
		public AtlasKey(string name, AtlasType type, string lbName, string desc)
		{
			m_Name = name;
			m_Type = type;
			m_Desc = desc;
		}

		/// <summary>
		/// Reads a Key element as WriteKey writes it.
		/// </summary>
		public AtlasKey(XmlElement element)
		{
			m_Name = element.GetAttribute("name");
			m_Id = int.Parse(element.GetAttribute("id"));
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

		public AtlasType GetAtlasType()
		{
			return m_Type;
		}

		public string GetDesc()
		{
			return m_Desc;
		}
	}
}
