/*
 * Runs an external import program for one file on a background thread, then moves the file into a
 * "failed" or "imported" subfolder next to it, depending on the outcome. A demo template returns
 * success right away, without starting anything or moving the file. The executable path comes from
 * the stored setting, and Helper builds the arguments from the template, setting, connection and
 * path. In silent mode the program's output is captured and searched for a fixed error text;
 * otherwise only the exit code decides.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace QualeBex.Core
{
    public class AmeiseConnector
    {
        public static async Task<Info> Import(AmeiseTemplate template, SQLConnectionModel con, string importFilePath)
        {
            return await Task.Run(()=>{

                // Captured before any move so Directory and Name still describe the original
                // place, e.g. C:\in\a.xml ends as C:\in\imported\a.xml. File.Move does not create
                // the subfolders and throws if the target name already exists.
                FileInfo info = new FileInfo(importFilePath);

                //Check if file is Demo
                if (template.IsDemo == 1)
                {
                    return new Info(null);
                }

                //Get Ameiseinstallationspath
                AmeiseSetting setting = SQLiteAccess.GetAmeiseSetting().Data;

                //Configure process start
                Process proc = new Process();
                proc.StartInfo.Arguments = Helper.GetAmeiseImportArguments(template, setting, con, importFilePath);
                proc.StartInfo.FileName = setting.AmeisePath;

                if (template.IsSilent == 1)
                {
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.CreateNoWindow = true;
                }

                //Start process, read its output and wait for it to finish
                proc.Start();
                // Reading output to the end before WaitForExit keeps a child that fills the
                // redirected pipe from blocking while this thread waits.
                string output = template.IsSilent == 1 ? proc.StandardOutput.ReadToEnd() : "";
                proc.WaitForExit();
                if (proc.HasExited)
                {
                    // The error text is checked first, so a silent run that prints it counts as
                    // failed even with ExitCode 0.
                    if (template.IsSilent == 1 && output.Contains("Import Fehler! Der Vorgang wurde abgebrochen!"))
                    {
                        File.Move(info.FullName, info.Directory.FullName + "\\failed\\" + info.Name);
                        return new Info("Import Fehler! Der Vorgang wurde abgebrochen", false);
                    }
                    else if (proc.ExitCode != 0)
                    {
                        // For example, exit code 3 yields "Fehler! Der Importvorgang wurde mit
                        // ExitCode 3 beendet."
                        File.Move(info.FullName, info.Directory.FullName + "\\failed\\" + info.Name);
                        return new Info($"Fehler! Der Importvorgang wurde mit ExitCode {proc.ExitCode} beendet.", false);
                    }
                    File.Move(info.FullName, info.Directory.FullName + "\\imported\\" + info.Name);
                    return new Info(null);
                }

                //If process didnt exit we move the file to fail-directory and return an Error
                File.Move(info.FullName, info.Directory.FullName + "\\failed\\" + info.Name);
                return new Info("Fehler! Importvorgang reagiert nicht.", false);
            });
        }
    }
}
