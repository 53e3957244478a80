using System.Collections;
using System.Xml;

namespace xlast2c
{
	/// <summary>
	/// One rule of the Atlas ruleset: an operation that takes input keys and stats and writes an
	/// output stat. The id stays 0 until AtlasXmlWriter assigns one, or is read back from a
	/// previous ruleset.
	/// </summary>
	internal class AtlasRule
	{
		string m_Name;
		int m_Id;
		string m_Operation;
		ArrayList m_KeyInputs;
		ArrayList m_StatInputs;
		string m_StatOutput;

		public AtlasRule(string name, string operation, ArrayList keyInputs, ArrayList statInputs, string statOutput)
		{
			m_Name = name;
			m_Operation = operation;
			m_KeyInputs = keyInputs;
			m_StatInputs = statInputs;
			m_StatOutput = statOutput;
		}

		/// <summary>
		/// Reads a Rule element and its InputKey, InputStat and OutputStat children as WriteFile
		/// writes them.
		/// </summary>
		public AtlasRule(XmlElement element)
		{
			m_Name = element.GetAttribute("name");
			m_Id = int.Parse(element.GetAttribute("id"));
			m_Operation = element.GetAttribute("operation");
			m_KeyInputs = new ArrayList();
			m_StatInputs = new ArrayList();
			m_StatOutput = "";
			foreach (XmlNode node in element.ChildNodes)
			{
				XmlElement child = node as XmlElement;
				if (child == null)
				{
					continue;
				}
				if (child.Name == "InputKey")
				{
					m_KeyInputs.Add(child.GetAttribute("name"));
				}
				else if (child.Name == "InputStat")
				{
					m_StatInputs.Add(child.GetAttribute("name"));
				}
				else if (child.Name == "OutputStat")
				{
					m_StatOutput = child.GetAttribute("name");
				}
			}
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

		public string GetOperation()
		{
			return m_Operation;
		}

		public ArrayList GetKeyInputs()
		{
			return m_KeyInputs;
		}

		public ArrayList GetStatInputs()
		{
			return m_StatInputs;
		}

		public string GetStatOutput()
		{
			return m_StatOutput;
		}
	}
}
