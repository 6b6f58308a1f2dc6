/*
 * Moves one project's numbered copies, named like House.0001.rvt, from the project folder into a
 * Backup subfolder. The moved copies are numbered after the highest backup already there.
 * Afterwards every backup except the last three in sorted order is deleted. Any exception is
 * written to the trace output and swallowed, so the steps after a failure are skipped and the
 * caller sees no error.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ApplicationServices = Autodesk.Revit.ApplicationServices;

namespace Welrotix.Revit.Tools
{
    internal class MoveBackup
    {
        private readonly string projectDir;
        private readonly string fileNameWithoutExtension;

        public MoveBackup(string projectDir, string fileNameWithoutExtension)
        {
            this.projectDir = projectDir;
            this.fileNameWithoutExtension = fileNameWithoutExtension;
        }

        public void MoveFiles()
        {
            try
            {
                string backupDir = Path.Combine(this.projectDir, "Backup");
                // Captures the four digits just before .rvt at the end of a name.
                Regex regex = new Regex(@"(\d{4})\.rvt$");
                int num = 1;
                // In this wildcard each ? matches zero or one character, so the regex does the
                // exact four-digit check.
                string[] existingBackups = Directory.Exists(backupDir) ? Directory.GetFiles(backupDir, fileNameWithoutExtension + ".????.rvt") : new string[0];
                Array.Sort(existingBackups);
                if (existingBackups.Length > 0)
                {
                    // If Backup holds House.0003.rvt and House.0007.rvt, sorting puts 0007 last
                    // and num becomes 8. With no backups, or a last name that fails the regex, num
                    // stays 1.
                    Match m = regex.Match(existingBackups[existingBackups.Length - 1]);
                    if (m.Success)
                    {
                        num = Int32.Parse(m.Groups[1].Captures[0].Value) + 1;
                    }
                }

                // Sorted so that lower-numbered copies get lower new numbers. With num 8,
                // House.0001.rvt and House.0002.rvt become Backup\House.0008.rvt and
                // Backup\House.0009.rvt.
                string[] existingFiles = Directory.GetFiles(this.projectDir, fileNameWithoutExtension + ".????.rvt");
                Array.Sort(existingFiles);

                if (!Directory.Exists(backupDir))
                {
                    Directory.CreateDirectory(backupDir);
                }

                foreach (string file in existingFiles)
                {
                    string fileName = Path.GetFileName(file);
                    if (string.IsNullOrEmpty(fileName))
                    {
                        continue;
                    }

                    Match m = regex.Match(fileName);
                    if (m.Success && !String.IsNullOrEmpty(fileName))
                    {
                        string dest = Path.Combine(backupDir, string.Format("{0}.{1:D4}.rvt", fileNameWithoutExtension, num++));
                        // File.Move throws if the destination exists, so any file already holding
                        // that number is deleted first.
                        if (File.Exists(dest))
                        {
                            File.Delete(dest);
                        }

                        File.Move(file, dest);
                    }
                }

                existingBackups = Directory.GetFiles(backupDir, fileNameWithoutExtension + ".????.rvt");
                Array.Sort(existingBackups);
                // Keeps the last three names in sorted order. With five backups, indices 0 and 1
                // are deleted; with three or fewer, none are.
                for (int i = 0; i < existingBackups.Length - 3; i++)
                {
                    File.Delete(existingBackups[i]);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e);
            }
        }
    }
}
