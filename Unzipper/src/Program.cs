/*
 * Checks three command-line arguments (an archive, an existing target directory and an existing
 * executable), extracts the archive's entries into the directory, then starts the executable
 * without waiting for it. Errors are written to the console. Main returns early on a bad argument,
 * but it ignores Unzip's boolean result, so the executable is started even after a failed
 * extraction.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ionic.Zip;

namespace Unzipper
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // Arguments are positional: archive path, target directory, then the program to run
            // afterwards.
            if (args.Length != 3)
            {
                Console.WriteLine("count of parameters not valid");
                return;
            }

            string zipFile = args[0];
            string targetDirectory = args[1];
            string mainApplication = args[2];

            if (!File.Exists(zipFile))
            {
                Console.WriteLine("zip file \"{0}\" does not exist", zipFile);
                return;
            }

            if (!Directory.Exists(targetDirectory))
            {
                Console.WriteLine("Directory \"{0}\" does not exist", targetDirectory);
                return;
            }

            if (!File.Exists(mainApplication))
            {
                Console.WriteLine("Application file \"{0}\" does not exist", mainApplication);
                return;
            }

            Unzip(zipFile, targetDirectory);

            // UseShellExecute is false, so FileName must be an executable itself rather than a
            // file opened through a shell association.
            var process = new Process();
            process.StartInfo.FileName = mainApplication;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = false;
            process.StartInfo.RedirectStandardError = false;
            process.StartInfo.RedirectStandardOutput = false;

            try
            {
                // Nothing waits for the child, so this program exits right after starting it.
                process.Start();
            }
            catch (Exception ex)
            {
                Console.Write(ex.ToString());
            }
        }
        
        /// <summary>
        /// Returns true only when every entry extracts. A failing or rejected entry sets false but
        /// the loop carries on with the rest.
        /// </summary>
        private static bool Unzip(string sZipFile, string targetDirectory)
        {
            const bool overWrite = true;

            bool result = true;

            if (!File.Exists(sZipFile))
            {
                Console.WriteLine("zip file \"{0}\" does not exist", sZipFile);
                return false;
            }

            try
            {
                // A full path with a trailing separator keeps the prefix test exact: for target
                // C:\out, the path C:\outside\a would otherwise pass.
                string baseDirectory = Path.GetFullPath(targetDirectory);
                if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseDirectory += Path.DirectorySeparatorChar;
                }

                using (ZipFile zip = ZipFile.Read(sZipFile))
                {
                    foreach (ZipEntry e in zip)
                    {
                        try
                        {
                            // GetFullPath resolves ".." segments, so an entry named ../x.txt lands
                            // in the parent directory, fails the prefix test and is skipped.
                            string destination = Path.GetFullPath(Path.Combine(baseDirectory, e.FileName));
                            if (!destination.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                            {
                                Console.WriteLine("zip entry \"{0}\" lies outside the target directory", e.FileName);
                                result = false;
                                continue;
                            }

                            // overWrite is constant true, so existing files are always replaced
                            // silently.
                            e.Extract(targetDirectory, overWrite ? ExtractExistingFileAction.OverwriteSilently : ExtractExistingFileAction.DoNotOverwrite);
                        }
                        catch (Exception ex1)
                        {
                            Console.Write(ex1.ToString());
                            result = false;
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                // Reached when the archive itself cannot be opened or read.
                Console.Write(ex2.ToString());
                result = false;
            }

            return result;
        }
    }
}
