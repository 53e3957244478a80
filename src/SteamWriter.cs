/*
 * Rebuilds a Steam VDF localization file from the title's LocalizedStrings. SteamExport drives it:
 * ParseSteamVdf reads the input, records every language block name in SteamLanguages and, for each
 * key/value pair under the english block, AddLocMap finds the LocalizedString whose text equals
 * the value in any locale and stores it in SteamMaps. The export loop then writes every language
 * block with every mapped key, taking each string in the locale matched to the language name. The
 * result goes to a new file beside the input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace xlast2c
{
    class SteamWriter
    {
        /// <summary>
        /// Input VDF path; the output is written beside it with _result before .vdf.
        /// </summary>
        string m_SteamVdfPath;
        Achievements m_Achievements;
        LocalizedStringCollection m_Strings;
        Images m_Images;

        /// <summary>
        /// Steam token key to the LocalizedString whose text matched it; filled only from
        /// english-block pairs.
        /// </summary>
        Dictionary<string, LocalizedString> SteamMaps;
        /// <summary>
        /// Language block names in file order; each becomes one output block.
        /// </summary>
        List<string> SteamLanguages;

        public SteamWriter(string steamVdfPath, Achievements ach, LocalizedStringCollection loc, Images im)
        {
            m_Achievements = ach;
            m_Strings = loc;
            m_Images = im;

            m_SteamVdfPath = steamVdfPath;
            SteamLanguages = new List<string>();
            SteamMaps = new Dictionary<string, LocalizedString>();
        }

        /// <summary>
        /// Scans every LocalizedString and, within it, every locale for text equal to steamLoc
        /// ignoring case, and maps steamKey to the first such string; both loops stop on that first
        /// match. A steamKey seen twice makes Dictionary.Add throw. With no match it prints an
        /// error and blocks on Console.ReadLine until Enter is pressed, then returns without adding
        /// a mapping.
        /// </summary>
        void AddLocMap(string steamKey, string steamLoc)
        {
            var singleValueDict = m_Strings.GetValues();
            bool bMatch = false;
            while (singleValueDict.MoveNext() && !bMatch)
            {
                LocalizedString locStr = (LocalizedString)singleValueDict.Value;
                var locEnumerator = m_Strings.GetLocales();
                while (locEnumerator.MoveNext() && !bMatch)
                {
                    var value = locStr[(string)locEnumerator.Current];
                    if (String.Equals(value, steamLoc, StringComparison.OrdinalIgnoreCase))
                    {
                        SteamMaps.Add(steamKey, locStr);
                        bMatch = true;
                    }
                }
            }
            if (!bMatch)
            {
                Console.WriteLine(string.Format("ERROR: KEY COULD NOT BE FOUND: {0}", steamKey));
                Console.ReadLine();
            }
        }

        /// <summary>
        /// Walks the file line by line: a line with four quotes is a key/value pair, any other line
        /// may name a block. Throws when the file is missing, otherwise returns true.
        /// </summary>
        bool ParseSteamVdf()
        {
            if (!File.Exists(m_SteamVdfPath))
            {
                throw new FileNotFoundException(m_SteamVdfPath);
            }

            var lines = File.ReadAllLines(m_SteamVdfPath);
            string lastLang = "";
            foreach (var lin in lines)
            {
                var matches = GetKvp(lin);
                if (matches.Count > 0)
                {
                    foreach (Match m in matches)
                    {

                        // Removing tabs makes the pair's quotes adjacent: \t"KEY"\t\t"Some text"
                        // becomes "KEY""Some text", which the split on "" turns into "KEY and Some
                        // text", and RemoveQuotes strips the leftover quotes.
                        var filteredKvp = ClearTabs(m.Value);
                        var keyval = filteredKvp.Split(new[] { "\"\"" }, StringSplitOptions.None);
                        // Only pairs under the english block are mapped; other languages' tokens
                        // are read but ignored, since the output is rebuilt from the
                        // LocalizedStrings.
                        if (lastLang.ToLower() == "english")
                        {
                            AddLocMap(RemoveQuotes(keyval[0]), RemoveQuotes(keyval[1]));
                        }
                    }
                }
                else
                {
                    var obj = GetObject(lin);
                    // Brace lines yield an empty name because GetObject finds no quotes; the lang
                    // and Tokens wrappers are skipped so lastLang only holds a language name.
                    if (!(string.IsNullOrEmpty(obj) || obj.ToLower() == "lang" || obj.ToLower() == "tokens"))
                    {
                        SteamLanguages.Add(obj);
                        lastLang = obj;
                    }
                }
            }
            return true;
        }

        string GetObject(string str)
        {
            // The greedy pattern spans from the first to the last quote on the line, so a header
            // like \t"german" gives german once quotes and tabs are stripped.
            var match = System.Text.RegularExpressions.Regex.Match(str, "(\").*(\")");
            var retVal = match.Value;
            return ClearTabs(RemoveQuotes(retVal));
        }

        MatchCollection GetKvp(string str)
        {
            // Needs at least four quotes on the line, which a quoted key followed by a quoted
            // value supplies; the leading .* pulls in indentation that ClearTabs later removes.
            MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(str, @".*(\"").*(\"").*(\"").*(\"")");
            return matches;
        }

        string ClearTabs(string str)
        {
            return str.Replace("\t", "");
        }

        string RemoveQuotes(string str)
        {
            return str.Replace("\"", "");
        }

        /// <summary>
        /// Parses the input first, then emits lang, each language, its Tokens block and one line
        /// per mapped key, in the input's tab-indented layout.
        /// </summary>
        public void SteamExport()
        {
            ParseSteamVdf();

            List<string> outLines = new List<string>();
            outLines.Add("\"lang\"");
            outLines.Add("{");

            foreach (var lang in SteamLanguages)
            {
                outLines.Add(string.Format("\t\"{0}\"", lang));
                outLines.Add("\t{");
                outLines.Add("\t\t\"Tokens\"");
                outLines.Add("\t\t{");
                foreach (var pair in SteamMaps)
                {
                    var key = pair.Key;
                    var loc = "";
                    // Maps Steam language names to the LocalizedStrings' locale codes; any name
                    // not listed falls back to en-US.
                    switch (lang)
                    {
                        case "english":
                            loc = "en-US";
                            break;
                        case "german":
                            loc = "de-DE";
                            break;
                        case "french":
                            loc = "fr-FR";
                            break;
                        case "italian":
                            loc = "it-IT";
                            break;
                        case "korean":
                            loc = "ko-KR";
                            break;
                        case "spanish":
                            loc = "es-ES";
                            break;
                        case "tchinese":
                            loc = "zh-CHT";
                            break;
                        case "russian":
                            loc = "ru-RU";
                            break;
                        case "japanese":
                            loc = "ja-JP";
                            break;
                        case "polish":
                            loc = "pl-PL";
                            break;
                        case "brazilian":
                            loc = "pt-PT";
                            break;
                        default:
                            loc = "en-US";
                            break;
                    }
                    // A double quote inside a value would end the VDF string early, so each
                    // becomes an apostrophe.
                    var val = pair.Value[loc].Replace("\"", "'");
                    outLines.Add(string.Format("\t\t\t\"{0}\"\t\"{1}\"", key, val));
                }
                outLines.Add("\t\t}");
                outLines.Add("\t}");
            }
            outLines.Add("}");

            //Export the file as a file with the same path, but with "_result".
            {
                // Replace acts on every .vdf in the path, e.g. C:\t\game.vdf becomes
                // C:\t\game_result.vdf; WriteAllLines overwrites an existing result file.
                var resultPath = m_SteamVdfPath.Replace(".vdf", "_result.vdf");
                File.WriteAllLines(resultPath, outLines.ToArray());
            }
        }
    }
}
