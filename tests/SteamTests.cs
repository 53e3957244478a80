/*
 * Runs -steam on a token file copied or written into the temporary folder, then reads
 * steam_result.vdf from that folder. Each token's text is looked up in the example's strings and
 * written once for each language block.
 */
using System.IO;
using Xunit;

namespace xlast2c.Tests
{
    /// <summary>
    /// The Steam localization file that -steam writes.
    /// </summary>
    public class SteamTests : ExampleRun
    {
        [Fact]
        public void SteamTranslatesEachTokenPerLanguage()
        {
            File.Copy(Path.Combine(ExampleDir, "steam.vdf"), Temp("steam.vdf"));
            string result = RunAndRead("steam_result.vdf", "-steam", Temp("steam.vdf"));

            // The French assertions search only from the french block onward, so an English line
            // cannot satisfy them.
            string french = result.Substring(result.IndexOf("\t\"french\""));
            Assert.Contains("\t\t\t\"NEW_ACHIEVEMENT_1_0_DESC\"\t\"Win your first race\"", result);
            Assert.Contains("\t\t\t\"NEW_ACHIEVEMENT_1_0_NAME\"\t\"Premiere victoire\"", french);
            Assert.Contains("\t\t\t\"NEW_ACHIEVEMENT_1_0_DESC\"\t\"Gagnez votre premiere course\"", french);
        }

        [Fact]
        public void UnknownTextIsReportedAndLeftOut()
        {
            // A minimal English token file: LOST's text matches no string in the example, while
            // FOUND's text "Marathon" does.
            File.WriteAllText(Temp("steam.vdf"), "\"lang\"\n{\n\t\"english\"\n\t{\n\t\t\"Tokens\"\n\t\t{\n\t\t\t\"LOST\"\t\"No such text\"\n\t\t\t\"FOUND\"\t\"Marathon\"\n\t\t}\n\t}\n}\n");
            string output;

            Assert.Equal(0, Run(out output, ExampleXlast, "-steam", Temp("steam.vdf")));
            Assert.Contains("ERROR: KEY COULD NOT BE FOUND: LOST", output);
            string result = File.ReadAllText(Temp("steam_result.vdf"));
            Assert.DoesNotContain("LOST", result);
            Assert.Contains("\t\t\t\"FOUND\"\t\"Marathon\"", result);
        }
    }
}
