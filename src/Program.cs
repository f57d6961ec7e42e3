/*
 * Parses a single command from the arguments, dispatches it to DAUtility or DASessionManager, and
 * returns the exit code: 0 on success, 2 after printing the usage, and 1 when the command threw.
 * Main wires the FastZipEvents callbacks to one DAUtility instance before any command runs, so
 * stage, restore and pack report zip progress through it. Every entry and exit is traced through
 * DALog.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace DAModder
{
    /// <summary>
    /// The start: runs one command typed on the command line. An exception from a command goes to
    /// DAUtility.reportBug, and the exit code is then 1.
    /// </summary>
    static class Program
    {
        const String usage = "Usage: DAModder <command>\n" +
            "  stage <file.dazip | file.zip | folder>\n" +
            "  details <folder | Manifest.xml | UID>\n" +
            "  backup <name | auto> [settings] [games] [limit=N] [mods] [assets] [bioware]\n" +
            "  restore <name>\n" +
            "  delete <name>\n" +
            "  pack <folder> <archive>";

        [STAThread]
        public static int Main(String[] args)
        {
            DALog.TraceIn("Program.Main", String.Join(" ", args));
            DAUtility util = new DAUtility();
            FastZipEvents zipEvents = new FastZipEvents();
            zipEvents.ProcessFile = util.ZipProcessFile;
            zipEvents.Progress = util.ZipShowProgress;
            zipEvents.CompletedFile = util.ZipFileCompleted;

            int result = 0;
            try
            {
                // RunCommand returns false only for an unrecognised command or a wrong argument
                // count, or from Backup for an unknown part; in each of these cases nothing has
                // run.
                if (!RunCommand(args, util, zipEvents))
                {
                    Console.WriteLine(usage);
                    result = 2;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Error: " + e.Message);
                try
                {
                    // args[0] exists here, since an exception can only come from a matched command
                    // branch. A failure while reporting is caught, so the exit code stays 1
                    // instead of the exception escaping Main.
                    util.reportBug(e, "DAModder error in command '" + args[0] + "'");
                }
                catch (Exception eReport)
                {
                    Console.Error.WriteLine("The error report could not be sent: " + eReport.Message);
                }
                result = 1;
            }
            DALog.TraceOut("Program.Main", result.ToString());
            return result;
        }

        /// <summary>
        /// Returns false for no command, an unknown one or missing arguments.
        /// </summary>
        static bool RunCommand(String[] args, DAUtility util, FastZipEvents zipEvents)
        {
            // Only the command word is lowercased; names and paths keep their case. An empty
            // argument list becomes an empty command and falls through to the final else.
            String command = args.Length > 0 ? args[0].ToLower() : "";
            if (command == "stage" && args.Length == 2)
                Stage(args[1], util, zipEvents);
            else if (command == "details" && args.Length == 2)
                Details(args[1]);
            else if (command == "backup" && args.Length >= 2)
                return Backup(args);
            else if (command == "restore" && args.Length == 2)
                new DASessionManager().RestoreSession("Backup." + args[1], zipEvents);
            else if (command == "delete" && args.Length == 2)
                new DASessionManager().DeleteSession("Backup." + args[1]);
            else if (command == "pack" && args.Length == 3)
                new DASessionManager().compressFiles(args[1], args[2], zipEvents);
            else
                return false;
            return true;
        }

        static void Stage(String sPath, DAUtility util, FastZipEvents zipEvents)
        {
            DALog.TraceIn("Program.Stage", sPath);
            Boolean staged = true;
            String extension = util.GetFileExtension(sPath).ToLower();
            // A folder is checked first, so a folder named like x.dazip is still staged as a
            // folder. StageDAZIP returns no result here, so that branch leaves staged true.
            if (Directory.Exists(sPath))
                staged = util.StageFolder(sPath);
            else if (extension == "dazip")
                util.StageDAZIP(sPath, zipEvents);
            else
                staged = util.StageZIP(sPath, zipEvents);

            if (staged)
            {
                // The UID printed is read back from the Documents\DAModder\temp staging folder
                // rather than from the input.
                String pathStaging = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\DAModder\\temp";
                Console.WriteLine("Staged: " + new DAModDetails().GetUID(pathStaging));
            }
            else
                Console.WriteLine("Nothing was staged.");
            DALog.TraceOut("Program.Stage", staged.ToString());
        }

        static void Details(String sArg)
        {
            DALog.TraceIn("Program.Details", sArg);
            DAModDetails mod = new DAModDetails();
            mod.Clear();
            // An existing file or folder is read as a manifest location; anything else is taken as
            // the UID of an installed mod.
            if (Directory.Exists(sArg) || File.Exists(sArg))
                mod.LoadManifest(sArg);
            else
                mod.Load(sArg);

            Console.WriteLine("UID: " + mod.UID);
            Console.WriteLine("Name: " + mod.Name);
            Console.WriteLine("Type: " + mod.ModType);
            Console.WriteLine("Version: " + mod.Version);
            Console.WriteLine("Publisher: " + mod.Publisher);
            Console.WriteLine("URL: " + mod.URL);
            Console.WriteLine("Description: " + mod.Description);
            Console.WriteLine("Path: " + mod.ModPath);
            // A null list prints no lines instead of throwing.
            foreach (String sDir in mod.ModDirectories ?? new String[0])
                Console.WriteLine("Folder: " + sDir);
            foreach (String sFile in mod.ModFiles ?? new String[0])
                Console.WriteLine("File: " + sFile);
            if (mod.HasReadme)
                Console.WriteLine("Readme:\n" + mod.GetReadmeContents());
            if (mod.HasChangelog)
                Console.WriteLine("Changelog:\n" + mod.GetChangelogContents());
            // Load errors are printed, not thrown, so the exit code stays 0 for a mod whose
            // details could not be read.
            if (mod.HasError)
                Console.WriteLine("Error: " + mod.Error);
            DALog.TraceOut("Program.Details", mod.UID);
        }

        /// <summary>
        /// Returns false, backing up nothing, for a part it does not know.
        /// </summary>
        static bool Backup(String[] args)
        {
            DALog.TraceIn("Program.Backup", String.Join(" ", args));
            DASessionManager session = new DASessionManager();
            session.Clear();
            // Parts start at args[2], and args[1] is the backup name. All parts are parsed before
            // anything is written, so an unknown part leaves no archive.
            for (int i = 2; i < args.Length; i++)
            {
                String option = args[i].ToLower();
                if (option == "settings")
                    session.GameSettings = true;
                else if (option == "games")
                    session.SavedGames = true;
                else if (option.StartsWith("limit="))
                    session.SavedGameLimit = Convert.ToInt32(option.Substring(6));
                else if (option == "mods")
                    session.Mods = true;
                else if (option == "assets")
                    session.ModAssets = true;
                else if (option == "bioware")
                    session.BiowareMods = true;
                else
                {
                    DALog.TraceOut("Program.Backup", "Unknown part " + args[i]);
                    return false;
                }
            }

            // auto in any letter case picks CreateNewAutoSession; any other name is passed on as
            // typed.
            if (args[1].ToLower() == "auto")
                session.CreateNewAutoSession();
            else
                session.CreateNewSession(args[1]);
            Console.WriteLine("Backed up.");
            DALog.TraceOut("Program.Backup", args[1]);
            return true;
        }
    }
}
