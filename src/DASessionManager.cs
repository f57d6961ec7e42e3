/*
 * Builds and restores zip backups of the Dragon Age user folder under Documents. CreateNewSession
 * collects file paths from the Characters, AddIns, packages and Settings folders into three
 * growable lists through AddSessionFile. PruneSessionFiles then nulls out the entries that the
 * chosen flags exclude. StageSession copies the remaining files into DAModder\temp, keeping their
 * relative paths, and FastZip packs that folder into DAModder\Backup\Backup.<name>. The lists, the
 * file count and the progress dialog are instance state shared by these steps, and the lists exist
 * only after Clear, so Clear and the flag setters come before CreateNewSession.
 */
namespace DAModder
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.IO;
	using ICSharpCode.SharpZipLib.Zip;
	
	//
	// The DASessionManager does appropriate file management for backup and
	// restore, and shows a progress dialog while a backup is being created.
	//
	
	//
	// The DASessionManager implements file management funcationalty for creating
	// & restoring DA:O user session backup files.  The only complication in 
	// backing up & restoring sessions are the saved game files; if a limited 
	// number of saved games are to be restored it must be accounted for during
	// backup.
	//

#region The DA Session Manager
	
	class DASessionManager
	{
		
		/// <summary>
		/// These select which list AddSessionFile appends to; its switch has cases for the first
		/// three only.
		/// </summary>
		private const int SESSIONDATA_GAMESETTINGS	= 1;
		private const int SESSIONDATA_SAVEDGAMES 	= 2;
		private const int SESSIONDATA_MODS		 	= 3;
		private const int SESSIONDATA_MODASSETS		= 4;
		
		/// <summary>
		/// Growth step for each path list. AddSessionFile enlarges a list by this many places once
		/// its free room drops below 5, 10 or 50 respectively.
		/// </summary>
		private const int iFiles_GameSettings_ChunkSize	= 20;
		private const int iFiles_SavedGames_ChunkSize	= 40;
		private const int iFiles_Mods_ChunkSize			= 200;
		
		
		// Session flags
		
		private bool bGameSettings;
		private	bool bSavedGames;
		private	bool bMods;
		private bool bModAssets;
		
		// Context-specific flags
		
		private int iGameLimit;
		
		/// <summary>
		/// CreateNewSession creates and shows this dialog, and StageSession and FileCompleted
		/// update it, so those two run only while a backup is being built.
		/// </summary>
		private CreateSessionProgress 	fProgressDialog;
		
		/// <summary>
		/// The flags choose what CreateNewSession reads: SavedGames reads Characters, Mods or
		/// ModAssets read AddIns and packages, and GameSettings reads four named files in Settings.
		/// </summary>
		public bool GameSettings 	{ get {return bGameSettings;} set {bGameSettings = value;} }
		public bool SavedGames		{ get {return bSavedGames;}  set {bSavedGames = value;} }
		public bool Mods 			{ get {return bMods;}        set {bMods = value;} }
		public bool ModAssets		{ get {return bModAssets;}   set {bModAssets = value;} }
		
		/// <summary>
		/// A negative value, which Clear sets to -1, means no limit. Otherwise PruneSessionFiles
		/// keeps, for each character, only the saves in its SavedGameLimit highest-numbered slots.
		/// </summary>
		public int SavedGameLimit	{ get {return iGameLimit;} set {iGameLimit = value;} }
		
		
		// These structures are needed for session file enumeration
		
		private bool bIncludeBioware;
		
		/// <summary>
		/// When false, PruneSessionFiles drops every file whose second path segment below the
		/// Dragon Age folder is one of the sBiowareUIDs names.
		/// </summary>
		public bool BiowareMods 	   { get {return bIncludeBioware;} set {bIncludeBioware = value;} }
		
		private string[] sBiowareUIDs;	// These are the mods deemed 'protected' and
										// ignored when pruning the session file list
		
		private string[] sFiles_GameSettings;	// Path lists - (original sizes)
		private string[] sFiles_SavedGames;		//
		private string[] sFiles_Mods;			//
		
		
		/// <summary>
		/// Each counts the places used in its list. Pruning never lowers these counts, because
		/// removed entries stay in place as null.
		/// </summary>
		private int	iFiles_GameSettings_Size;	// Count lists - current size
		private int	iFiles_SavedGames_Size;		//	
		private int	iFiles_Mods_Size;			//
		
		/// <summary>
		/// Files added minus files pruned. CreateNewSession doubles it for the progress maximum,
		/// because each file advances the bar once when staged and once when zipped.
		/// </summary>
		private	int	iTotalFileCount;

		/// <summary>
		/// Handles FastZip's CompletedFile event during the CreateZip call in CreateNewSession. It
		/// advances the bar by one and shows the text after "\temp" plus one separator character.
		/// Setting ContinueRunning lets the zip go on.
		/// </summary>
		public void FileCompleted(object sender, ICSharpCode.SharpZipLib.Core.ScanEventArgs args)
		{
			DALog.TraceIn("DASessionManager.FileCompleted", args.Name);
			
			fProgressDialog.ProgressLocal += 1;
			fProgressDialog.Status = "Compressing session archive | " + args.Name.Substring(args.Name.LastIndexOf("\\temp")+6);
			fProgressDialog.Refresh();
			args.ContinueRunning = true;
			
			DALog.TraceOut("DASessionManager.FileCompleted", args.Name);
		}
		
		#region Preparatory functions...
		
		/// <summary>
		/// Resets every flag, sets the game limit to -1 (no limit) and replaces the path lists with
		/// empty chunk-sized arrays. The UID table set here is the list of mod folder names treated
		/// as protected Bioware mods.
		/// </summary>
		public void Clear()
		{
			DALog.TraceIn("DASessionManager.Clear", "");
			
			bGameSettings = false;
			bSavedGames = false;
			bMods = false;
			bModAssets = false;
			bIncludeBioware = false;
			iGameLimit = -1;
			
			fProgressDialog = null;
			
			sBiowareUIDs = new string[] {
				"dao_prc_promo_c2",
				"dao_prc_promo_lks",
				"dao_prc_promo_hod",
				"dao_prc_promo_war",
				"dao_prc_promo_me",
				"dao_prc_promo_emb",
				"dao_prc_cp_2",
				"dao_prc_nrx_1",
				"dao_prc_promo_vgl",
				"dao_prc_promo_wkd",
				"dao_prc_promo_1",
				"dao_prc_promo_2",
				"dao_prc_promo_3",
				"dao_prc_promo_4",
				"dao_prc_promo_5",
				"dao_prc_promo_edg",
				"dao_prc_promo_lnp"
			};
			
			sFiles_GameSettings 	= new string[iFiles_GameSettings_ChunkSize];
			sFiles_SavedGames 		= new string[iFiles_SavedGames_ChunkSize];
			sFiles_Mods 			= new string[iFiles_Mods_ChunkSize];
			
			iFiles_GameSettings_Size	= 0;
			iFiles_SavedGames_Size 		= 0;
			iFiles_Mods_Size			= 0;
			
			iTotalFileCount = 0;
			
			DALog.TraceOut("DASessionManager.Clear", "");
		}
		
		/// <summary>
		/// Returns the text after the last backslash or slash, or the whole string when there is none.
		/// </summary>
		private	string BaseFilename(string sPath)
		{
			DALog.TraceIn("DASessionManager.BaseFilename", sPath);
			
			string sBaseFilename = sPath.Substring(sPath.LastIndexOfAny(new char[] {'\\', '/'})+1);
			
			DALog.TraceOut("DASessionManager.BaseFilename", sBaseFilename);
			return sBaseFilename;
		}
		
		/// <summary>
		/// Keeps the trailing backslash or slash. "C:\a\b\c.txt" gives "C:\a\b\".
		/// </summary>
		private string FullPath(string sPath)
		{
			DALog.TraceIn("DASessionManager.FullPath", sPath);
			
			// When there is no separator, LastIndexOfAny gives -1, so the result is the empty
			// string.
			string sFullPath = sPath.Substring(0, sPath.LastIndexOfAny(new char[] {'\\', '/'})+1);
			
			DALog.TraceOut("DASessionManager.FullPath", sFullPath);
			return sFullPath;
		}
		
		/// <summary>
		/// Returns the name of the folder that directly holds the file. It keeps the directory
		/// part, drops its trailing backslash, then keeps what follows the previous backslash.
		/// Example: "C:\a\b\c.txt" gives "C:\a\b\", then "C:\a\b", then "b". Only backslashes are
		/// searched here.
		/// </summary>
		private string FilePath(string sPath)
		{
			DALog.TraceIn("DASessionManager.FilePath", sPath);
			
			string sFilePath=FullPath(sPath);
			
			string tmp = sFilePath.Remove(sFilePath.LastIndexOf("\\"));
			
			sFilePath = tmp.Substring(tmp.LastIndexOf("\\")+1);
			
			DALog.TraceOut("DASessionManager.FilePath", sFilePath);
			return sFilePath;
		}
		
		private	string DragonAgePath(string sPath, int iDepth, bool bRemainder)
		{
			DALog.TraceIn("DASessionManager.DragonAgePath", "Path=" + sPath + ", Depth=" + iDepth + ", Remainder=" + bRemainder);
			
			if(sPath == null)
			{
				DALog.TraceOut("DASessionManager.DragonAgePath", "");
				return null;
			}
			else
			{
				string sDragonAgePath	= "";
				string sBasePath 		= System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
				sBasePath += @"\Bioware\Dragon Age\";
				
				
				if(bRemainder) // Just remove the base path and return the rest in all cases...
				{
					sDragonAgePath 			= sPath.Substring(sBasePath.Length);
				}
				else
				{
					string tmpPath			= sPath.Substring(sBasePath.Length);
					string[] sDelimiters	= {"\\", "/"};
					string[] tmpDAPath 		= tmpPath.Split(sDelimiters, StringSplitOptions.RemoveEmptyEntries);
					int iParseDepth			= tmpDAPath.Length;
				
					// A depth past the last segment leaves the empty string, which matches none of
					// the folder names that PruneSessionFiles tests.
					if(iDepth < iParseDepth) sDragonAgePath = tmpDAPath[iDepth];
				}
				
				DALog.TraceOut("DASessionManager.DragonAgePath", sDragonAgePath);
				return sDragonAgePath;
			
			}
		}
		
		/// <summary>
		/// Works in place on the lists. A removed entry is set to null and iTotalFileCount drops by
		/// one, and StageSession skips null entries. An entry already nulled gives a null segment,
		/// which matches none of the later tests, so no file is counted off twice.
		/// </summary>
		private	void PruneSessionFiles()
		{
			DALog.TraceIn("DASessionManager.PruneSessionFiles","");
			
			// If we're cheap about mods, remove every file that fits the description
			// of a bioware-issued core or module (we don't need that crap).  Additionally,
			// the DAOriginsLauncher packages folder need not be there.
			
			if(bMods || bModAssets) // "External" Mods (or, at minimum, mod generated files)
			{	
				if(!bMods)	// Cheat, Cheat, Cheat - Remove core, modules, and all bioware-issued mods
				{			// *** This removes even the core ASI files ***
							
					for(int i = 0; i < iFiles_Mods_Size; i++)
					{
						string sPart=DragonAgePath(sFiles_Mods[i], 2, false);	// Get part of path that tells which "package" its from
						string sPart2=DragonAgePath(sFiles_Mods[i], 0, false);	// Bioware mods are in the DAOriginsLauncher "packages"
						
						if(sPart == "core" || sPart == "module" || sPart2 == "packages")
						{
							sFiles_Mods[i] = null;
							iTotalFileCount--;
						}
						
					}
				}
				
				
				// The second segment is the folder directly under AddIns or packages. Contains
				// here is the LINQ extension on the array.
				if(!bIncludeBioware)	// Remove special bioware mods, identified by their UID
				{
								
					for(int i = 0; i < iFiles_Mods_Size; i++)
					{
						string sPart=DragonAgePath(sFiles_Mods[i], 1, false);	// Get part of path that tells UID of the mod
						
						if(sBiowareUIDs.Contains(sPart)) {
							sFiles_Mods[i] = null;
							iTotalFileCount--;
						}
					}
				}
				
				
				
				// This branch is reached only with bMods set, because the outer test needs one of
				// the two flags.
				if(!bModAssets)	// Remove the mods' asset files
				{
					
					for(int i = 0; i < iFiles_Mods_Size; i++)
					{
						string sPart2=DragonAgePath(sFiles_Mods[i], 2, false);	// Get part of path that is equal to the name of the 'assets' folder
						
						if(sPart2 == "assets")
						{
							sFiles_Mods[i] = null;
							iTotalFileCount--;
						}
					}
				}
				
			}
			
			
			// If we have Saved Games and a limit is set, remove those games that weren't selected
			
			if(bSavedGames && iGameLimit > -1)
			{
				// Runs in two passes. The first records every character's slot numbers so that
				// GetSlotPosition can rank them. The second drops the files whose slot ranks at or
				// beyond the limit.
				CharacterManager cMgr = new CharacterManager();
				
				int iSlot = 0;
				
				// Stops at the first null. In this pass that null marks the end of the used
				// places, because nothing has been pruned from this list yet.
				foreach(string sPath in sFiles_SavedGames)
				{
					if(sPath == null) break;
					
					// The fourth segment is the save folder, and a path too shallow for it gives
					// "" and is kept. Example: "Slot_12" splits on the underscore into "Slot" and
					// "12", giving slot 12.
					string sSlot = DragonAgePath(sPath, 3, false);
					
					if(sSlot.Contains("Slot_"))
					{
						string[] sDelimiters = {"_"};
						string[] sSlotData	 = sSlot.Split(sDelimiters, StringSplitOptions.None);
						
						if(sSlotData.Length == 2) iSlot = Convert.ToInt32(sSlotData[1]);
						
						
						// 1 is the index of the character name when parsing the save game directory
						
						string sName = DragonAgePath(sPath, 1, false);
						
						cMgr.AddSaveSlot(sName, iSlot);
					}
				}
				
				iSlot=0;
				
				for(int i=0; i<iFiles_SavedGames_Size; i++)
				{
					string sPath = sFiles_SavedGames[i];
					
					if(sPath == null) break;
					
					string sSlot = DragonAgePath(sPath, 3, false);
					
					if(sSlot.Contains("Slot_"))
					{
						string[] sDelimiters = {"_"};
						string[] sSlotData	 = sSlot.Split(sDelimiters, StringSplitOptions.None);
						
						// In this pass, a folder name that does not split into exactly two parts
						// resets the slot to 0.
						if(sSlotData.Length == 2) iSlot = Convert.ToInt32(sSlotData[1]);
						else iSlot = 0;
						
						string sName = DragonAgePath(sPath, 1, false);
						
						// Positions count from the highest slot. With slots 3, 7 and 12 and a
						// limit of 2, slots 12 and 7 sit at 0 and 1, so the files of slot 3
						// (position 2) are removed. A limit of 0 removes every slot folder, and an
						// unknown character gives -1 and is kept.
						if(cMgr.GetSlotPosition(sName, iSlot) >= iGameLimit)
						{
							sFiles_SavedGames[i]=null;
							iTotalFileCount--;
						}
					}
				}
			}
			
			DALog.TraceOut("DASessionManager.PruneSessionFiles","");
			
		}
		
		/// <summary>
		/// Appends a path to the list that iSessionData selects and counts it in iTotalFileCount;
		/// files named Thumbs.db are skipped. Each list grows before it fills, so the write at the
		/// current size fits. Example: the settings list starts with 20 places; with 16 used the
		/// free room is 4, under 5, so it grows to 40.
		/// </summary>
		private	void AddSessionFile(string sPath, int iSessionData)
		{
			DALog.TraceIn("DASessionManager.AddSessionFile", sPath);
			
			if(BaseFilename(sPath) == "Thumbs.db")
			{
				
				DALog.TraceOut("DASessionManager.AddSessionFile", "Skipping Thumbs.db");
			}
			else
			{
			
				switch(iSessionData)
				{
				
				case SESSIONDATA_GAMESETTINGS:
				
					if(sFiles_GameSettings.Length - iFiles_GameSettings_Size < 5)
					{
						Array.Resize<string>(ref sFiles_GameSettings, sFiles_GameSettings.Length + iFiles_GameSettings_ChunkSize);
					}
					
					sFiles_GameSettings[iFiles_GameSettings_Size] = sPath;
				
					iFiles_GameSettings_Size++;
					iTotalFileCount++;
				
					break;
				
				case SESSIONDATA_SAVEDGAMES:
					
					if(sFiles_SavedGames.Length - iFiles_SavedGames_Size < 10)
					{
						Array.Resize<string>(ref sFiles_SavedGames, sFiles_SavedGames.Length + iFiles_SavedGames_ChunkSize);
					}
					
					sFiles_SavedGames[iFiles_SavedGames_Size] = sPath;
					
					iFiles_SavedGames_Size++;
					iTotalFileCount++;
					
					break;
				
				case SESSIONDATA_MODS:
				
					if(sFiles_Mods.Length - iFiles_Mods_Size < 50)
					{
						Array.Resize<string>(ref sFiles_Mods, sFiles_Mods.Length + iFiles_Mods_ChunkSize);
					}
					
					sFiles_Mods[iFiles_Mods_Size] = sPath;
					
					iFiles_Mods_Size++;
					iTotalFileCount++;
					
					break;
				}
				
				DALog.TraceOut("DASessionManager.AddSessionFile", sPath);
			}
		}
		#endregion
		
		/// <summary>
		/// Deletes and recreates sPath, then copies each non-null entry of the three lists into it
		/// under its path relative to the Dragon Age folder. Parent folders are created as needed,
		/// so the zip mirrors that folder's layout. Each copy overwrites any existing file and adds
		/// one to the bar.
		/// </summary>
		private	void StageSession(string sPath)
		{
			DALog.TraceIn("DASessionManager.StageSession", sPath);
			
			if(Directory.Exists(sPath)) Directory.Delete(sPath, true);
			Directory.CreateDirectory(sPath);
			
			foreach(string sFile in sFiles_GameSettings)
			{
				if(sFile!=null)
				{
					
					// FullPath keeps the trailing separator, so the relative directory ends in one
					// and the folder created here is the file's parent.
					string tmp = DragonAgePath(FullPath(sFile), 0, true);
		
					if(!Directory.Exists(sPath + @"\" + tmp))
						Directory.CreateDirectory(sPath + @"\" + tmp);
			
					File.Copy(sFile, sPath + @"\" + DragonAgePath(sFile, 0, true), true);
					fProgressDialog.ProgressLocal += 1;
					fProgressDialog.Refresh();
				}
			}
			foreach(string sFile in sFiles_SavedGames)
			{
				if(sFile!=null)
				{
					
					fProgressDialog.Status = "Building session manifest | Saved Games | " + DragonAgePath(sFile, 0, true);
					string tmp = DragonAgePath(FullPath(sFile), 0, true);
		
					if(!Directory.Exists(sPath + @"\" + tmp))
						Directory.CreateDirectory(sPath + @"\" + tmp);
			
					File.Copy(  sFile, sPath + @"\" + DragonAgePath(sFile, 0, true), true);
					fProgressDialog.ProgressLocal += 1;
					fProgressDialog.Refresh();
				}
			}
			foreach(string sFile in sFiles_Mods)
			{
				if(sFile!=null)
				{
					
					fProgressDialog.Status = "Building session manifest | Installed Mods | " + DragonAgePath(sFile, 0, true);
					string tmp = DragonAgePath(FullPath(sFile), 0, true);
		
					if(!Directory.Exists(sPath + @"\" + tmp))
						Directory.CreateDirectory(sPath + @"\" + tmp);
			
					File.Copy(  sFile, sPath + @"\" + DragonAgePath(sFile, 0, true), true);
					fProgressDialog.ProgressLocal += 1;
					fProgressDialog.Refresh();
				}
			}
			
			DALog.TraceOut("DASessionManager.StageSession", sPath);
		}
		
		/// <summary>
		/// Runs the whole backup in order: enumeration, pruning, staging, zipping, then removing
		/// the temp folder and closing the dialog. sName becomes the archive's extension, giving
		/// DAModder\Backup\Backup.&lt;sName&gt;. Whenever it returns, it returns true.
		/// </summary>
		public bool CreateNewSession(string sName)
		{
			DALog.TraceIn("DASessionManager.CreateNewSession", sName);
			
			string sBasePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			
			fProgressDialog = new CreateSessionProgress();
			fProgressDialog.Show();
			fProgressDialog.Status = "Preparing session manifest";
			fProgressDialog.Refresh();
			
			string sPath = "";

					
			// Games
			
			if(this.bSavedGames)
			{
				sPath = sBasePath + @"\Bioware\Dragon Age\Characters";
				
				fProgressDialog.Status = "Preparing session manifest | Saved Games";
				fProgressDialog.Refresh();
				
				// Every file under Characters is listed regardless of the limit; PruneSessionFiles
				// applies the limit later.
				string[] sCharFiles = Directory.GetFiles(sPath, "*", SearchOption.AllDirectories);
				
				foreach (string sFilename in sCharFiles)
				{
					AddSessionFile(sFilename, SESSIONDATA_SAVEDGAMES);
					fProgressDialog.Status = "Preparing session manifest | Saved Games | " + DragonAgePath(sFilename, 0, true);
					fProgressDialog.Refresh();
				}

			}
			
			// Game Mods
			
			if(this.bMods | this.bModAssets)
			{
				// AddIns and packages both feed the mods list, and either flag brings them in;
				// PruneSessionFiles then strips what the flags exclude. A folder that does not
				// exist contributes no files.
				sPath = sBasePath + @"\Bioware\Dragon Age\AddIns";
				
				fProgressDialog.Status = "Preparing session manifest | Installed Mods";
				fProgressDialog.Refresh();
				
				string[] sAddInFiles = Directory.Exists(sPath) ? Directory.GetFiles(sPath, "*", System.IO.SearchOption.AllDirectories) : new string[0];
				
				foreach (string sFilename in sAddInFiles)
				{
					AddSessionFile(sFilename, SESSIONDATA_MODS);
					fProgressDialog.Status = "Preparing session manifest | Installed Mods | " + DragonAgePath(sFilename, 0, true);
					fProgressDialog.Refresh();
				}
				
				// Packages

				sPath = sBasePath + @"\Bioware\Dragon Age\packages";
							
				sAddInFiles = Directory.Exists(sPath) ? Directory.GetFiles(sPath, "*", System.IO.SearchOption.AllDirectories) : new string[0];
				
				foreach (string sFilename in sAddInFiles)
				{
					AddSessionFile(sFilename, SESSIONDATA_MODS);
					fProgressDialog.Status = "Preparing session manifest | Installed Mods | " + DragonAgePath(sFilename, 0, true);
					fProgressDialog.Refresh();
				}
			}
			
			// Game Settings
			
			if(bGameSettings)
			{
				// Only these four named files are taken from Settings, each one only if it exists.
				sPath = sBasePath + @"\Bioware\Dragon Age\Settings";
				
				if (File.Exists(sPath + @"\AddIns.xml"))
				{
					AddSessionFile(sPath + @"\AddIns.xml", SESSIONDATA_GAMESETTINGS);
				}
				
				if (File.Exists(sPath + @"\DAModder.xml"))
				{
					AddSessionFile(sPath  + @"\DAModder.xml", SESSIONDATA_GAMESETTINGS);
				}
				
				if (File.Exists(sPath + @"\Offers.xml"))
				{
					AddSessionFile(sPath  + @"\Offers.xml", SESSIONDATA_GAMESETTINGS);
				}

				if (File.Exists(sPath + @"\DragonAge.ini"))
				{
					AddSessionFile(sPath  + @"\DragonAge.ini", SESSIONDATA_GAMESETTINGS);
				}
			}

			DALog.Note("Finished adding session files");
			
			PruneSessionFiles();
			
			DALog.Note("Finished pruning session files");
			
			// Set after pruning, so the maximum counts only the files that will actually be copied
			// and zipped.
			fProgressDialog.ProgressLocalMax = iTotalFileCount * 2;
			

			// StageSession deletes and recreates this temp folder, and it is deleted again right
			// after zipping.
			StageSession(sBasePath + "\\DAModder\\temp");
			
			fProgressDialog.Status = "Compressing session archive | ";
			fProgressDialog.Refresh();
			
			ICSharpCode.SharpZipLib.Zip.FastZipEvents bgEvent = new ICSharpCode.SharpZipLib.Zip.FastZipEvents();
			bgEvent.CompletedFile+=new ICSharpCode.SharpZipLib.Core.CompletedFileHandler(FileCompleted);
			
			ICSharpCode.SharpZipLib.Zip.FastZip fz = new ICSharpCode.SharpZipLib.Zip.FastZip(bgEvent); 

			if (!Directory.Exists(sBasePath + "\\DAModder\\Backup"))
				Directory.CreateDirectory(sBasePath + "\\DAModder\\Backup");
			
			// Zips the staged folder recursively. FileCompleted fires for each file and fills the
			// second half of the bar.
			fz.CreateZip(sBasePath + "\\DAModder\\Backup\\Backup." + sName, sBasePath + "\\DAModder\\temp", true, "");
			Directory.Delete(sBasePath + "\\DAModder\\temp", true);
			fProgressDialog.Close();
			
			DALog.TraceOut("DASessionManager.CreateNewSession", sName);
			return true;
		}
		
		/// <summary>
		/// Keeps a rotation of five automatic backups, Backup.1 to Backup.5. It uses the lowest
		/// number that has no file. When all five exist, it deletes the one with the oldest
		/// last-write time and reuses its number. Example: with 1 to 5 present and 3 written
		/// earliest, Backup.3 is deleted and rebuilt.
		/// </summary>
		public bool CreateNewAutoSession()
		{
			DALog.TraceIn("DASessionManager.CreateNewAutoSession","");

			string sBasePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			
			int iSessionNumber = 1;
			
			if (!Directory.Exists(sBasePath + "\\DAModder\\Backup"))
				Directory.CreateDirectory(sBasePath + "\\DAModder\\Backup");
			
			for (; iSessionNumber < 6; ) {
				if (!File.Exists(sBasePath + @"\DAModder\Backup\Backup." + iSessionNumber)) {
					break;
				}
				
				iSessionNumber++;
			}
			
			if (iSessionNumber < 6)
				CreateNewSession(Convert.ToString(iSessionNumber));
			else
			{
				// Starting from the current time, any file written earlier becomes a candidate; if
				// none is earlier, number 1 is reused.
				DateTime dtOldest = System.DateTime.Now;

				int		iOldest = 1;

				for(int i=1; i < 6;i++)
				{
					DateTime dtWritten = System.IO.File.GetLastWriteTime(sBasePath + @"\DAModder\Backup\Backup." + i);
					if(System.DateTime.Compare(dtWritten, dtOldest) < 0)
					{
							iOldest=i;
							dtOldest = dtWritten;
					}
				}
				
				System.IO.File.Delete(sBasePath + @"\DAModder\Backup\Backup." + iOldest);
				CreateNewSession(Convert.ToString(iOldest));	
			}
			
			DALog.TraceOut("DASessionManager.CreateNewAutoSession","");
			return true;
		}
		#region Session Restore & Deletion
		
		/// <summary>
		/// sName here is the full archive file name, such as Backup.2, not the suffix that
		/// CreateNewSession takes. If that archive does not exist, nothing happens. Otherwise every
		/// entry is unpacked into the Dragon Age folder, overwriting existing files, and e receives
		/// FastZip's progress events.
		/// </summary>
		public void RestoreSession(string sName, ICSharpCode.SharpZipLib.Zip.FastZipEvents e)
		{
			DALog.TraceIn("DASessionManager.RestoreSession", sName);
			
			string sBasePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			String sFilename = sBasePath + "\\DAModder\\Backup\\" + sName;
			if (File.Exists(sFilename))
			{
				extractFile(sFilename, sBasePath + @"\Bioware\Dragon Age", e);
			}
			
			DALog.TraceOut("DASessionManager.RestoreSession", sName);
		}
		
		/// <summary>
		/// sName is the full file name under DAModder\Backup, as in RestoreSession; a name with no
		/// file does nothing.
		/// </summary>
		public void DeleteSession(string sName)
		{
			DALog.TraceIn("DASessionManager.DeleteSession", sName);
			
			string sBasePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			String sFilename = sBasePath + "\\DAModder\\Backup\\" + sName;
			if (File.Exists(sFilename))
			{
				File.Delete(sFilename);
			}
			
			DALog.TraceOut("DASessionManager.DeleteSession", sName);
		}
		
		/// <summary>
		/// With Overwrite.Always and no confirm delegate, existing files are replaced without
		/// asking. The final true restores the stored timestamps.
		/// </summary>
		public void extractFile(string sFile, string sToPath, ICSharpCode.SharpZipLib.Zip.FastZipEvents e)
		{
			DALog.TraceIn("DASessionManager.extractFile", "File=" + sFile + ", Path=" + sToPath);
			
			ICSharpCode.SharpZipLib.Zip.FastZip fz = new ICSharpCode.SharpZipLib.Zip.FastZip(e);
			fz.ExtractZip(sFile, sToPath, FastZip.Overwrite.Always, null, "", "", true);
			
			DALog.TraceOut("DASessionManager.extractFile", "File=" + sFile + ", Path=" + sToPath);
		}
		
		/// <summary>
		/// Recursively zips sFromPath into sFile, reporting progress through e.
		/// </summary>
		public void compressFiles(string sFromPath, string sFile, ICSharpCode.SharpZipLib.Zip.FastZipEvents e)
		{
			ICSharpCode.SharpZipLib.Zip.FastZip fz = new ICSharpCode.SharpZipLib.Zip.FastZip(e);
			fz.CreateZip(sFile, sFromPath, true, "");
		}
		#endregion
		
		//
		// In profiles with a limited number of saved games the session manager keeps
		// track of each character's highest-numbered save slots...
		//
		
		private class CharacterManager {
			
			/// <summary>
			/// Holds one character name and its zero-filled table of up to 50 slot numbers.
			/// </summary>
			struct Character
			{
				public string Name;
				public int[] SaveSlots;
			}
				
			/// <summary>
			/// Starts as 100 unused entries with empty names; AddCharacter fills the first empty
			/// one.
			/// </summary>
			private Character[] aCharacters;
			public CharacterManager()
			{
				DALog.TraceIn("DASessionManager.CharacterManager.CharacterManager","");
				aCharacters = new Character[100];
			
				for(int i = 0; i < aCharacters.Length; i++)
				{
					aCharacters[i].Name = "";
					aCharacters[i].SaveSlots = new int[50];
				}
				DALog.TraceOut("DASessionManager.CharacterManager.CharacterManager","");
			}
		
			/// <summary>
			/// Does nothing if the name is already listed; otherwise it takes the first entry with
			/// an empty name.
			/// </summary>
			public void AddCharacter(string sName)
			{
				DALog.TraceIn("DASessionManager.CharacterManager.AddCharacter", sName);
			
				bool bFound = false;
				int  iF		= -1;
			
				// First, determin if its already in the saved game catalog or not
			
				for(int j = 0; j < aCharacters.Length; j++)
				{
				
					if(aCharacters[j].Name == sName)
					{
						bFound = true;
						iF = j;
					}
				}
			
				if(bFound)
				{
					DALog.TraceOut("DASessionManager.CharacterManager.AddCharacter", sName);
					return;
				}
			
				for(int i = 0; i < 100; i++)
				{
					if(aCharacters[i].Name == "")
					{
						aCharacters[i].Name = sName;
						DALog.TraceOut("DASessionManager.CharacterManager.AddCharacter", sName);
						return;
					}
				}
			
				// All entries are taken, so the table grows by one for the new name.
				Array.Resize(ref aCharacters, aCharacters.Length + 1);
				aCharacters[aCharacters.Length - 1].Name = sName;
				aCharacters[aCharacters.Length - 1].SaveSlots = new int[50];
				DALog.TraceOut("DASessionManager.CharacterManager.AddCharacter", sName);
			}
		
			/// <summary>
			/// Records a slot number, adding the character first if needed and then calling itself
			/// once. It relies on the table being ascending, which holds until GetSlotPosition
			/// reverses it. SaveSlots[0] is the smallest value, so a new slot replaces it only when
			/// larger and the table is resorted, which keeps the 50 highest. A slot equal to a
			/// stored value, including 0 while unused places remain, is ignored.
			/// </summary>
			public void AddSaveSlot(string sName, int iSlot)
			{
				DALog.TraceIn("DASessionManager.CharacterManager.AddSaveSlot", "Name=" + sName + ", Slot=" + iSlot);
			
				bool bFound = false;
				int  iF		= -1;
			
				// First, determin if its already in the saved game catalog or not
			
				for(int j = 0; j < aCharacters.Length; j++)
				{
				
					if(aCharacters[j].Name == sName)
					{
						bFound = true;
						iF = j;
					}
				}
			
				if(bFound)
				{
					for(int k = 0; k < 50; k++)
					{
						if(aCharacters[iF].SaveSlots[k] == iSlot)
						{
							DALog.TraceOut("DASessionManager.CharacterManager.AddSaveSlot", "Name=" + sName + ", Slot=" + iSlot);
							return;
						}
					}
				
					// Example: the table is all zeros, so slot 7 replaces [0] and sorting moves it
					// to the end; slot 3 then replaces a 0, leaving ..., 0, 3, 7.
					if(aCharacters[iF].SaveSlots[0] < iSlot)
					{
						aCharacters[iF].SaveSlots[0] = iSlot;
						Array.Sort(aCharacters[iF].SaveSlots);
					}
				
				}
				else
				{
					AddCharacter(sName);
					AddSaveSlot(sName, iSlot);
				}
			
				DALog.TraceOut("DASessionManager.CharacterManager.AddSaveSlot", "Name=" + sName + ", Slot=" + iSlot);		
			}
		
			/// <summary>
			/// Sorts the slots descending in place, so the result is the rank from the highest
			/// slot: 0 is the highest. An unknown name gives -1; a slot that was not kept ranks
			/// below the 50 kept ones and gives 50.
			/// </summary>
			public int GetSlotPosition(string sName, int iSlot)
			{
				DALog.TraceOut("DASessionManager.CharacterManager.GetPosition","");
				int iPos = 50;
			
				bool bFound = false;
				int  iF		= -1;

				// Determine if its already in the saved game catalog or not
			
				for(int j = 0; j < aCharacters.Length; j++)
				{
					if(aCharacters[j].Name == sName)
					{
						bFound = true;
						iF = j;
						break;
					}
				}
			
				// Its in there...
			
				if(bFound)
				{
					// Sorting and then reversing gives descending order on every call, so repeated
					// calls agree, and the unused zeros move to the end.
					Array.Sort(aCharacters[iF].SaveSlots);
					Array.Reverse(aCharacters[iF].SaveSlots);
				
					for(int k = 0; k < 50; k++)
					{
						if(aCharacters[iF].SaveSlots[k] == iSlot)
						{
							DALog.TraceOut("DASessionManager.CharacterManager.GetPosition", k.ToString());
							return k;
						}
					}
				}
				else
				{
					DALog.TraceOut("DASessionManager.CharacterManager.GetPosition", "No character found");
					return -1;
				}
			
				DALog.TraceOut("DASessionManager.CharacterManager.GetPosition", iPos.ToString());
				return iPos;
			}
		}
	}
	
#endregion
}
