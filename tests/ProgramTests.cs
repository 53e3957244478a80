/*
 * Each test runs Main on the example xlast file, or on an edited copy written into the test's own
 * temporary folder, and checks fragments of the generated C++ header or script file, or of the
 * captured console output. RunAndRead puts the example path first and requires exit code 0. Tests
 * that edit the XML call Run directly with their copy's path and read the written file themselves.
 * The assertions are plain substring matches, so the exact indentation, tabs and newlines in the
 * expected text are part of what is checked. For the script options, the path given ends in .txt,
 * but the file read has the same base name with .sch.
 */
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
            // -namespace and -include should show up as a namespace block and an #include line.
            // The remaining lines check field ids, presence, column ids and the leaderboard column
            // list from the example schema.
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
            // Compared with the plain header, -clan should change only the column type's prefix,
            // giving CLAN_LBCOLUMNTYPE_INT32 on the same Score line.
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
            // -lbenum is given lb.txt, but the enum is expected in lb.sch beside it.
            string script = RunAndRead("lb.sch", "-lbenum", Temp("lb.txt"));

            Assert.Contains("        LEADERBOARD_TOPSCORES = 1,", script);
        }

        [Fact]
        public void ClanLbEnumLooksUpTheClanEnum()
        {
            string script = RunAndRead("lb.sch", "-clan", "-lbenum", Temp("lb.txt"));

            // The expected text ends in a newline, so nothing may follow the signature on that
            // line.
            Assert.Contains("\tFUNC CLAN_LEADERBOARDS_ENUM GET_CLAN_LEADERBOARD_ENUM_BY_NAME(STRING lbName)\n", script);
        }

        [Fact]
        public void HashChainsOpenWithIf()
        {
            // Two copies are made. One gives the first stats view a large id. The other collapses
            // every achievement into an empty element: Singleline lets .* cross newlines, and the
            // greedy match runs to the last closing tag.
            string xlast = File.ReadAllText(ExampleXlast);
            File.WriteAllText(Temp("skill.xlast"), xlast.Replace("<StatsView id=\"1\"", "<StatsView id=\"4294901761\""));
            File.WriteAllText(Temp("noach.xlast"), Regex.Replace(xlast, "<Achievements>.*</Achievements>", "<Achievements />", RegexOptions.Singleline));
            string output;

            Assert.Equal(0, Run(out output, Temp("skill.xlast"), "-lbenum", Temp("lb.txt")));
            // The lookup hashes lbName once. The expected text, including its double space, has
            // the chain open with IF on the first name it compares.
            Assert.Contains("\t\tINT hashedLbName =  GET_HASH_KEY(lbName)\n\t\tIF GET_HASH_KEY(\"Leaderboard_LapTimes\")", File.ReadAllText(Temp("lb.sch")));
            Assert.Equal(0, Run(out output, Temp("noach.xlast"), "-achenum", Temp("ach.txt")));
            // With no achievements there is no chain, so no ENDIF should appear.
            Assert.DoesNotContain("\t\tENDIF", File.ReadAllText(Temp("ach.sch")));
        }

        [Fact]
        public void CommentsAmongElementsAreSkipped()
        {
            string xlast = File.ReadAllText(ExampleXlast);
            // Each list's opening tag gets a comment node as its first child, and every occurrence
            // is replaced. A comment is also placed before one Translation, and the script must
            // still contain the enums built from those lists.
            foreach (string list in new string[] { "<LocalizedStrings>", "<Queries>", "<Filters>", "<StatsViews>", "<Columns>", "<Achievements>", "<GamerPictures>", "<Images>" })
            {
                xlast = xlast.Replace(list, list + "<!-- note -->");
            }
            xlast = xlast.Replace("<Translation locale=\"en-US\">Easy", "<!-- note --><Translation locale=\"en-US\">Easy");
            File.WriteAllText(Temp("comments.xlast"), xlast);
            string output;

            Assert.Equal(0, Run(out output, Temp("comments.xlast"), "-script", Temp("script.txt")));
            string script = File.ReadAllText(Temp("script.sch"));
            Assert.Contains("ENUM MATCHINGFILTER_QUICKRACE_DIFFICULTY", script);
            Assert.Contains("    ACHIEVEMENT_MARATHON = 2", script);
            Assert.Contains("    GAMERPICTURE_RED_CAR = 1", script);
        }

        [Fact]
        public void ContextColumnTakesTheLastValue()
        {
            // One column's Property element is replaced by a Context element with id 2. That
            // column must then be written with AGG_LAST and COLUMN_ID_TRACK.
            File.WriteAllText(Temp("context.xlast"), File.ReadAllText(ExampleXlast).Replace("<Property id=\"0x20000003\"><Aggregation type=\"Sum\" /></Property>", "<Context id=\"0x00000002\" />"));
            string output;

            Assert.Equal(0, Run(out output, Temp("context.xlast"), "-out", Temp("out.h")));
            Assert.Contains("    Total_Distance( AGG_LAST ) : COLUMN_ID_TRACK - LBCOLUMNTYPE_INT32", File.ReadAllText(Temp("out.h")));
        }

        [Fact]
        public void AppendedStringWithClashingIdZeroIsKept()
        {
            // The first string's id becomes 0, and the same file is also passed to -strings, so
            // its strings are read a second time. The expected message names id 0 and
            // X_STRINGID_TITLENAME.
            string xlast = File.ReadAllText(ExampleXlast).Replace("<LocalizedString id=\"1\" ", "<LocalizedString id=\"0\" ");
            File.WriteAllText(Temp("zero.xlast"), xlast);
            string output = null;

            // Run happens on a task with a 60-second wait, so a run that never ends fails this
            // test rather than stalling the test run. output is read only after Result, when Run's
            // finally block has assigned it.
            System.Threading.Tasks.Task<int> run = System.Threading.Tasks.Task.Run(() => Run(out output, Temp("zero.xlast"), "-strings", Temp("zero.xlast"), "-out", Temp("out.h")));
            Assert.True(run.Wait(60000), "the run did not end");
            Assert.Equal(0, run.Result);
            Assert.Contains("Loc string hash collision detected for id 0 - X_STRINGID_TITLENAME", output);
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
            // A presence mode with context value 2 and string id 20 is added, and strings.xlast is
            // passed with -strings.
            string xlast = File.ReadAllText(ExampleXlast).Replace("</Presence>", "<PresenceMode contextValue=\"2\" friendlyName=\"On Track\" stringId=\"20\" /></Presence>");
            File.WriteAllText(Temp("racing.xlast"), xlast);
            string output;

            Assert.Equal(0, Run(out output, Temp("racing.xlast"), "-strings", Path.Combine(ExampleDir, "strings.xlast"), "-out", Temp("out.h")));
            string header = File.ReadAllText(Temp("out.h"));
            // The Presence_OnTrack class is cut out up to its first closing brace line, so its
            // asserts cannot match another class. It must have one field and TRACK_CANYON = 1.
            string onTrack = header.Substring(header.IndexOf("class Presence_OnTrack"));
            onTrack = onTrack.Substring(0, onTrack.IndexOf("\n};"));
            Assert.Contains("        FIELD_COUNT = 1,", onTrack);
            Assert.Contains("        TRACK_CANYON = 1,", onTrack);
            // The PRESENCE_ID name found in that class must be defined as 2 in the text from
            // SchemaBase onward.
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
            // -cmdhash points at cmdhash.exe in the test's binary folder.
            string header = RunAndRead("hashes.h", "-hashes", Temp("hashes.h"), "-cmdhash", Path.Combine(BinDir, "cmdhash.exe"));

            // The private static atStringHash is reached by reflection and called with each name
            // and 0u. x8 formats the result as eight lowercase hex digits, for example 1 as
            // 0x00000001. FIRST_WIN and MARATHON are checked in both directions, PLATINUM only
            // from enum to hash.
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
