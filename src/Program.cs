/*
 * Checks the command line, loads the XLAST document and any extra string files, builds every
 * collection in a fixed order, then writes only the outputs whose options were given. The options
 * are read in one pass after the input file, and each option consumes its own values. A repeated
 * single-value option overwrites the earlier one, while -include and -strings accumulate.
 * Properties are reset before the presences, matching attributes, filters and leaderboards that
 * are given them. The exit code is 0 on success and 1 on a usage error or when the Xbox One tool
 * is not started.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace xlast2c
{
    /// <summary>
    /// The command line: reads the XLAST file named first, then writes what the options ask for.
    /// </summary>
    class Program
    {
        /// <summary>
        /// These are passed to every writer and shown in the start-up trace as v1.0.
        /// </summary>
        private const uint MAJOR_VERSION = 1;
        private const uint MINOR_VERSION = 0;

        private const string USAGE =
            "usage: xlast2c <file.xlast> [options]\n" +
            "  -out <file.h>          C++ schema header\n" +
            "  -namespace <name>      namespace of the C++ headers\n" +
            "  -include <file>        #include in the C++ headers (repeatable)\n" +
            "  -clan                  the leaderboards are clan leaderboards\n" +
            "  -util <file.h>         LeaderboardUtil header\n" +
            "  -lbenum <file>         leaderboard script enum (.sch)\n" +
            "  -achenum <file>        achievement script enum (.sch)\n" +
            "  -script <file>         script enums (.sch)\n" +
            "  -strings <file.xlast>  more localized strings (repeatable)\n" +
            "  -hashes <file.h>       achievement hash header\n" +
            "  -cmdhash <path>        the hash tool that -hashes runs\n" +
            "  -atlas <file.xml>      Atlas ruleset\n" +
            "  -prevatlas <file.xml>  previous Atlas ruleset to extend\n" +
            "  -gamename <name>       game name of the Atlas ruleset\n" +
            "  -atlasversion <n>      version of the Atlas ruleset\n" +
            "  -noint64               64-bit Atlas columns become int\n" +
            "  -pcmeta <file>         PC metadata database\n" +
            "  -steam <file.vdf>      Steam localization, written to <file>_result.vdf\n" +
            "  -xb1 <xdk path> <package path> <title id> <service config>\n" +
            "                         start the Xbox One achievement tool";

        public static int Main(string[] args)
        {
            // Trace output reaches the console only while Run executes. The finally block removes
            // the listener even when Run throws, but the exception still leaves Main.
            ConsoleTraceListener listener = new ConsoleTraceListener();
            Trace.Listeners.Add(listener);
            try
            {
                return Run(args);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }

        /// <summary>
        /// Prints the usage text to standard error and returns exit code 1, so a caller can return
        /// the result directly.
        /// </summary>
        private static int Usage()
        {
            Console.Error.WriteLine(USAGE);
            return 1;
        }

        private static int Run(string[] args)
        {
            // The XLAST file must come first; a leading dash means it was left out.
            if (args.Length < 1 || args[0].StartsWith("-"))
            {
                return Usage();
            }

            string xlastFile = args[0];
            string outFile = null, utilFile = null, lbEnumFile = null, achEnumFile = null, scriptFile = null;
            string hashesFile = null, cmdHashPath = null, atlasFile = null, pcMetaFile = null, steamFile = null;
            // Only -namespace has a nonempty default. The Atlas values start as empty strings, not
            // null, and are handed to the Atlas writer unchanged.
            string nameSpace = "xlast2c", prevAtlas = "", gameName = "", atlasVersion = "";
            string[] xb1Args = null;
            bool clan = false, noInt64 = false;
            List<string> includes = new List<string>();
            List<string> stringFiles = new List<string>();

            for (int i = 1; i < args.Length; i++)
            {
                string option = args[i];
                // Every option but the flags takes a value: -xb1 takes four.
                int numValues = (option == "-clan" || option == "-noint64") ? 0 : (option == "-xb1") ? 4 : 1;
                // Rejects an option whose values run past the end. For example, args {file, -out}
                // give i=1 and numValues=1, and 2 >= 2 prints the usage. An unknown option is
                // counted as taking one value here, but the switch default rejects it anyway.
                if (i + numValues >= args.Length)
                {
                    return Usage();
                }
                string value = (numValues > 0) ? args[i + 1] : null;
                switch (option)
                {
                    case "-out": outFile = value; break;
                    case "-namespace": nameSpace = value; break;
                    case "-include": includes.Add(value); break;
                    case "-clan": clan = true; break;
                    case "-util": utilFile = value; break;
                    case "-lbenum": lbEnumFile = value; break;
                    case "-achenum": achEnumFile = value; break;
                    case "-script": scriptFile = value; break;
                    case "-strings": stringFiles.Add(value); break;
                    case "-hashes": hashesFile = value; break;
                    case "-cmdhash": cmdHashPath = value; break;
                    case "-atlas": atlasFile = value; break;
                    case "-prevatlas": prevAtlas = value; break;
                    case "-gamename": gameName = value; break;
                    case "-atlasversion": atlasVersion = value; break;
                    case "-noint64": noInt64 = true; break;
                    case "-pcmeta": pcMetaFile = value; break;
                    case "-steam": steamFile = value; break;
                    // The four values are read by position: xdk path, package path, title id,
                    // service config.
                    case "-xb1": xb1Args = new string[] { args[i + 1], args[i + 2], args[i + 3], args[i + 4] }; break;
                    default: return Usage();
                }
                // Skips the values just consumed, and the loop increment then moves to the next
                // option. For example, -out x at i=1 continues at i=3.
                i += numValues;
            }

            Trace.WriteLine(string.Format("xlast2c v{0}.{1}: reading {2}...", MAJOR_VERSION, MINOR_VERSION, xlastFile));
            // Load errors such as a missing or malformed file are not caught here, so they end the
            // program with an exception.
            XmlDocument doc = LoadXml(xlastFile);

            LocalizedStringCollection strings = new LocalizedStringCollection();
            strings.Reset(doc);
            // Extra string files are appended after the main document's strings, in command-line
            // order.
            foreach (string stringFile in stringFiles)
            {
                strings.Append(LoadXml(stringFile));
            }

            // -clan gives the properties and the leaderboards the same clan type.
            eLeaderboardtypes leaderboardType = clan ? eLeaderboardtypes.LEADERBOARD_TYPE_CLAN : eLeaderboardtypes.LEADERBOARD_TYPE_PLAYER;
            PropertyCollection props = new PropertyCollection(leaderboardType);
            // This must come before the collections below that are given props;
            // MatchingAttributes, for one, looks its members up in it by id.
            props.Reset(doc);
            PresenceCollection presences = new PresenceCollection();
            presences.Reset(doc, props, strings);
            MatchingAttributes matchingAttributes = new MatchingAttributes();
            matchingAttributes.Reset(doc, props);
            MatchingFilterCollection filters = new MatchingFilterCollection();
            filters.Reset(doc, props);
            LeaderboardCollection leaderboards = new LeaderboardCollection(leaderboardType);
            leaderboards.Reset(doc, props);
            Achievements achievements = new Achievements();
            achievements.Reset(doc);
            if (cmdHashPath != null)
            {
                achievements.m_CmdHashPath = cmdHashPath;
            }
            GamerPictures gamerPictures = new GamerPictures();
            gamerPictures.Reset(doc);
            Images images = new Images();
            images.Reset(doc);

            if (outFile != null)
            {
                // All sections go into one header in this order. SchemaBase comes first, since the
                // other generated classes use its FieldId enum.
                Writer writer = CreateWriter(outFile, nameSpace, includes);
                writer.WriteString(props.ToCString());
                writer.WriteString(matchingAttributes.ToCString());
                writer.WriteString(filters.ToCString());
                writer.WriteString(presences.ToCString());
                writer.WriteString(leaderboards.ToCString());
                writer.WriteString(achievements.ToCString());
                writer.WriteString(gamerPictures.ToCString());
                writer.WriteString(leaderboards.ToSummary());
                writer.Close();
            }
            if (hashesFile != null)
            {
                // The hash header uses the same namespace and includes as -out.
                Writer writer = CreateWriter(hashesFile, nameSpace, includes);
                writer.WriteString(achievements.ToCEnumString());
                writer.Close();
            }
            if (utilFile != null)
            {
                // Unlike CreateWriter, this passes the full path plus the extension, and no
                // includes.
                UtilWriter writer = new UtilWriter(MAJOR_VERSION, MINOR_VERSION, utilFile, Path.GetExtension(utilFile).TrimStart('.'), nameSpace);
                writer.WriteString(leaderboards.ToCUtilString());
                writer.Close();
            }
            if (lbEnumFile != null)
            {
                WriteEnums(lbEnumFile, leaderboards.ToEnumString());
            }
            if (achEnumFile != null)
            {
                WriteEnums(achEnumFile, achievements.ToEnumString());
            }
            if (scriptFile != null)
            {
                // All four script enum sets go into one file, in this order.
                WriteEnums(scriptFile, props.ToRageScriptString(), filters.ToRageScriptString(), achievements.ToRageScriptString(), gamerPictures.ToRageScriptString());
            }
            if (atlasFile != null)
            {
                AtlasXmlWriter atlasWriter = new AtlasXmlWriter();
                atlasWriter.Reset(MAJOR_VERSION, MINOR_VERSION, prevAtlas, leaderboards, noInt64);
                atlasWriter.WriteFile(atlasFile, gameName, atlasVersion);
            }
            if (pcMetaFile != null)
            {
                // GetFullPath comes first so that a bare name like game.xlast still gives a
                // directory; without it, GetDirectoryName would return an empty string.
                string directory = Path.GetDirectoryName(Path.GetFullPath(xlastFile));
                new PcMetadataWriter(achievements, strings, images, presences, directory).CreateDatabase(pcMetaFile);
            }
            if (steamFile != null)
            {
                new SteamWriter(steamFile, achievements, strings, images).SteamExport();
            }
            if (xb1Args != null)
            {
                XDPWriter xdpWriter = new XDPWriter(achievements, strings, images, presences, props);
                // Only this step fails the run after the options are read, and any outputs already
                // written stay on disk.
                if (!xdpWriter.XboxOneAchievementTool(xb1Args[0], xb1Args[1], xb1Args[2], xb1Args[3]))
                {
                    Console.Error.WriteLine("The Xbox One achievement tool was not started.");
                    return 1;
                }
            }
            return 0;
        }

        private static XmlDocument LoadXml(string file)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities that the XML references are not
            // fetched.
            doc.XmlResolver = null;
            doc.Load(file);
            return doc;
        }

        /// <summary>
        /// A C++ header writer for file: Writer takes its name and extension apart.
        /// </summary>
        private static Writer CreateWriter(string file, string nameSpace, List<string> includes)
        {
            // Writer gets the path without its extension and the extension without its dot:
            // out/schema.h becomes out/schema and h.
            return new Writer(MAJOR_VERSION, MINOR_VERSION, Path.ChangeExtension(file, null), Path.GetExtension(file).TrimStart('.'), nameSpace, includes.ToArray());
        }

        /// <summary>
        /// Writes the script enums to the .sch file named after file.
        /// </summary>
        private static void WriteEnums(string file, params string[] enums)
        {
            // Every string goes through one writer in argument order, and the file is closed once
            // at the end.
            EnumWriter writer = new EnumWriter(MAJOR_VERSION, MINOR_VERSION, file, "sch");
            foreach (string str in enums)
            {
                writer.WriteString(str);
            }
            writer.Close();
        }
    }
}
