/*
 * Loads each element under GameConfigProject/Images into a table keyed by its numeric id, keeping
 * its friendly name and path. Entries are then looked up by id or by name, and Reset must run
 * first.
 */
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Xml;

namespace xlast2c
{
	internal class Images
	{
		public class Image
		{
			public uint id;
			public string name;
			public string Path;
		}

		public void Reset(XmlDocument doc)
		{
			Trace.WriteLine( "Collecting Images...");

			XmlElement root = doc.DocumentElement;
			XmlElement gcp = root["GameConfigProject"];
			XmlElement images = (gcp!=null) ? gcp["Images"] : null;
			XmlElement current = (images!=null) ? (XmlElement)images.SelectSingleNode("*") : null;

			m_htImages = new Hashtable();

			while(current!=null)
			{
				Image image = new Image();
				// A missing attribute fails on Value, a non-numeric id fails in uint.Parse, and a
				// repeated id fails in Hashtable.Add.
				image.id = uint.Parse(current.Attributes.GetNamedItem("id").Value);
				image.name = current.Attributes.GetNamedItem("friendlyName").Value;
				// The path is the text of the element's first child node.
				image.Path = current.FirstChild.InnerText;

				m_htImages.Add(image.id, image);

				Trace.WriteLine("  "+image.Path);

				current = (XmlElement)current.SelectSingleNode("following-sibling::*");
			}
		}

		public Image this[string name]
		{
			get
			{
				// This is a linear scan; with duplicate names, table order decides which entry is
				// returned.
				IDictionaryEnumerator dict_enum = m_htImages.GetEnumerator();
				dict_enum.Reset();
				while(dict_enum.MoveNext())
					if(((Image)dict_enum.Value).name==name)
						return (Image)dict_enum.Value;
				return null;
			}
		}

		/// <summary>
		/// The key must be a uint to match the boxed keys stored by Reset.
		/// </summary>
		public Image this[uint id]
		{
			get
			{
				return (Image)m_htImages[id];
			}
		}


		private Hashtable m_htImages;
	}
}
