/*
 * Loads a one-property document into a player PropertyCollection through Reset, then checks the
 * C++ text from ToCString. IsFieldNil should test that the field's bit in the 64-bit m_fieldMask
 * is clear, and IsSetScore should test bit 0, the index of the only property.
 */
using System.Xml;
using Xunit;

namespace xlast2c.Tests
{
    public class SchemaTests
    {
        [Fact]
        public void IsFieldNilTestsTheClearBit()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<r><GameConfigProject><Properties><Property id=\"0x10000001\" friendlyName=\"Score\" /></Properties></GameConfigProject></r>");
            PropertyCollection props = new PropertyCollection(eLeaderboardtypes.LEADERBOARD_TYPE_PLAYER);
            props.Reset(doc);

            string text = props.ToCString();
            Assert.Contains("    bool IsFieldNil(const int fieldIndex) const\n    {\n        return 0 == (*((const rage::u64*) m_fieldMask) & (rage::u64(1) << fieldIndex));\n", text);
            Assert.Contains("    bool IsSetScore() const { return (*((rage::u64*) m_fieldMask) & (rage::u64(1)<<0)) != 0; }\n", text);
        }
    }
}
