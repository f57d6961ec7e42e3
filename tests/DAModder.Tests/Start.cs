/*
 * Test helpers that run the program's Main in this process and build the files it reads. Reset
 * clears the game, temp, backup and work folders before a run. Run sends console output to a
 * buffer and, while Main runs, answers every modal dialog through Application.Idle. Write, Zip and
 * Manifest make the mod folders, archives and manifest XML that tests pass as arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DAModder.Tests
{
    /// <summary>
    /// Runs commands through the program's start in this process. Documents is the HOME that the
    /// test command sets; each run starts from an empty game, staging and backup folder.
    /// </summary>
    static class Start
    {
        public static readonly String Documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        public static readonly String Game = Path.Combine(Documents, "Bioware", "Dragon Age");
        public static readonly String Staged = Path.Combine(Documents, "DAModder", "temp", "damodder");
        public static readonly String Backups = Path.Combine(Documents, "DAModder", "Backup");
        public static readonly String Work = Path.Combine(Documents, "work");

        public static void Reset()
        {
            // The whole temp folder is removed, not just Staged. Work is deleted and then
            // recreated empty so every test gets a fresh scratch folder.
            foreach (String folder in new[] { Game, Path.Combine(Documents, "DAModder", "temp"), Backups, Work })
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            Directory.CreateDirectory(Work);
        }

        /// <summary>
        /// Runs one command. Each modal dialog it shows is handed to answer, whose result closes
        /// it; the types of the dialogs shown are returned in dialogs.
        /// </summary>
        public static int Run(out String output, out List<String> dialogs, Func<Form, DialogResult> answer, params String[] args)
        {
            List<String> shown = new List<String>();
            // Idle fires while a modal dialog runs its own message loop. Setting DialogResult on a
            // modal form closes it. The None check keeps a form from being counted twice on later
            // idle events before it closes. With a null answer, every dialog is cancelled.
            EventHandler onIdle = (sender, e) =>
            {
                // The open forms are copied first because closing forms changes the collection
                // during the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    if (form.Modal && form.Visible && form.DialogResult == DialogResult.None)
                    {
                        shown.Add(form.GetType().Name);
                        form.DialogResult = answer == null ? DialogResult.Cancel : answer(form);
                    }
            };
            TextWriter consoleOut = Console.Out, consoleError = Console.Error;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            // Both streams share one writer, so output and errors stay in the order they were
            // written.
            Console.SetError(writer);
            Application.Idle += onIdle;
            try
            {
                int result = Program.Main(args);
                // If Main throws, these are never set and the exception passes to the test.
                output = writer.ToString();
                dialogs = shown;
                return result;
            }
            finally
            {
                // Idle is a static event, so the handler must be removed or it would answer
                // dialogs in later runs.
                Application.Idle -= onIdle;
                Console.SetOut(consoleOut);
                Console.SetError(consoleError);
            }
        }

        public static String Run(params String[] args)
        {
            String output;
            List<String> dialogs;
            int result = Run(out output, out dialogs, null, args);
            // The captured output becomes the failure message when the exit code is not zero.
            Assert.Empty(dialogs);
            Assert.True(result == 0, output);
            return output;
        }

        public static void Write(String path, String text = "data")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public static String Zip(String folder, String archive)
        {
            // The archive path is returned so a call can be passed straight as an argument.
            ZipFile.CreateFromDirectory(folder, archive);
            return archive;
        }

        public static String Manifest(String uid, String name, String type = "AddIn")
        {
            // Values are inserted without XML escaping. For example, Manifest("m1", "Mod") gives
            // UID "m1", title "Mod" and description "About Mod".
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><Manifest Type=\"" + type + "\"><AddInsList>" +
                "<AddInItem UID=\"" + uid + "\" Name=\"" + name + "\"><Title DefaultText=\"" + name + "\"/>" +
                "<Description DefaultText=\"About " + name + "\"/><URL DefaultText=\"http://mods.example/" + uid + "\"/>" +
                "<Version>1.2</Version><Publisher DefaultText=\"Ann\"/></AddInItem></AddInsList></Manifest>";
        }
    }
}
