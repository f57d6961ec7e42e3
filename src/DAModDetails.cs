/*
 * Holds the details of one Dragon Age mod (UID, title, publisher, version, URL, description, type
 * and folder) and fills them from XML. There are two sources: a mod's own Manifest.xml, or the
 * AddIns.xml and DAModder.xml settings files looked up by UID. Load picks the source and hands the
 * file and this object to DAXMLParser.ReadModDetails. It then derives ModPath from ModType and UID
 * when none was given, lists the mod's Contents tree and flags readme and changelog files. Clear
 * is the only code here that sets the Documents, Dragon Age and Settings paths, so it has to run
 * before Load for the UID lookups and path derivation to work. SaveManifest writes the current
 * details back as a CoreOverrideAddIn manifest that GetUID and LoadManifest can read again.
 */
using System;
using System.IO;
using System.Globalization;
using System.Text;

using System.Xml;

namespace DAModder
{
	/// <summary>
	/// Mutable holder of one mod's details, with loaders that fill it in place and report failure
	/// through HasError and Error rather than by return value.
	/// </summary>
	class DAModDetails
	{
        /// <summary>
        /// Set only in Clear; null until Clear has run, which makes the Settings file paths in Load
        /// start with nothing.
        /// </summary>
        private string pathDocuments;
        private string pathDragonAge;
        private string pathSettings;

        /// <summary>
        /// Empty UID means Load reads from a manifest under ModPath; a non-empty UID means it looks
        /// the mod up in the Settings XML files.
        /// </summary>
        private string sUID;
        private string sName;
        private string sPublisher;
        private string sVersion;
        private string sURL;
        private string sDetails;
        /// <summary>
        /// Null and empty are treated differently: null lets Load derive the folder from ModType
        /// and UID, while an empty string makes Load and the readme and changelog readers stop with
        /// an error.
        /// </summary>
        private string sModPath;
        private string sModType;
        /// <summary>
        /// Paths relative to the mod's Contents folder, or a single empty entry when listing
        /// failed; filled only by a manifest-based Load.
        /// </summary>
        private string[] sModDirectories;
        private string[] sModFiles;
        /// <summary>
        /// Set to true by the readers on failure and put back to false only by Clear or the
        /// HasError setter, so it stays set across later calls.
        /// </summary>
        private bool bError = false;
        private string sErrorString;
        private string sCulture;
        private bool bHasReadme = false;
        private bool bHasChangelog = false;

