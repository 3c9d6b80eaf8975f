/*
 * Runs the JARCopier console program on a temporary Java folder and checks where it copies the
 * jar. JRE8 and JRE11 each get it in lib\ext, JDK8 does not. With no arguments, the program prints
 * its usage line.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Security.Tests.JARCopier
{
    public class JARCopierTests
    {
        [Fact]
        public void CopiesTheJarIntoLibExtOfEveryJreFolderAndNoOther()
        {
            string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string basePath = Path.Combine(root, "java");
            // Every folder gets a lib\ext, so only the folder name decides whether the jar is
            // copied there.
            foreach (string folder in new[] { "JRE8", "JRE11", "JDK8" })
            {
                Directory.CreateDirectory(Path.Combine(basePath, folder, "lib", "ext"));
            }
            string jar = Path.Combine(root, "bridge.jar");
            File.WriteAllText(jar, "jar");

            // The base path comes first and the jar second, as the usage line lists them.
            string output = ConsoleProgram.Run("JARCopier", true, basePath, jar);

            Assert.Equal("jar", File.ReadAllText(Path.Combine(basePath, "JRE8", "lib", "ext", "bridge.jar")));
            Assert.Equal("jar", File.ReadAllText(Path.Combine(basePath, "JRE11", "lib", "ext", "bridge.jar")));
            Assert.False(File.Exists(Path.Combine(basePath, "JDK8", "lib", "ext", "bridge.jar")), output);
            // The base path still holds just the three folders, so nothing was created beside
            // them; the ordinal sort gives a fixed order.
            Assert.Equal(new[] { "JDK8", "JRE11", "JRE8" }, Directory.GetFileSystemEntries(basePath).Select(Path.GetFileName).OrderBy(n => n, System.StringComparer.Ordinal));
            Directory.Delete(root, true);
        }

        [Fact]
        public void PrintsItsUsageForAWrongArgumentCount()
        {
            string output = ConsoleProgram.Run("JARCopier", true);

            Assert.StartsWith("JarCopier Usage: JarCopier [based target path] [path to jar file]", output);
        }
    }
}
