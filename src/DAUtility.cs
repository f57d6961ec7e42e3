/*
 * Unpacks mod archives and loose mod folders into a staging folder under the user's Documents
 * folder and reshapes them into one layout; it also posts error reports to a ticket tracker once
 * the user confirms. An archive is first extracted to temp\\preStage. From there, either an inner
 * .dazip is extracted to temp\\damodder, or a manifest is read or built and the files are copied
 * flat into damodder\\Contents\\packages\\core\\override\\<UID>. Every staging method works under
 * the shared pathStaging folder, and ClearStaging wipes it, so each call that clears starts from
 * an empty folder. When a mod ships without details, the user edits guessed values in a
 * NonCompatibleMod dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Core;
using System.Web;
namespace DAModder
{
    class DAUtility
    {
        /// <summary>
        /// Root of all staging work: temp under the Documents folder. Its preStage subfolder holds
        /// a raw extracted zip, and its damodder subfolder holds the package in its final layout.
        /// </summary>
        String pathStaging;
        String pathDocuments;
        /// <summary>
        /// Both paths are set here and never change afterwards. pathStaging is joined with a
        /// backslash, so the whole layout assumes Windows paths.
        /// </summary>
        public DAUtility()
        {
            DALog.TraceIn("DAUtility.DAUtility","");
            
            pathDocuments = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            
            pathStaging = pathDocuments + "\\DAModder\\temp";
            DALog.TraceOut("DAUtility.DAUtility","");
        }

        /// <summary>
        /// These three handlers match the FastZipEvents delegate shapes and only set
        /// ContinueRunning to true, so an extraction that uses them never stops early. Two of them
        /// also trace the entry name.
        /// </summary>
        public void ZipFileCompleted(object sender, ICSharpCode.SharpZipLib.Core.ScanEventArgs args)
        {
            DALog.TraceIn("DAUtility.ZipFileCompleted", args.Name);
            args.ContinueRunning = true;
            DALog.TraceOut("DAUtility.ZipFileCompleted","");
        }

        public void ZipShowProgress(object sender, ICSharpCode.SharpZipLib.Core.ProgressEventArgs args)
        {
            args.ContinueRunning = true;
        }

        public void ZipProcessFile(object sender, ICSharpCode.SharpZipLib.Core.ScanEventArgs args)
        {
            DALog.TraceIn("DAUtility.ZipProcessFile", args.Name);
            args.ContinueRunning = true;
            DALog.TraceOut("DAUtility.ZipProcessFile", args.Name);

        }

        /// <summary>
        /// Shows the report in the Error dialog and posts it as a new ticket over HTTP only when
        /// the user answers OK. Any other answer sends nothing. Failures from GetRequestStream or
        /// GetResponse are not caught here and reach the caller.
        /// </summary>
        public void reportBug(Exception e, String title)
        {
            Error error = new Error();
            
            String[] v = error.ProductVersion.Split('.');
            String version="";
            if (v[0] == "0")
                version += "Beta ";
            else
                version = version + v[0] + ".";

            version = version + v[1] + "." + v[2] + "." + v[3];
            
            // The dialog text starts with the title. The posted body below leaves the title out,
            // because it goes into its own element.
            error.ErrorDetails = title + "\n\nAutomated Error Report from DAModder version: " + version + "\n\n" + e.Message + "\n\n" + e.StackTrace;

            DialogResult dialogresult = error.ShowDialog();
            if (dialogresult == DialogResult.OK)
            {
                String description = "##Automated Error Report from DAModder version: " + version + "\n\n" + e.Message + "\n\n" + e.StackTrace;
                
                // Encoding escapes characters such as & and < so the message and stack trace can
                // sit inside the body element without being read as markup.
                description = HttpUtility.HtmlAttributeEncode(description);

                String token = "YOUR_API_TOKEN";
                String host = Environment.GetEnvironmentVariable("TRACKER_HOST") ?? @"http://tracker.example";
                String pid = "42256";
                // The token travels as a query parameter of the tickets.xml URL. The host is taken
                // from the TRACKER_HOST environment variable when that is set.
                String path = host + "/projects/" + pid + "/tickets.xml?_token=" + token;

                WebRequest request = WebRequest.Create(path); 
                request.Method = "POST";
                request.ContentType = "application/xml"; 
                String post = "<ticket><body>" + description + "</body><title>" + title + "</title></ticket>";
                
                // ContentLength must be the UTF-8 byte count, not the string length; a multi-byte
                // character in a message or stack trace would make the two differ.
                byte[] postBytes = Encoding.UTF8.GetBytes(post);
                request.ContentLength = postBytes.Length;
                
                // The body must be written and the stream closed before GetResponse sends the
                // request. The response is closed straight away and its content is not read.
                Stream stream = request.GetRequestStream();
               
                stream.Write(postBytes, 0, postBytes.Length);
                stream.Close();
            
                WebResponse response = request.GetResponse();
                response.Close();

            }
        }

        /// <summary>
        /// Throws InvalidDataException unless sBase joined with sUID resolves to sBase itself or a
        /// folder inside it. Example: with base "C:\\s\\AddIns", UID "Foo" gives
        /// "C:\\s\\AddIns\\Foo" and passes, while "..\\x" resolves to "C:\\s\\x" and throws.
        /// Neither folder has to exist for the check.
        /// </summary>
        private void CheckModFolder(String sBase, String sUID)
        {
            // Trailing separators are trimmed from both full paths so that "C:\\a\\" and "C:\\a"
            // compare equal. The prefix test then adds exactly one separator, so a sibling such as
            // "C:\\ab" is not taken to be inside "C:\\a".
            String basePath = Path.GetFullPath(sBase).TrimEnd(Path.DirectorySeparatorChar);
            String modPath = Path.GetFullPath(basePath + "\\" + sUID).TrimEnd(Path.DirectorySeparatorChar);
            if (!String.Equals(modPath, basePath, StringComparison.OrdinalIgnoreCase) &&
                !modPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("The mod UID '" + sUID + "' is not a valid folder name.");
        }

        /// <summary>
        /// Returns the folder part of a path with its trailing backslash: "C:\\mods\\a.zip" gives
        /// "C:\\mods\\". Only backslashes count. A path without one gives "", because LastIndexOf
        /// returns -1 and the cut then falls at 0.
        /// </summary>
        public String GetFullPath(String sPath)
        {
            DALog.TraceIn("DAUtility.FullPath", sPath);
            String fullPath = sPath.Substring(0, sPath.LastIndexOf("\\") + 1);
            
            DALog.TraceOut("DAUtility.FullPath", fullPath);
            return fullPath;
        }
        /// <summary>
        /// Returns the text after the last dot of the name that follows the last backslash, with
        /// its case kept. A path with no dot at all gives "". Example: "C:\\mods\\Pack.v2.DAZIP"
        /// gives "DAZIP", which StageZIP lowers before comparing.
        /// </summary>
        public String GetFileExtension(String sFile)
        {
            DALog.TraceIn("DAUtility.GetFileExtension", sFile);
            String extension = "";
            if (!sFile.Contains("."))
            {
                DALog.TraceOut("DAUtility.GetFileExtension", "");
                return "";
            }
            else
            {
                String sFilename = sFile.Substring(sFile.LastIndexOf("\\")+1);
                extension = sFilename.Substring(sFilename.LastIndexOf(".") + 1);
                DALog.TraceOut("DAUtility.GetFileExtension", extension);
                return extension;
            }
        }

        public String GetFilename(String sPath)
        {
            DALog.TraceIn("DAUtility.GetFilename", sPath);
            // Cuts at the last backslash or slash. Without either the whole string is returned. A
            // path ending in one gives "".
            String sFilename = sPath.Substring(sPath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            DALog.TraceOut("DAUtility.GetFilename", sFilename);
            return sFilename;
        }
        /// <summary>
        /// Afterwards pathStaging exists and is empty: the whole tree is deleted recursively, then
        /// the folder is created again, along with any missing parent folders.
        /// </summary>
        public void ClearStaging()
        {
            DALog.TraceIn("DAUtility.ClearStaging", "");
            if (Directory.Exists(pathStaging))
                Directory.Delete(pathStaging, true);
            Directory.CreateDirectory(pathStaging);
            DALog.TraceOut("DAUtility.ClearStaging", "");
        }
        /// <summary>
        /// Extracts a .dazip archive into temp\\damodder. Passing false for bClearStaging keeps
        /// what is already staged; StageZIP relies on this so the preStage files it still reads
        /// survive. zipEvents goes to FastZip so its handlers see each entry.
        /// </summary>
        public void StageDAZIP(String sPath, Boolean bClearStaging, FastZipEvents zipEvents)
        {
            DALog.TraceIn("DAUtility.StageDAZIP", "File=" + sPath + ", bClearStaging=" + bClearStaging);
            if (bClearStaging)
                ClearStaging();
            FastZip fastZip = new FastZip(zipEvents);
            
            fastZip.ExtractZip(sPath, pathStaging + "\\damodder", "");
            DALog.TraceOut("DAUtility.StageDAZIP", "File=" + sPath + ", bClearStaging=" + bClearStaging);
        }
        /// <summary>
        /// Convenience form that always clears staging first.
        /// </summary>
        public void StageDAZIP(String sPath, FastZipEvents zipEvents)
        {
            StageDAZIP(sPath,true, zipEvents);
        }
        
        /// <summary>
        /// Stages a plain .zip and returns true when something was staged, or false when the user
        /// cancels or the layout is refused. Three cases are tried in order: a .dazip at the top
        /// level of the zip, then a Manifest.xml at the top level, and otherwise details guessed
        /// from the zip name and confirmed by the user. The last case works only when the zip has
        /// at most one top-level folder. Staging is cleared first in every case, so earlier staged
        /// content is gone even when false is returned.
        /// </summary>
        public Boolean StageZIP(String sPath, FastZipEvents zipEvents)
        {
            DALog.TraceIn("DAUtility.StageZIP", sPath);
            ClearStaging();
            FastZip fastZip = new FastZip(zipEvents);
            // The zip is extracted whole into preStage, which ClearStaging has just emptied, so
            // the top-level listing below sees only this zip's entries.
            fastZip.ExtractZip(sPath, pathStaging + "\\preStage","");
            //Check to see if this is a compatible mod...do we have a dazip file?
            String[] preFiles = Directory.GetFiles(pathStaging + "\\preStage", "*", SearchOption.TopDirectoryOnly);

            String dazip = "";

            // When more than one .dazip sits at the top level, the last one listed wins. The
            // extension test picks them out of all the top-level files, whatever their case.
            foreach(String file in preFiles)
            {
                if (GetFileExtension(file).ToLower() == "dazip")
                {
                    dazip = file;
                }
            }
            // The inner .dazip is extracted with clearing turned off, so preStage is not deleted;
            // it is still needed for the readme and changelog lookup.
            if (dazip != "")
            {
                //This is a compatible mod
                StageDAZIP(dazip, false, zipEvents);
                
                DAModDetails mod = new DAModDetails();
                mod.Clear();
                mod.LoadManifest(pathStaging + "\\damodder");
                
                // When the manifest has an error, no UID check and no readme or changelog copy
                // happens, yet true is still returned below.
                if (!mod.HasError)
                {
                    // The UID is used as a folder name under AddIns, so it is checked before any
                    // copy uses it. A UID that resolves outside AddIns throws and stops staging.
                    CheckModFolder(pathStaging + "\\damodder\\Contents\\AddIns", mod.UID);
                
                    //Add a readme if there is one
                    String[] readmes = Array.FindAll(Directory.GetFiles(pathStaging + "\\preStage", "*", SearchOption.TopDirectoryOnly), f => Path.GetFileName(f).ToLower().Contains("readme"));
                    String[] changelogs = Array.FindAll(Directory.GetFiles(pathStaging + "\\preStage", "*", SearchOption.TopDirectoryOnly), f => Path.GetFileName(f).ToLower().Contains("changelog"));
                    
                    // A readme or changelog is any top-level file whose name contains "readme" or
                    // "changelog" in any case. Only the first match of each is copied, and it
                    // keeps its own name.
                    if (readmes.Length > 0)
                    {
                        File.Copy(readmes[0], pathStaging + "\\damodder\\Contents\\AddIns\\" + mod.UID + "\\" + GetFilename(readmes[0]), true);
                    }
                    if (changelogs.Length > 0)
                    {
                        File.Copy(changelogs[0], pathStaging + "\\damodder\\Contents\\AddIns\\" + mod.UID + "\\" + GetFilename(changelogs[0]), true);
                    }
                }
                DALog.TraceOut("DAUtility.StageZIP", "True");
                return true;
            }
            
            
            else
            {

                // No .dazip was found, so the package is rebuilt from a bundled Manifest.xml or
                // from details guessed from the zip name.
                DAModDetails mod = new DAModDetails();
                mod.Clear();

                //Does the zip come with a manifest file?
                
                if (File.Exists(pathStaging + "\\preStage\\Manifest.xml"))
                {
                    mod.LoadManifest(pathStaging + "\\preStage\\Manifest.xml");
                    // The UID read from the manifest is checked under the override folder before
                    // it is used to name the target folder.
                    CheckModFolder(pathStaging + "\\damodder\\Contents\\packages\\core\\override", mod.UID);
                    // Files are listed at every depth and copied flat into one folder named after
                    // the UID. Files that share a name in different subfolders overwrite each
                    // other, and the last one copied wins.
                    mod.ModFiles = Directory.GetFiles(pathStaging + "\\preStage", "*", SearchOption.AllDirectories);
                    mod.ModPath = pathStaging + " \\damodder";
                    // The target folder is created before SaveManifest and the copies run.
                    // CreateDirectory also builds any missing part of the
                    // Contents\\packages\\core\\override chain.
                    if (!Directory.Exists(pathStaging + "\\damodder\\Contents\\packages\\core\\override\\" + mod.UID))
                        Directory.CreateDirectory(pathStaging + "\\damodder\\Contents\\packages\\core\\override\\" + mod.UID);
                    mod.SaveManifest(pathStaging + "\\damodder");

                    // Manifest.xml is compared in any case and is left out of the copy, because
                    // its content has already been loaded into mod.
                    foreach(String file in mod.ModFiles)
                    {
                        if(GetFilename(file).ToLower() != "manifest.xml")
                            File.Copy(file, pathStaging + "\\damodder\\Contents\\packages\\core\\override\\" + mod.UID + "\\" + GetFilename(file), true);
                    }
                    
                    DALog.TraceOut("DAUtility.StageZIP", "True");
                    return true;

                }
                else
                {
                    //Ok we need to guess stuff now...*sigh*
                    String sFileName = GetFilename(sPath);
                    // Throws when the file name has no ".zip" in it, in any case. Example:
                    // "My Mod.v2.zip" becomes "My Mod.v2", which gives the UID "My_Mod_v2".
                    sFileName = sFileName.Remove(sFileName.ToLower().IndexOf(".zip")); //remove the .zip from the file name

                    //Extract and populate all the default details - user can change via the nice dialog if they want...
                    mod.UID = sFileName.Replace(" ", "_");
                    mod.UID = mod.UID.Replace(".", "_");
                    // The name is the file name without ".zip", keeping its spaces and dots. The
                    // fixed strings below are only the defaults the dialog shows.
                    mod.Name = sFileName;
                    mod.ModType = "CoreOverrideAddIn";
                    mod.Description = "This mod was installed by DAModder, but it was not distributed with a DAModder compatible package.  DAModder is able to install it, but can provide no details for the mod.  Consider asking the mod author to make the distribution compatible with DAModder.";
                    mod.Publisher = "Unknown";
                    mod.Version = "Unknown";
                    mod.URL = "Unknown";
                    
                    //What is with the zip file?
                    String[] preDirs = Directory.GetDirectories(pathStaging + "\\preStage", "*", SearchOption.TopDirectoryOnly);
                    // The layout is judged by top-level folders only. None means loose files, and
                    // one means files probably wrapped in a single folder; both are staged the
                    // same way. Two or more are refused with a message box.
                    if (preDirs.Length == 0)
                    {
                        
                        //There is no sub-directories and no dazip file.  Just the files, so treat it as an override mod
                        NonCompatibleMod ncmod = new NonCompatibleMod();
                        ncmod.UID = mod.UID;
                        ncmod.Name = mod.Name;
                        ncmod.Version = mod.Version;
                        ncmod.Publisher = mod.Publisher;
                        ncmod.Details = mod.Description;
                        ncmod.URL = mod.URL;
                        
                        // Cancel returns false, leaving preStage filled and nothing written to
                        // damodder. Any other result copies the edited values back into mod, so
                        // the UID typed in the dialog names the target folder.
                        DialogResult result = ncmod.ShowDialog();
                        if (result == DialogResult.Cancel)
                        {
                            DALog.TraceOut("DAUtility.StageZIP", "False");
                            return false;
                        }
                        else
                        {
                            mod.UID = ncmod.UID;
                            mod.Name = ncmod.Name;
                            mod.Publisher = ncmod.Publisher;
                            mod.Version = ncmod.Version;
                            mod.URL = ncmod.URL;
                            mod.Description = ncmod.Details;
                            // Files at every depth are copied flat into override\\<UID> and none
                            // is skipped. Files that share a name overwrite each other.
                            mod.ModFiles = Directory.GetFiles(pathStaging + "\\preStage", "*", SearchOption.AllDirectories);
                            mod.ModPath = pathStaging + " \\damodder";
                            if (!Directory.Exists(pathStaging + "\\damodder\\Contents\\packages\\core\\override\\" + mod.UID))
                                Directory.CreateDirectory(pathStaging + "\\damodder\\Contents\\packages\\core\\override\\" + mod.UID);
                            mod.SaveManifest(pathStaging + "\\damodder");

                            foreach (String file in mod.ModFiles)
                            {
                                File.Copy(file, pathStaging + "\\damodder\\Contents\\packages\\core\\override\\" + mod.UID + "\\" + GetFilename(file), true);
                            }
                            DALog.TraceOut("DAUtility.StageZIP", "True");
                            return true;
                        }
                    }
                    else if (preDirs.Length == 1)
                    {
                        //Don't have a dazip file, but there is only one folder, so possibly the dev just wrapped the whole thing in a folder
                        NonCompatibleMod ncmod = new NonCompatibleMod();
                        ncmod.UID = mod.UID;
                        ncmod.Name = mod.Name;
                        ncmod.Version = mod.Version;
                        ncmod.Publisher = mod.Publisher;
                        ncmod.Details = mod.Description;
                        ncmod.URL = mod.URL;

                        DialogResult result = ncmod.ShowDialog();
                        if (result == DialogResult.Cancel)
                        {
                            DALog.TraceOut("DAUtility.StageZIP", "False");
                            return false;
                        }
                        else
                        {
                            mod.UID = ncmod.UID;
                            mod.Name = ncmod.Name;
                            mod.Publisher = ncmod.Publisher;
                            mod.Version = ncmod.Version;
                            mod.URL = ncmod.URL;
                            mod.Description = ncmod.Details;
                            // In this case the single wrapping folder is dropped: every file found
                            // below it is copied straight into override\\<UID>.
                            mod.ModFiles = Directory.GetFiles(pathStaging + "\\preStage", "*", SearchOption.AllDirectories);
                            mod.ModPath = pathStaging + " \\damodder";
                            if (!Directory.Exists(pathStaging + "\\damodder\\Contents\\packages\\core\\override\\" + mod.UID))
                                Directory.CreateDirectory(pathStaging + "\\damodder\\Contents\\packages\\core\\override\\" + mod.UID);
                            mod.SaveManifest(pathStaging + "\\damodder");

                            foreach (String file in mod.ModFiles)
                            {
                                File.Copy(file, pathStaging + "\\damodder\\Contents\\packages\\core\\override\\" + mod.UID + "\\" + GetFilename(file), true);
                            }
                            DALog.TraceOut("DAUtility.StageZIP", "True");
                            return true;
                        }
                    }
                    else
                    {
                        //this zip have has sub folders...so there should be a dazip file...
                        MessageBox.Show("You are attempting to install a mod that is not compatible with DAModder.  Normally, DAModder makes every attempt to work with incompatible packages, but it is unable to do so in this instance.  The mod you have downloaded appears to have various versions, or sub packages, or other options of which packages to install.  The instructions for the mod most likely tell you to copy over the version(s) you want.  DAModder does support such sub-package installs, but only in a DAModder compatible package.  You might suggest to the mod author that they distribute the mod in a compatible package in the future.", "Incompatible Mod Package", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // More than one top-level folder without a .dazip is refused after the
                        // message box, and preStage is left as it was extracted.
                        DALog.TraceOut("DAUtility.StageZIP", "False");
                        return false;
                    }
                }
            }
                        
        }

        

        /// <summary>
        /// Stages an unpacked mod folder. A path that ends in "damodder", in any case, counts as
        /// already staged and returns true without changes. Any other folder is treated as a loose
        /// override mod: defaults come from the folder name, the user confirms them in the dialog,
        /// and the files are copied flat into override\\&lt;UID&gt;.
        /// </summary>
        public Boolean StageFolder(String sPath)
        {
            DALog.TraceIn("DAUtility.StageFolder", sPath);
            if (sPath.ToLower().EndsWith("damodder"))
            {
                DALog.TraceOut("DAUtility.StageFolder", sPath);
                return true;
            }
            else
            {
                //Non-Compatible mod from download...
                DAModDetails mod = new DAModDetails();
                NonCompatibleMod ncmod = new NonCompatibleMod();
                
                String sFileName = GetFilename(sPath);
                

                //Extract and populate all the default details - user can change via the nice dialog if they want...
                mod.UID = sFileName.Replace(" ", "_");
                // Spaces and dots become underscores, so a folder named "My Mod 1.2" gives the UID
                // "My_Mod_1_2", while the name keeps the original text.
                mod.UID = mod.UID.Replace(".", "_");
                mod.Name = sFileName;
                mod.ModType = "CoreOverrideAddIn";
                mod.Description = "This mod was installed by DAModder, but it was not distributed with a DAModder compatible package.  DAModder is able to install it, but can provide no details for the mod.  Consider asking the mod author to make the distribution compatible with DAModder.";
                mod.Publisher = "Unknown";
                mod.Version = "Unknown";
                mod.URL = "Unknown";

                ncmod.UID = mod.UID;
                ncmod.Name = mod.Name;
                ncmod.Version = mod.Version;
                ncmod.Publisher = mod.Publisher;
                ncmod.Details = mod.Description;
                ncmod.URL = mod.URL;

                DialogResult result = ncmod.ShowDialog();
                if (result == DialogResult.Cancel)
                {
                    DALog.TraceOut("DAUtility.StageFolder", "User cancelled");
                    return false;
                }
                else
                {
                    mod.UID = ncmod.UID;
                    mod.Name = ncmod.Name;
                    mod.Publisher = ncmod.Publisher;
                    mod.Version = ncmod.Version;
                    mod.URL = ncmod.URL;
                    mod.Description = ncmod.Details;
                    // Staging is cleared only after the user confirms, so cancelling leaves
                    // earlier staged content in place.
                    ClearStaging();
                    // Files are taken from every depth of the source folder and flattened into one
                    // target folder.
                    mod.ModFiles = Directory.GetFiles(sPath,"*",SearchOption.AllDirectories);
                    mod.ModPath = pathStaging + " \\damodder";
                    if (!Directory.Exists(pathStaging + "\\damodder\\Contents\\packages\\core\\override\\" + mod.UID))
                        Directory.CreateDirectory(pathStaging + "\\damodder\\Contents\\packages\\core\\override\\" + mod.UID);
                    mod.SaveManifest(pathStaging + "\\damodder");

                    foreach (String file in mod.ModFiles)
                    {
                        // A file whose name contains "readme" is stored as readme.txt, and one
                        // whose name contains "changelog" as changelog.txt. Several matches
                        // overwrite one another.
                        if (GetFilename(file).ToLower().Contains("readme"))
                            File.Copy(file, pathStaging + "\\damodder\\Contents\\packages\\core\\override\\" + mod.UID + "\\readme.txt" , true);
                        else if(GetFilename(file).ToLower().Contains("changelog"))
                            File.Copy(file, pathStaging + "\\damodder\\Contents\\packages\\core\\override\\" + mod.UID + "\\changelog.txt", true);
                        else
                            File.Copy(file, pathStaging + "\\damodder\\Contents\\packages\\core\\override\\" + mod.UID + "\\" + GetFilename(file), true);
                    }
                    // Returns true once every file is copied. Copy and IO failures are not caught
                    // and reach the caller.
                    DALog.TraceOut("DAUtility.StageFolder", sPath);
                    return true;
                }
            }
        }
        
    }
}
