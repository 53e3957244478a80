using System;
using System.Diagnostics;
using System.Collections;
using System.Xml;


namespace xlast2c
{
	/// <summary>
	/// Gamer pictures from the GameConfigProject section, keyed by their parsed property Id.
	/// </summary>
	internal class GamerPictures
	{
		public void Reset(XmlDocument doc)
		{
			Trace.WriteLine( "Collecting Gamerpictures...");

			XmlElement root = doc.DocumentElement;
			XmlElement gcp = root["GameConfigProject"];
			XmlElement gamerpictures = (gcp!=null) ? gcp["GamerPictures"] : null;
			// Only element children are read; a comment is skipped.
			XmlElement current = (gamerpictures!=null) ? (XmlElement)gamerpictures.SelectSingleNode("*") : null;

			m_htGamerPictures = new Hashtable();

			while(current!=null)
			{
				Property gamerPicture = new Property();
				gamerPicture.Reset(current);

				// Hashtable.Add throws on a duplicate Id.
				m_htGamerPictures.Add(gamerPicture.Id,gamerPicture);

				Trace.WriteLine("  "+gamerPicture.Name);

				current = (XmlElement)current.SelectSingleNode("following-sibling::*");
			}
		}

		public Property this[int id]
		{
			get
			{
				// The Hashtable keys are boxed by type, so an int lookup only matches if
				// Property.Id is an int. Otherwise it returns null.
				return (Property)m_htGamerPictures[id];
			}
		}

		public Property this[string strId]
		{
			get
			{
				uint uiId = Property.ParseUInt(strId);
				return (Property)m_htGamerPictures[uiId];
			}
		}

        /// <summary>
        /// Returns a string containing a C enum of the all gamer pictures available.
        /// </summary>
        public virtual string ToCString()
        {
            string s = "";

            s += "class GamerPictures\n";
            s += "{\n";
            s += "public:\n";

            s += "    enum\n";
            s += "    {\n";
            s += "        COUNT = " + m_htGamerPictures.Count + ",\n";
            s += "    };\n";

            // An empty list leaves out the second enum entirely, because an empty enum body would
            // not compile.
            if (m_htGamerPictures.Count > 0)
            {
                s += "    enum\n";
                s += "    {\n";

                // walk thru all available gamer pictures and make an enum string
                IDictionaryEnumerator enumer = m_htGamerPictures.GetEnumerator();
                while (enumer.MoveNext())
                {
                    Property p = (Property)enumer.Value;
                    // Spaces become underscores and the name is uppercased. Other characters pass
                    // through to the enum name.
                    string readpl = p.Name.Replace(" ", "_").ToUpper();

                    s += "        " + readpl + " = " + p.Id + ",\n";
                }
                s += "    };\n";
            }
            s += "};\n";

            return s;
        }

        /// <summary>
        /// Returns a string containing a Ragescript enum of all the gamer pictures.
        /// </summary>
        public virtual string ToRageScriptString()
        {
            string s = "";

            s += "ENUM GAMERPICTURES\n";
            s += "    GAMERPICTURE_NUM_GAMERPICTURES = " + m_htGamerPictures.Count + ",\n";

            // walk thru all available gamer pictures and make an enum string
            IDictionaryEnumerator enumer = m_htGamerPictures.GetEnumerator();
            // The enumeration order follows the Hashtable, not the Id order.
            for (int x = 0; x < m_htGamerPictures.Count; x++)
            {
                enumer.MoveNext();
                Property p = (Property)enumer.Value;
                string readpl = p.Name.Replace(" ", "_").ToUpper();

                s += "    GAMERPICTURE_" + readpl + " = " + p.Id;

                // comma after all but last item in the list
                if (x < m_htGamerPictures.Count - 1)
                {
                    s += ",\n";
                }
                else
                {
                    s += "\n";
                }
            }
            s += "ENDENUM\n";

            return s;
        }

		private Hashtable m_htGamerPictures;
	}
}
