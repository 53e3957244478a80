// Stand-in for the engine's command-line hash tool (cmdhash.exe), which Achievements.StringToHash
// starts and which no machine here has. Called as `cmdhash -name "<text>" -hex`, it prints the
// text's string hash as hex digits with no newline: the one-at-a-time hash of the lower-cased
// ASCII text with initial value 0, as PcMetadataWriter.atStringHash computes it.
using System;
using System.Text;

namespace cmdhash
{
    class Program
    {
        static int Main(string[] args)
        {
            int nameIndex = Array.IndexOf(args, "-name") + 1;
            if (nameIndex < 1 || nameIndex >= args.Length)
            {
                Console.Error.WriteLine("usage: cmdhash -name <text> -hex");
                return 1;
            }
            string name = args[nameIndex];

            uint hash = 0;
            foreach (byte b in Encoding.ASCII.GetBytes(name.ToLower()))
            {
                hash += b;
                hash += (hash << 10);
                hash ^= (hash >> 6);
            }
            hash += (hash << 3);
            hash ^= (hash >> 11);
            hash += (hash << 15);

            Console.Write(string.Format("{0:x8}", hash));
            return 0;
        }
    }
}
