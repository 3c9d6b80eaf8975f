/*
 * Runs the GenericFileCopier console program on a temporary folder tree and checks both its effect
 * and its output. Given a source file and a target folder, it copies the file in, replacing an
 * existing file of the same name, and prints the source and destination. Given the wrong number of
 * arguments, it prints its usage and the argument it received.
 */
using System.IO;
using Xunit;

namespace Security.Tests.GenericFileCopier
{
    public class GenericFileCopierTests
    {
        [Fact]
        public void CopiesTheFileIntoTheFolderOverwritingAnOlderCopy()
        {
            // A random folder name keeps runs apart; the whole tree is deleted once the checks
            // pass.
            string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string source = Path.Combine(Directory.CreateDirectory(Path.Combine(root, "build")).FullName, "agent.config");
            string target = Directory.CreateDirectory(Path.Combine(root, "install")).FullName;
            File.WriteAllText(source, "new");
            File.WriteAllText(Path.Combine(target, "agent.config"), "old");

            string output = ConsoleProgram.Run("GenericFileCopier", false, source, target);

            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "agent.config")));
            // The printed destination is the target folder joined with the source's file name.
            Assert.Contains("Copying \"" + source + "\" to \"" + Path.Combine(target, "agent.config") + "\"", output);
            Directory.Delete(root, true);
        }

        [Fact]
        public void PrintsItsUsageForAWrongArgumentCount()
        {
            string output = ConsoleProgram.Run("GenericFileCopier", false, "only-one");

            Assert.StartsWith("FileCopier Usage: FileCopier [source file] [target path]", output);
            Assert.Contains("Was passed parameter only-one", output);
        }
    }
}