        /// <summary>
        /// Parses the specified UID from the specified file
        /// then assigns all values to the class elements
        /// </summary>
        /// <param name="strModUID">UID to find</param>
        /// <param name="sFile">Relative path to XML file</param>
        private void ParseModDetails(string strModUID, string sFile)
        {
            // Streams the file once; bFoundMod marks that the reader is inside the AddInItem whose
            // first attribute equals the UID, and only that item's children are copied into the
            // fields.
            DALog.TraceIn("DAModDetails.ParseModDetails", "UID=" + strModUID + ", File=" + sFile);
            string docpath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The file name is taken relative to the Settings folder in the user's Documents, for
            // example "AddIns.xml".
            string fpath = docpath + @"\BioWare\Dragon Age\Settings\" + sFile;
            bool bFoundMod = false;
            bool bVersionElement = false;

            XmlTextReader xmlread = new XmlTextReader(fpath);

            while (xmlread.Read())
            {
                switch (xmlread.NodeType)
                {
                    case XmlNodeType.Element:
                        // Attribute order matters: only the first attribute of AddInItem is
                        // compared, and the comparison is case-sensitive.
                        if (xmlread.Name.Equals("AddInItem"))
                        {
                            xmlread.MoveToFirstAttribute();
                            if (xmlread.Value.Equals(strModUID))
                                bFoundMod = true;
                        }
                        // Runs for the AddInItem element itself as well, but no name below matches
                        // it, so only its child elements set fields.
                        if (bFoundMod)
                        {
                            // Title, Description, URL and Publisher keep their value in their
                            // first attribute, while Version keeps it as element text, so Version
                            // only raises a flag here.
                            if (xmlread.Name.Equals("Title"))
                            {
                                xmlread.MoveToFirstAttribute();
                                this.sName = xmlread.Value;
                            }
                            else if (xmlread.Name.Equals("Description"))
                            {
                                xmlread.MoveToFirstAttribute();
                                this.sDetails = xmlread.Value;
                            }
                            else if (xmlread.Name.Equals("URL"))
                            {
                                xmlread.MoveToFirstAttribute();
                                this.sURL = xmlread.Value;
                            }
                            else if (xmlread.Name.Equals("Publisher"))
                            {
                                xmlread.MoveToFirstAttribute();
                                this.sPublisher = xmlread.Value;
                            }
                            else if (xmlread.Name.Equals("Version"))
                                bVersionElement = true;
                        }
                        break;
                    case XmlNodeType.Text:
                        // Both flags are needed, so a Version element in a different AddInItem
                        // does not overwrite sVersion.
                        if (bVersionElement && bFoundMod)
                            this.sVersion = xmlread.Value;
                        break;
                    case XmlNodeType.CDATA:
                        break;
                    case XmlNodeType.EndElement:
                        // Closing the matched AddInItem ends the capture, so later items in the
                        // same file cannot overwrite the fields.
                        if (xmlread.Name.Equals("AddInItem"))
                            bFoundMod = false;
                        else if (xmlread.Name.Equals("Version"))
                            bVersionElement = false;
                        break;
                    case XmlNodeType.Attribute:
                        break;
                }
            }
            xmlread.Close();
            DALog.TraceOut("DAModDetails.ParseModDetails", "UID=" + strModUID + ", File=" + sFile);
        }
        /// <summary>
        /// Writes the current fields as a single-item manifest; the file layout mirrors what
        /// ParseModDetailsFromManifest and GetUID read back.
        /// </summary>
        private void SaveModDetailsToManifest(string sPath)
        {
            DALog.TraceIn("DAModDetails.SaveModDetailsToManifest", "Path=" + sPath);
            // Nothing is written when the folder is missing: the folder is not created and no
            // error flag is set.
            if (!Directory.Exists(sPath))
            {
                DALog.TraceOut("DAModDetails.SaveModDetailsToManifest", "Invalid Path");
                return;
            }

            string fpath = sPath + "\\" + "Manifest.xml";

            // Opening the writer on an existing Manifest.xml replaces it, so earlier contents of
            // that file are lost.
            XmlTextWriter xmlwrite = new XmlTextWriter(fpath,
                System.Text.Encoding.UTF8);
            xmlwrite.WriteStartDocument(true);
            xmlwrite.WriteComment("DAModder created CoreOverride Manifest");
            xmlwrite.WriteStartElement("Manifest");
            // The Type attribute is the first one on Manifest, which is where
            // ParseModDetailsFromManifest reads ModType from.
            xmlwrite.WriteAttributeString("Type", "CoreOverrideAddIn");
            xmlwrite.WriteStartElement("AddInsList");

            xmlwrite.WriteStartElement("AddInItem");
            // UID goes first because GetUID reads only the first attribute of AddInItem.
            xmlwrite.WriteAttributeString("UID", this.sUID);
            xmlwrite.WriteAttributeString("Name", this.sName );

            xmlwrite.WriteStartElement("Title");
            xmlwrite.WriteAttributeString("DefaultText", this.sName);
            xmlwrite.WriteEndElement();

            xmlwrite.WriteStartElement("Description");
            xmlwrite.WriteAttributeString("DefaultText", this.sDetails);
            xmlwrite.WriteEndElement();

            xmlwrite.WriteStartElement("URL");
            xmlwrite.WriteAttributeString("DefaultText", this.sURL);
            xmlwrite.WriteEndElement();

            xmlwrite.WriteStartElement("Version");
            // Version is written as text rather than as a DefaultText attribute, matching the
            // readers that take Version from its text node.
            xmlwrite.WriteString(this.sVersion);
            xmlwrite.WriteEndElement();

            xmlwrite.WriteStartElement("Publisher");
            xmlwrite.WriteAttributeString("DefaultText", this.sPublisher);
            xmlwrite.WriteEndElement();

            // Closes AddInItem, then AddInsList on the next line, then Manifest, in that order.
            xmlwrite.WriteEndElement();
            xmlwrite.WriteEndElement();

            xmlwrite.WriteEndElement();
            xmlwrite.WriteEndDocument();

            xmlwrite.Close();
            DALog.TraceOut("DAModDetails.SaveModDetailsToManifest", "Path=" + sPath);
        }
        /// <summary>
        /// Reads a manifest under "&lt;folder&gt;\damodder" without filtering by UID, so if it
        /// holds several matching elements the last one read wins.
        /// </summary>
        private void ParseModDetailsFromManifest(string sPath)
        {
            DALog.TraceIn("DAModDetails.ParseModDetailsFromManifest", "Path=" + sPath);
            // Case is ignored, as in CleanManifestPath.
            if (!sPath.ToLower().EndsWith("damodder"))
            {
                sPath += "\\damodder";
            }

            // A missing manifest returns quietly and leaves every field as it was; HasError is not
            // set.
            if (!File.Exists(sPath + "\\Manifest.xml"))
            {
                DALog.TraceOut("DAModDetails.ParseModDetailsFromManifest", "Invalid path to  mod folder");
                return;
            }

            string fpath = sPath + "\\Manifest.xml";
            bool bVersionElement = false;

            XmlTextReader xmlread = new XmlTextReader(fpath);

            while (xmlread.Read())
            {
                switch (xmlread.NodeType)
                {
                    case XmlNodeType.Element:
                        // A separate if rather than part of the else chain below, so a Title
                        // element also runs through that chain, where none of the names match it.
                        if (xmlread.Name.Equals("Title"))
                        {
                            xmlread.MoveToFirstAttribute();
                            this.sName = xmlread.Value;
                        }
                        // Takes the first attribute of the root element as ModType; for manifests
                        // written by SaveModDetailsToManifest that is "CoreOverrideAddIn".
                        if (xmlread.Name.Equals("Manifest"))
                        {
                            xmlread.MoveToFirstAttribute();
                            this.sModType = xmlread.Value;
                        }
                        else if (xmlread.Name.Equals("Description"))
                        {
                            xmlread.MoveToFirstAttribute();
                            this.sDetails = xmlread.Value;
                        }
                        else if (xmlread.Name.Equals("URL"))
                        {
                            xmlread.MoveToFirstAttribute();
                            this.sURL = xmlread.Value;
                        }
                        else if (xmlread.Name.Equals("Publisher"))
                        {
                            xmlread.MoveToFirstAttribute();
                            this.sPublisher = xmlread.Value;
                        }
                        else if (xmlread.Name.Equals("Version"))
                            bVersionElement = true;
                        break;
                    case XmlNodeType.Text:
                        // With no UID scoping, every Version element's text is captured here.
                        if (bVersionElement)
                            this.sVersion = xmlread.Value;
                        break;
                    case XmlNodeType.CDATA:
                        break;
                    case XmlNodeType.EndElement:
                        if (xmlread.Name.Equals("Version"))
                            bVersionElement = false;
                        break;
                    case XmlNodeType.Attribute:
                        break;
                }
            }
            xmlread.Close();
            DALog.TraceOut("DAModDetails.ParseModDetailsFromManifest", "Path=" + sPath);
        }
        /// <summary>
        /// Normalises a user-chosen path to where a DAModder manifest lives: "C:\Mods\X" becomes
        /// "C:\Mods\X\damodder", while "...\Manifest.xml" or "...\damodder" (in any letter case)
        /// come back unchanged.
        /// </summary>
        public string CleanManifestPath(string sPath)
        {
            DALog.TraceIn("DAModDetails.CleanManifestPath", "Path=" + sPath);
            
            if (sPath.ToLower().EndsWith("manifest.xml"))
            {
                DALog.TraceOut("DAModDetails.CleanManifestPath", "Path=" + sPath);
                return(sPath);
            }
            else if (sPath.ToLower().EndsWith("damodder"))
            {
                DALog.TraceOut("DAModDetails.CleanManifestPath", "Path=" + sPath);
                return(sPath);
            }
            else
            {
                sPath += "\\damodder";
                DALog.TraceOut("DAModDetails.CleanManifestPath", "Path=" + sPath);
                return(sPath);
            }
        }
        /// <summary>
        /// Lists every folder below "&lt;ModPath&gt;\Contents", recursively, relative to Contents.
        /// </summary>
        private string[] GetModDirectories()
        {
            DALog.TraceIn("DAModDetails.GetModDirectories", "");
            
            string strModContentsPath = "";
            string strModManifestPath = "";

            // Each failure below returns a one-element array holding "" instead of an empty array,
            // so callers see Length 1 even when nothing was found.
            if (!Directory.Exists(sModPath))
            {
                DALog.TraceOut("DAModDetails.GetModDirectories", "Invalid mod path");
                string[] errReturn = new string[1];
                errReturn[0] = "";
                return(errReturn);
            }

            // A manifest must sit directly in ModPath for the Contents folder to be listed at all.
            strModManifestPath = sModPath + "\\Manifest.xml";
            strModContentsPath = sModPath + "\\Contents";
            if (!File.Exists(strModManifestPath))
            {
                DALog.TraceOut("DAModDetails.GetModDirectories", "No manifest found");
                string[] errReturn = new string[1];
                errReturn[0] = "";
                return(errReturn);
            }

            if (!Directory.Exists(strModContentsPath))
            {
                DALog.TraceOut("DAModDetails.GetModDirectories", "No contents directory");
                string[] errReturn = new string[1];
                errReturn[0] = "";
                return(errReturn);
            }

            // AllDirectories includes nested folders, so "Contents\a\b" gives both "\a" and
            // "\a\b".
            string[] fullpaths = Directory.GetDirectories(strModContentsPath, "*",
                SearchOption.AllDirectories);
            if (fullpaths.Length == 0)
            {
                DALog.TraceOut("DAModDetails.GetModDirectories", "No directories found");
                string[] errReturn = new string[1];
                errReturn[0] = "";
                return(errReturn);
            }

            string[] relpaths = new string[fullpaths.Length];
            for (int i = 0; i < fullpaths.Length; i++)
            {
                // Drops the mod's own Contents folder, so "C:\M\Contents\data\x" becomes "\data\x"
                // with its leading backslash kept.
                relpaths[i] = fullpaths[i].Remove(0, strModContentsPath.Length);
            }
            DALog.TraceOut("DAModDetails.GetModDirectories", "");
            return (relpaths);
        }
        /// <summary>
        /// Same checks and failure value as GetModDirectories, but it collects files at every depth
        /// instead of folders.
        /// </summary>
        private string[] GetModFiles()
        {
            DALog.TraceIn("DAModDetails.GetModFiles", "");
            
            string strModContentsPath = "";
            string strModManifestPath = "";

            if (!Directory.Exists(sModPath))
            {
                DALog.TraceOut("DAModDetails.GetModFiles", "Invalid mod path");
                string[] errReturn = new string[1];
                errReturn[0] = "";
                return errReturn;
            }

            strModManifestPath = sModPath + "\\Manifest.xml";
            strModContentsPath = sModPath + "\\Contents";
            if (!File.Exists(strModManifestPath))
            {
                DALog.TraceOut("DAModDetails.GetModFiles", "No manifest found");
                string[] errReturn = new string[1];
                errReturn[0] = "";
                return(errReturn);
            }

            if (!Directory.Exists(strModContentsPath))
            {
                DALog.TraceOut("DAModDetails.GetModFiles", "No contents directory found");
                string[] errReturn = new string[1];
                errReturn[0] = "";
                return(errReturn);
            }

            // Only files inside Contents are listed; Manifest.xml and anything else beside
            // Contents are left out.
            string[] fullpaths = Directory.GetFiles(strModContentsPath, "*",
                SearchOption.AllDirectories);
            if (fullpaths.Length == 0)
            {
                DALog.TraceOut("DAModDetails.GetModFiles", "No files found");
                string[] errReturn = new string[1];
                errReturn[0] = "";
                return(errReturn);
            }

            string[] relpaths = new string[fullpaths.Length];
            for (int i = 0; i < fullpaths.Length; i++)
            {
                // Keeps only the part after the mod's own Contents folder, so each entry starts with
                // a backslash and is relative to it.
                relpaths[i] = fullpaths[i].Remove(0, strModContentsPath.Length);
            }
            DALog.TraceOut("DAModDetails.GetModFiles", "");
            return (relpaths);
        }

