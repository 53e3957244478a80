/*
 * Runs the tool on the example project with -atlas and checks the ruleset XML it writes. RunAtlas
 * puts -atlas and a temp path first, adds any extra options after them, and keeps the Ruleset
 * element. Find then looks up Key, Stat and Rule children by name and fails with that name when
 * one is missing. The tests cover a new ruleset, extending a previous ruleset, and a previous file
 * that does not exist.
 */
using System.IO;
using System.Xml;
using Xunit;

namespace xlast2c.Tests
{
    /// <summary>
    /// The Atlas ruleset that -atlas writes from the example's leaderboards.
    /// </summary>
    public class AtlasTests : ExampleRun
    {
        private XmlElement m_Ruleset;

        private void RunAtlas(params string[] options)
        {
            string[] args = new string[options.Length + 2];
            args[0] = "-atlas";
            args[1] = Temp("atlas.xml");
            options.CopyTo(args, 2);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(RunAndRead("atlas.xml", args));
            m_Ruleset = doc.DocumentElement["Ruleset"];
        }

        private XmlElement Find(string element, string name)
        {
            // The name goes into an XPath predicate inside single quotes, so names looked up here
            // must not contain a quote.
            XmlElement found = (XmlElement)m_Ruleset.SelectSingleNode(string.Format("{0}[@name='{1}']", element, name));
            Assert.True(found != null, element + " " + name);
            return found;
        }

        [Fact]
        public void AtlasWritesKeysStatsAndRulesForEachColumn()
        {
            RunAtlas("-gamename", "ExampleRacer", "-atlasversion", "3");

            Assert.Equal("ExampleRacer", m_Ruleset.GetAttribute("gameName"));
            Assert.Equal("3", m_Ruleset.GetAttribute("version"));
            // Top Scores: column id, update property, aggregation.
            string[,] columns = { { "00000001", "10000001", "Maximum" }, { "00000002", "10000006", "Add" }, { "00000003", "20000003", "Add" } };
            for (int i = 0; i < columns.GetLength(0); i++)
            {
                Find("Key", "KEY_00000001_" + columns[i, 1]);
                Find("Stat", "STAT_00000001_" + columns[i, 0]);
                XmlElement rule = Find("Rule", "RULE_00000001_" + columns[i, 0]);
                Assert.Equal(columns[i, 2], rule.GetAttribute("operation"));
                Assert.Equal("KEY_00000001_" + columns[i, 1], rule["InputKey"].GetAttribute("name"));
                Assert.Equal("STAT_00000001_" + columns[i, 0], rule["OutputStat"].GetAttribute("name"));
            }
            // Without -noint64 the third column stays int64; the next test checks that the option
            // makes it int.
            Assert.Equal("int64", Find("Stat", "STAT_00000001_00000003").GetAttribute("type"));

            XmlElement elo = Find("Rule", "RULE_ffff0000_0000003d_ELO_FFA");
            Assert.Equal("StandardELO", elo.GetAttribute("operation"));
            Assert.Equal(2, elo.SelectNodes("InputKey").Count);
            Assert.Equal("StandardELO", Find("Rule", "RULE_ffff0000_0000003d_ELO_TEAM").GetAttribute("operation"));
            Assert.Equal("Increment", Find("Rule", "NUM_GAMES_PLAYED_ffff0000_ELO_TEAM").GetAttribute("operation"));
        }

        [Fact]
        public void PrevAtlasKeepsIdsAndPadsGaps()
        {
            RunAtlas("-prevatlas", Path.Combine(ExampleDir, "prevatlas.xml"), "-noint64");

            // Ids already present in the previous ruleset are kept, not reassigned.
            Assert.Equal("4", Find("Key", "KEY_00000001_10000001").GetAttribute("id"));
            Assert.Equal("5", Find("Stat", "STAT_00000001_00000001").GetAttribute("id"));
            // Each gap in the stat ids is filled by a STAT_DELETED_PADDING_n entry with id n.
            Assert.Equal("3", Find("Stat", "STAT_DELETED_PADDING_3").GetAttribute("id"));
            Assert.Equal("4", Find("Stat", "STAT_DELETED_PADDING_4").GetAttribute("id"));
            // Entries that exist only in the previous file, such as a static stat and a retired
            // rule, are carried over.
            Assert.Equal("3", Find("Stat", "STAT_MAX_LAPS").GetAttribute("value"));
            Assert.Equal("KEY_RETIRED_INPUT", Find("Rule", "RULE_RETIRED")["InputKey"].GetAttribute("name"));
            // The new stats take ids above the previous file's highest.
            Assert.Equal("6", Find("Stat", "STAT_00000001_EXISTS").GetAttribute("id"));
            Assert.Equal("int", Find("Stat", "STAT_00000001_00000003").GetAttribute("type"));
        }

        [Fact]
        public void MissingPrevAtlasIsReported()
        {
            string output;

            // The output must name the missing file and report the failure.
            Run(out output, ExampleXlast, "-atlas", Temp("atlas.xml"), "-prevatlas", Temp("nothere.xml"));
            Assert.Contains(Temp("nothere.xml") + " does not exist", output);
            Assert.Contains("Error processing previous Atlas XML file", output);
        }
    }
}
