/*
 * Copies one JAR file into the lib\ext folder of each directory under a target path whose name
 * starts with "JRE". Main needs exactly two arguments, or it prints usage. Any exception stops
 * further copying, prints its message and sets exit code 1.
 */
using System.IO;
using System;

namespace JARCopier
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                var arg_count = 2;
                if (args.Length == arg_count)
                {
                    string base_target_path = args[0];
                    string source_jar_file = args[1];

                    // Only immediate subdirectories match, so "base\JRE8" counts but "base\x\JRE8"
                    // does not.
                    var subdirs = Directory.GetDirectories(base_target_path, "JRE*");
                    foreach (var subdir in subdirs)
                    {
                        string jar_filename = Path.GetFileName(source_jar_file);
                        string jar_destination_fullpath = $"{subdir}\\lib\\ext\\{jar_filename}";
                        Console.WriteLine($"Copying \"{source_jar_file}\" to \"{jar_destination_fullpath}\"");

                        // An existing copy is replaced, and a missing lib\ext folder throws and
                        // ends the loop.
                        File.Copy(source_jar_file, jar_destination_fullpath, true);
                    }
                }
                else
                {
                    Console.WriteLine("JarCopier Usage: JarCopier [based target path] [path to jar file]");

                    for (int i = 0; i < args.Length; ++i)
                    {
                        Console.WriteLine($"Was passed parameter {args[i]}");
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // The nonzero exit code reports the failure to the calling process.
                Environment.ExitCode = 1;
            }
        }
    }
}