        /// <summary>
        /// Resets the details for reuse; ModPath, ModDirectories and ModFiles keep their values, so
        /// a kept ModPath skips the path derivation in the next Load.
        /// </summary>
        public void Clear()
        {
            DALog.TraceIn("DAModDetails.Clear", "");
            this.sUID = "";
            this.sName = "";
            this.sPublisher = "";
            this.sVersion = "";
            this.sURL = "";
            this.sDetails = "";
            this.sModType = "";
            this.bError = false;
            this.sErrorString = "";
            this.bHasReadme = false;
            this.bHasChangelog = false;

            // Personal resolves to the user's Documents folder, which the Dragon Age and Settings
            // paths are built on.
            this.pathDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            this.pathDragonAge = this.pathDocuments + "\\Bioware\\Dragon Age";
            this.pathSettings = this.pathDragonAge + "\\Settings";
            
            // Builds a culture tag from the two-letter UI language: "en" gives "en-us", "cs" gives
            // "cs-cz", and any other language such as "de" repeats itself as "de-de".
            string sCu = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower();
            if (sCu == "en")
                this.sCulture = "en-us";
            else if (sCu == "cs")
                this.sCulture = "cs-cz";
            else
                this.sCulture = sCu + "-" + sCu;

            DALog.TraceOut("DAModDetails.Clear", "");
        }
        /// <summary>
        /// Returns the whole text of the first file anywhere under ModPath whose name contains
        /// "readme" in any letter case, or "" when there is none.
        /// </summary>
        public string GetReadmeContents()
        {
            DALog.TraceIn("DAModDetails.GetReadmeContents", "");
            string strRead = "";
            // Only an empty ModPath is flagged as an error; the file search below relies on
            // ModPath naming an existing folder.
            if (this.ModPath == "")
            {
                this.HasError = true;
                this.Error = "Can not display readme without a valid ModPath";
                DALog.TraceOut("DAModDetails.GetReadmeContents", this.Error);
                return "";
            }
                
            // When several files match, the one Directory.GetFiles lists first is read; GetFiles
            // does not promise any order.
            string[] readmes = Array.FindAll(Directory.GetFiles(this.ModPath, "*",
                SearchOption.AllDirectories), f => Path.GetFileName(f).ToLower().Contains("readme"));
            if (readmes.Length > 0)
            {

                // The file is decoded as UTF-8 whatever encoding it was saved in.
                FileStream fs = File.OpenRead(readmes[0]);
                byte[] buffer = new byte[1024];
                UTF8Encoding utf8 = new UTF8Encoding(true);
                int iRead;
                // Decodes in 1024-byte chunks; the decoder keeps a multi-byte UTF-8 character split
                // across a chunk boundary until its last byte is read.
                Decoder decoder = utf8.GetDecoder();
                while ((iRead = fs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    char[] chars = new char[decoder.GetCharCount(buffer, 0, iRead)];
                    decoder.GetChars(buffer, 0, iRead, chars, 0);
                    strRead += new string(chars);
                }
                fs.Close();
            }

            DALog.TraceOut("DAModDetails.GetReadmeContents", "");
            return strRead;
        }
        /// <summary>
        /// Same search and chunked UTF-8 read as GetReadmeContents, matching file names that
        /// contain "changelog".
        /// </summary>
        public string GetChangelogContents()
        {
            DALog.TraceIn("DAModDetails.GetChangelogContents", "");
            string strRead = "";
            if (this.ModPath == "")
            {
                this.HasError = true;
                this.Error = "Can not display changelog without a valid ModPath";
                DALog.TraceOut("DAModDetails.GetChangelogContents", this.Error);
                return "";
            }

            string[] changelogs = Array.FindAll(Directory.GetFiles(this.ModPath, "*",
                SearchOption.AllDirectories), f => Path.GetFileName(f).ToLower().Contains("changelog"));
            if (changelogs.Length > 0)
            {

                FileStream fs = File.OpenRead(changelogs[0]);
                byte[] buffer = new byte[1024];
                UTF8Encoding utf8 = new UTF8Encoding(true);
                int iRead;
                Decoder decoder = utf8.GetDecoder();
                while ((iRead = fs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    char[] chars = new char[decoder.GetCharCount(buffer, 0, iRead)];
                    decoder.GetChars(buffer, 0, iRead, chars, 0);
                    strRead += new string(chars);
                }
                fs.Close();
            }

            DALog.TraceOut("DAModDetails.GetChangelogContents", "");
            return strRead;
        }
		/// <summary>
		/// Fills this object from the source chosen by UID, then sets ModPath, the content lists
		/// and the readme and changelog flags in that order.
		/// </summary>
		public void Load()
		{
            DALog.TraceIn("DAModDetails.Load", "UID=" + this.UID + ", ModPath=" + this.ModPath);
            DAXMLParser p = new DAXMLParser();
            // An empty UID selects manifest mode, where ModPath may be either the mod folder or
            // the Manifest.xml file itself.
            if (this.UID == "")
            {
                if (this.ModPath == "")
                {
                    this.HasError = true;
                    this.Error = "ModPath must be specified to load from a Manifest file";
                    DALog.TraceOut("DAModDetails.Load", this.Error);
                    return;
                }

                DAUtility util = new DAUtility();
                if (util.GetFilename(this.ModPath).ToLower() == "manifest.xml")
                {
                    p.ReadModDetails(this.ModPath, this);
                }
                else
                {
                    p.ReadModDetails(this.ModPath + "\\Manifest.xml", this);
                }
                // Stops before listing contents when the manifest read left HasError set.
                if (this.bError)
                {
                    DALog.TraceOut("DAModDetails.Load", this.Error);
                    return;
                }
                // The directory and file lists are filled only in manifest mode; a UID lookup
                // leaves them as they were.
                this.sModDirectories = this.GetModDirectories();
                this.sModFiles = this.GetModFiles();
            }
            else
            {
                // A known ModType chooses one settings file; AddIns.xml is for "AddIn" and
                // DAModder.xml for "CoreOverrideAddIn".
                if (this.ModType == "AddIn")
                    p.ReadModDetails(this.pathSettings + "\\AddIns.xml", this);
                else if (this.ModType == "CoreOverrideAddIn")
                    p.ReadModDetails(this.pathSettings + "\\DAModder.xml", this);
                else
                {
                    // With an unknown type, AddIns.xml is tried first and Name decides the
                    // outcome: if Name is still "" after that read, DAModder.xml is read and the
                    // type becomes CoreOverrideAddIn. This relies on Name having been emptied
                    // beforehand, as Clear does.
                    this.ModType = "";
                    p.ReadModDetails(this.pathSettings + "\\AddIns.xml", this);
                    if (this.Name == "")
                    {
                        p.ReadModDetails(this.pathSettings + "\\DAModder.xml", this);
                        this.ModType = "CoreOverrideAddIn";
                    }
                    else
                        this.ModType = "AddIn";
                }
            }
            // Only a null ModPath is derived; for example type "AddIn" with UID "abc" gives
            // "<Documents>\Bioware\Dragon Age\AddIns\abc".
            if (this.sModPath == null)
            {
                if (this.sModType == "")
                {
                    DALog.TraceOut("DAModDetails.Load", "No ModType set");
                    return;
                }
                if (this.sModType == "AddIn")
                {
                    this.sModPath = this.pathDragonAge + "\\AddIns\\" + this.sUID;
                }
                else if (this.sModType == "CoreOverrideAddIn")
                {
                    this.sModPath = this.pathDragonAge + "\\packages\\core\\override\\" + this.sUID;
                }
                else
                {
                    DALog.TraceOut("DAModDetails.Load", "Unknown ModType");
                    return;
                }
            }

            // A missing folder ends Load quietly, without HasError, leaving the readme and
            // changelog flags as they were.
            if (!Directory.Exists(this.sModPath))
            {
                DALog.TraceOut("DAModDetails.Load", "ModPath does not exist");
                return;
            }
            // The flags are only ever set to true here; only Clear or the setters put them back to
            // false.
            string[] matches = Array.FindAll(Directory.GetFiles(this.sModPath, "*",
                SearchOption.AllDirectories), f => Path.GetFileName(f).ToLower().Contains("readme"));
            if(matches.Length>0)
                this.bHasReadme = true;

            matches = Array.FindAll(Directory.GetFiles(this.sModPath, "*",
                SearchOption.AllDirectories), f => Path.GetFileName(f).ToLower().Contains("changelog"));
            if(matches.Length>0)
                this.bHasChangelog = true;

            DALog.TraceOut("DAModDetails.Load", "UID=" + this.UID + ", ModPath=" + this.ModPath);
		}

		/// <summary>
		/// Sets the UID and reuses any ModPath already present, so a leftover non-null ModPath is
		/// used instead of one derived from the UID.
		/// </summary>
		public void Load(string sModUID)
		{
            DALog.TraceIn("DAModDetails.Load", sModUID);
            this.sUID = sModUID;
            this.Load();
            DALog.TraceOut("DAModDetails.Load", sModUID);
		}
        /// <summary>
        /// Clearing UID forces the manifest branch of Load, and CleanManifestPath means a plain mod
        /// folder is looked up under its "damodder" subfolder.
        /// </summary>
        public void LoadManifest(string sPath)
        {
            DALog.TraceIn("DAModDetails.LoadManifest", sPath);
            this.sModPath = this.CleanManifestPath(sPath);
            UID = "";
            this.Load();
            DALog.TraceOut("DAModDetails.LoadManifest", sPath);
        }
        public void SaveManifest(string sPath)
        {
            DALog.TraceIn("DAModDetails.SaveManifest", sPath);
            // SaveModDetailsToManifest writes nothing if this cleaned path is not an existing
            // folder, so for a plain folder the "damodder" subfolder must already exist.
            this.sModPath = this.CleanManifestPath(sPath);
            // Writes to the cleaned ModPath, where LoadManifest and GetUID look for it.
            this.SaveModDetailsToManifest(this.sModPath);
            DALog.TraceOut("DAModDetails.SaveManifest", sPath);
        }
        /// <summary>
        /// Returns the first attribute of the first AddInItem in
        /// "&lt;folder&gt;\damodder\Manifest.xml" and also stores it as this object's UID; returns
        /// "" when there is no manifest or no AddInItem.
        /// </summary>
        public string GetUID(string sPath)
        {
            DALog.TraceIn("DAModDetails.GetUID", sPath);
            if (!sPath.ToLower().EndsWith("damodder"))
            {
                sPath += "\\damodder";
            }

            if (!File.Exists(sPath + "\\Manifest.xml"))
            {
                DALog.TraceOut("DAModDetails.GetUID", "Invalid path to mod folder");
                return "";
            }

            string fpath = sPath + "\\Manifest.xml";

            XmlTextReader xmlread = new XmlTextReader(fpath);

            while (xmlread.Read())
            {
                // Only element nodes matter, and the first AddInItem seen ends the scan, so later
                // items are never read.
                if(xmlread.NodeType != XmlNodeType.Element)
                    continue;

                    switch(xmlread.Name)
                    {
                        case "AddInItem":
                            xmlread.MoveToFirstAttribute();
                            this.sUID = xmlread.Value;
                            // The reader is closed here too, because the early return skips the
                            // Close after the loop.
                            xmlread.Close();
                            DALog.TraceOut("DAModDetails.GetUID", this.sUID);
                            return this.sUID;               
                    }
            }
            xmlread.Close();
            DALog.TraceOut("DAModDetails.GetUID", "");
            return "";
        }

        public string UID
        {
            get { return this.sUID; }
            set { this.sUID = value; }
        }
        public string Name
        {
            get { return this.sName; }
            set { this.sName = value; }
        }
        public string Publisher
        {
            get { return this.sPublisher; }
            set { this.sPublisher = value; }
        }
        public string Version
        {
            get { return this.sVersion; }
            set { this.sVersion = value; }
        }
        public string URL
        {
            get { return this.sURL; }
            set { this.sURL = value; }
        }
        public string Description
        {
            get { return this.sDetails; }
            set { this.sDetails = value; }
        }
        /// <summary>
        /// Load checks for null and the readme and changelog readers check for "", so the two empty
        /// states lead to different paths.
        /// </summary>
        public string ModPath
        {
            get { return this.sModPath; }
            set { this.sModPath = value; }
        }
        public string ModType
        {
            get { return this.sModType; }
            set { this.sModType = value; }
        }
        /// <summary>
        /// Entries start with a backslash and are relative to Contents; a single "" entry means
        /// listing failed.
        /// </summary>
        public string[] ModDirectories
        {
            get { return this.sModDirectories; }
            set { this.sModDirectories = value; }
        }
        public string[] ModFiles
        {
            get { return this.sModFiles; }
            set { this.sModFiles = value; }
        }
        /// <summary>
        /// Set by the readers on failure and cleared only by Clear or this setter; callers should
        /// check it after Load or the content readers.
        /// </summary>
        public bool HasError
        {
            get { return this.bError; }
            set { this.bError = value; }
        }
        public string Error
        {
            get { return this.sErrorString; }
            set { this.sErrorString = value; }
        }
        /// <summary>
        /// Filled in by Clear from the current UI language; nothing else in this class reads it.
        /// </summary>
        public string Culture
        {
            get { return this.sCulture; }
            set { this.sCulture = value; }
        }
        /// <summary>
        /// Set by Load when a file whose name contains "readme" exists anywhere under ModPath.
        /// </summary>
        public bool HasReadme
        {
            get { return this.bHasReadme; }
            set { this.bHasReadme = value; }
        }
        public bool HasChangelog
        {
            get { return this.bHasChangelog; }
            set { this.bHasChangelog = value; }
        }
	}
}
