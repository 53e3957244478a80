using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace xlast2c.Tests
{
    /// <summary>
    /// The command line and the C++ and script outputs, run on the example.
    /// </summary>
    public class ProgramTests : ExampleRun
    {
        [Fact]
        public void OutWritesTheSchemaHeader()
        {
            string header = RunAndRead("out.h", "-out", Temp("out.h"), "-namespace", "game", "-include", "types.h");

            Assert.Contains("#include \"types.h\"", header);
            Assert.Contains("namespace game", header);
            Assert.Contains("class SchemaBase\n{", header);
            Assert.Contains("        FIELD_ID_SCORE = 0x10000001,", header);
            Assert.Contains("class MatchingAttributes : public SchemaBase", header);
            Assert.Contains("        PRESENCE_ID = PRESENCE_PLAYING", header);
            Assert.Contains("        COLUMN_ID_SCORE = 0x00000001,", header);
            Assert.Contains("struct LeaderboardInfo", header);
            Assert.Contains("    Score( AGG_MAX ) : COLUMN_ID_SCORE - LBCOLUMNTYPE_INT32", header);
        }

        [Fact]
        public void ClanMakesClanColumnTypes()
        {
            string header = RunAndRead("clan.h", "-clan", "-out", Temp("clan.h"));

            Assert.Contains("    Score( AGG_MAX ) : COLUMN_ID_SCORE - CLAN_LBCOLUMNTYPE_INT32", header);
        }

        [Fact]
        public void UtilWritesLeaderboardUtil()
        {
            string util = RunAndRead("lbutil.h", "-util", Temp("lbutil.h"));

            Assert.Contains("class LeaderboardUtil", util);
            Assert.Contains("        LEADERBOARD_LAPTIMES = 2,", util);
        }

        [Fact]
        public void LbEnumWritesScriptFile()
        {
            string script = RunAndRead("lb.sch", "-lbenum", Temp("lb.txt"));

            Assert.Contains("        LEADERBOARD_TOPSCORES = 1,", script);
        }

        [Fact]
        public void AchEnumWritesScriptFile()
        {
            string script = RunAndRead("ach.sch", "-achenum", Temp("ach.txt"));

            Assert.Contains("        MARATHON = 2,", script);
        }

        [Fact]
        public void ScriptWritesEveryScriptEnum()
        {
            string script = RunAndRead("script.sch", "-script", Temp("script.txt"));

            Assert.Contains("    SCHEMABASE_DIFFICULTY_EASY = 0,", script);
            Assert.Contains("ENUM MATCHINGFILTER_QUICKRACE_DIFFICULTY", script);
            Assert.Contains("    ACHIEVEMENT_MARATHON = 2", script);
            Assert.Contains("    GAMERPICTURE_RED_CAR = 1", script);
        }

        [Fact]
        public void StringsFeedPresenceFields()
        {
            string xlast = File.ReadAllText(ExampleXlast).Replace("</Presence>", "<PresenceMode contextValue=\"2\" friendlyName=\"On Track\" stringId=\"20\" /></Presence>");
            File.WriteAllText(Temp("racing.xlast"), xlast);
            string output;

            Assert.Equal(0, Run(out output, Temp("racing.xlast"), "-strings", Path.Combine(ExampleDir, "strings.xlast"), "-out", Temp("out.h")));
            string header = File.ReadAllText(Temp("out.h"));
            string onTrack = header.Substring(header.IndexOf("class Presence_OnTrack"));
            onTrack = onTrack.Substring(0, onTrack.IndexOf("\n};"));
            Assert.Contains("        FIELD_COUNT = 1,", onTrack);
            Assert.Contains("        TRACK_CANYON = 1,", onTrack);
            string presenceId = Regex.Match(onTrack, "PRESENCE_ID = (\\w+)").Groups[1].Value;
            Assert.Contains(string.Format("        {0} = 2,", presenceId), header.Substring(header.IndexOf("class SchemaBase")));
        }

        [Theory]
        [InlineData()]
        [InlineData("example.xlast", "-unknown")]
        [InlineData("example.xlast", "-out")]
        public void BadCommandLinePrintsUsage(params string[] args)
        {
            string output;

            Assert.NotEqual(0, Run(out output, args));
            Assert.Contains("usage: xlast2c <file.xlast> [options]", output);
        }

        [Fact]
        public void HashesWritesTheToolsHashes()
        {
            string header = RunAndRead("hashes.h", "-hashes", Temp("hashes.h"), "-cmdhash", Path.Combine(BinDir, "cmdhash.exe"));

            MethodInfo hash = typeof(PcMetadataWriter).GetMethod("atStringHash", BindingFlags.NonPublic | BindingFlags.Static);
            foreach (string name in new string[] { "FIRST_WIN", "MARATHON" })
            {
                string hex = string.Format("0x{0:x8}", hash.Invoke(null, new object[] { name, 0u }));
                Assert.Contains(string.Format("        case Achievements::{0}: return {1};\n", name, hex), header);
                Assert.Contains(string.Format("        case {0}: return Achievements::{1};\n", hex, name), header);
            }
            Assert.Contains(string.Format("        case Achievements::PLATINUM: return 0x{0:x8};\n", hash.Invoke(null, new object[] { "PLATINUM", 0u })), header);
        }
    }
}
