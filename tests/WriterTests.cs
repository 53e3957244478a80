/*
 * LongText builds 32768 lines of "int a;\n" followed by "};\nint b;\n", enough for a writer to
 * continue into a second file numbered 1. In the header case, the first file must close its
 * namespace, include the second file and end its guard, and the second must reopen the namespace.
 * In the script case, a read-only second file stays unchanged, and the first still ends with its
 * USING line.
 */
using System.IO;
using System.Text;
using Xunit;

namespace xlast2c.Tests
{
    /// <summary>
    /// Output long enough to be chained over two files.
    /// </summary>
    public class WriterTests : ExampleRun
    {
        private static string LongText()
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < 32768; i++)
            {
                text.Append("int a;\n");
            }
            return text.Append("};\nint b;\n").ToString();
        }

        [Fact]
        public void ChainedHeaderClosesItsNamespaceBeforeTheInclude()
        {
            // The expected text shows the split falling after the "};" line, so only "int b;"
            // reaches out1.h.
            Writer writer = new Writer(1, 0, Temp("out"), "h", "game", null);
            writer.WriteString(LongText());
            writer.Close();

            string first = File.ReadAllText(Temp("out.h"));
            Assert.Contains("};\n\n}; //namespace game\n\n\n#include \"" + Temp("out1.h") + "\"\n\n#endif //OUT_H\n", first);
            string second = File.ReadAllText(Temp("out1.h"));
            Assert.Contains("namespace game\n{\n\nint b;\n\n}; //namespace game\n", second);
        }

        [Fact]
        public void ReadOnlyChainedScriptDropsTheRest()
        {
            File.WriteAllText(Temp("lb1.sch"), "kept");
            File.SetAttributes(Temp("lb1.sch"), FileAttributes.ReadOnly);
            EnumWriter writer = new EnumWriter(1, 0, Temp("lb.txt"), "sch");
            writer.WriteString(LongText());
            writer.WriteString("int c;\n");
            writer.Close();
            // The read-only attribute is cleared again so that Dispose can delete the folder.
            File.SetAttributes(Temp("lb1.sch"), FileAttributes.Normal);

            Assert.Equal("kept", File.ReadAllText(Temp("lb1.sch")));
            Assert.EndsWith("};\n\nUSING \"" + Temp("lb1.sch") + "\"\n\n", File.ReadAllText(Temp("lb.sch")));
        }
    }
}
