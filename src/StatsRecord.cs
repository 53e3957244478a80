using System.Xml;

namespace xlast2c
{
    /// <summary>
    /// The inputs that update one leaderboard: the distinct update properties of its columns, in
    /// column order.
    /// </summary>
    class StatsRecord : Schema
    {
        string m_Name;

        public override string GetName()
        {
            return "StatsRecord_" + m_Name.Replace(" ", "");
        }

        public void Reset(Leaderboard lb, XmlElement statsView, PropertyCollection props)
        {
            m_Name = lb.RawName;
            foreach (Leaderboard.Column c in lb.Columns)
            {
                AddMember(c.m_UpdateProp);
            }
        }
    }
}
