/*
 * Copies one file into a target directory under its own name, overwriting any existing copy, or
 * prints usage when the argument count is wrong.
 */
using System;
using System.IO;

namespace GenericFileCopier
{
	class Program
	{
		static void Main(string[] args)
		{
			try
			{
				if (args.Length == 2)
				{
					string sourceFileNameAndPath = args[0];
					string filename = Path.GetFileName(sourceFileNameAndPath);
					// Only the file name is kept, so C:\a\b.txt with target D:\out gives
					// D:\out\b.txt.
					string destFileNameAndPath = Path.Combine(args[1], filename);
					Console.WriteLine(string.Format(@"Copying ""{0}"" to ""{1}""", sourceFileNameAndPath, destFileNameAndPath));
					File.Copy(sourceFileNameAndPath, destFileNameAndPath, true); //Overwrite Files that already exist
				}
				else
				{
					//Help and instructions
					Console.WriteLine(@"FileCopier Usage: FileCopier [source file] [target path]");
					foreach (string val in args)
					Console.WriteLine(String.Format("Was passed parameter {0}", val));
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				// The nonzero exit code lets callers detect failure; success leaves it at 0.
				Environment.ExitCode = 1;
			}
		}
	}
}
