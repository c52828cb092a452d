/*
 * Turns the service's command line into an options object, then builds the in-memory list of flow
 * profiles from profile XML files. FromCommandLine parses the arguments, configures log4net when a
 * log file is given, and stores the paths and switches. LoadProfile loads the per-user override
 * settings, then reads profiles from a /profile file, a /dir folder, or the shared, personal and
 * custom folders, passing each folder file through ProcessSingleProfile with a scope. SortProfiles
 * orders the list, validates it and links flows, and AddOrUpdateCmdFlow loads one more file later.
 * These calls share Profiles, OverrideSettings and two one-shot flags, and only LoadProfile
 * creates the Profiles list the others read and add to.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Obnevio.Connector.Utils;
using Obnevio.Connector.Models;
using System.Runtime.Remoting;
using System.IO;
using System.Globalization;
using Obnevio.Connector.Service.Works;
using log4net;
using log4net.Config;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Defines how the service handles each command line option.
    /// </summary>
    public class MonitorServiceOptions
    {
        /// <summary>
        /// Shared by every instance; load failures of override settings and profiles are logged
        /// here.
        /// </summary>
        private static readonly LogWrapper _log = LogWrapper.GetLogger("Svc.MonitorServiceOptions");

        /// <summary>
        /// True if this flow runs with /novalidate on the command line.
        /// </summary>
        public bool DisableValidate { get; private set; }

        /// <summary>
        /// True if this flow runs with /nohook on the command line.
        /// </summary>
        public bool DisableHook { get; private set; }

        /// <summary>
        /// True if LFC runs with /console on the command line.
        /// </summary>
        public bool HideUI { get; private set; }

        /// <summary>
        /// True if main window does not display when startup, only the notification tray icon does.
        /// </summary>
        public bool SuppressMainWindowOnStartup { get; private set; }

        /// <summary>
        /// Built from the /c value by LocalizationUtil.GetCultureInfoFromString, which also decides
        /// the result when /c is absent.
        /// </summary>
        public CultureInfo Culture { get; private set; }

        /// <summary>
        /// A list of all profiles this flow has - including invalid ones.
        /// </summary>
        public List<LFCProfile> Profiles { get; private set; }

        /// <summary>
        /// The override settings from command line.
        /// </summary>
        public LFCProfileOverride OverrideSettings { get; set; }

    
        /// <summary>
        /// Makes LoadOverrideSetting one-shot: once set, later calls keep the current
        /// OverrideSettings, even one assigned through the public setter.
        /// </summary>
        private bool _overrideSettingLoaded = false;

        /// <summary>
        /// Location of the profiles installed by the system administrator
        /// </summary>
        public string AllUsersProfileDirectory { get; private set; }

        /// <summary>
        /// The location of the user profiles that are installed by the current user
        /// </summary>
        public string PersonalProfileDirectory { get; private set; }

        /// <summary>
        /// The location of the user profiles that are from a custom location that are installed by the current user
        /// </summary>
        public List<CustomProfileLocation> CustomProfileDirectories { get; private set; }

        /// <summary>
        /// Take a screenshot in step validation
        /// </summary>
        public string ScreenshotDirectory { get; private set; }

        /// <summary>
        /// /OCRParameter
        /// </summary>
        public string OcrParameterFile { get; private set; }

        /// <summary>
        /// Load an external profile from command line instead of personal/system location
        /// </summary>
        private string _profilePath;

        /// <summary>
        /// Profile directory passed with /dir on the command line
        /// </summary>
        private string _externalProfileDirectory;

        /// <summary>
        /// /RPP
        /// </summary>
        public string RunProfileFromPath { get; private set; }

        /// <summary>
        /// /RPI
        /// </summary>
        public string RunProfileFromId { get; private set; }

        /// <summary>
        /// /RPN
        /// </summary>
        public string RunProfileFromName { get; private set; }

        /// <summary>
        /// /TV
        /// Tokens that passed in from command line
        /// </summary>
        public Dictionary<string, LFCExternalToken> InputTokens { get; private set; }

        /// <summary>
        /// /TFF
        /// File that describe tokens used in command line parameter
        /// </summary>
        public string ExternalTokenFile { get; private set; }

        /// <summary>
        /// /ImportFile
        /// File that will be imported using Import Files from Folder flow
        /// </summary>
        public List<string> ImportSourceFiles { get; private set; }

        /// <summary>
        /// Loads the current user's override file once per instance. A missing file, or one that
        /// cannot be deserialized, gives an empty LFCProfileOverride, so after the first call
        /// OverrideSettings holds an object. A file that fails to load is also deleted.
        /// </summary>
        public void LoadOverrideSetting()
        {
            if (_overrideSettingLoaded)
                return;

            string overrideSettingFilePath = IOUtil.GetCurrentUserOverrideFile();
            if (File.Exists(overrideSettingFilePath))
            {
                try
                {
                    OverrideSettings = (LFCProfileOverride)LFCSerializer.Deserialize(overrideSettingFilePath, typeof(LFCProfileOverride));
                }
                catch (Exception ex)
                {
                    _log.Error("Error occured when loading override settings.", ex);
                    // Delete the override setting file
                    try
                    {
                        // The delete has its own try, so a failed delete is only logged and still
                        // reaches the empty fallback below.
                        File.Delete(overrideSettingFilePath);
                        _log.DebugFormat("Override setting file '{0}' deleted.", overrideSettingFilePath);
                    }
                    catch (Exception ex2)
                    {
                        _log.Error(String.Format("Cannot delete override setting file '{0}'.", overrideSettingFilePath), ex2);
                    }
                    OverrideSettings = new LFCProfileOverride();
                }
            }
            else
            {
                OverrideSettings = new LFCProfileOverride();

            }
            // Set on every path, including the fallbacks, so a broken file is handled only once.
            _overrideSettingLoaded = true;
        }

        /// <summary>
        /// Rebuilds Profiles from scratch. An existing /profile file wins, then an existing /dir
        /// folder. Otherwise the shared folder, the personal folder and the custom locations are
        /// merged in that order. Only this last path clears the sorted flag and prunes override
        /// entries.
        /// </summary>
        public void LoadProfile()
        {
            // Must come first because MergeProfiles looks up per-flow window offsets in
            // OverrideSettings for shared and custom scopes.
            LoadOverrideSetting();
            // A /profile file or a /dir folder reads no custom folders; the list is then empty.
            CustomProfileDirectories = new List<CustomProfileLocation>();

            // command line
            if (!String.IsNullOrEmpty(this._profilePath) && File.Exists(this._profilePath))
            {
                // None of ProcessSingleProfile's steps run for the /profile file: no verification,
                // scope, path, hotkey or override. The call is outside any try, so a bad file
                // raises to the caller. A /profile path that does not exist falls through to the
                // folder branch.
                LFCProfile tempProfile = (LFCProfile)LFCSerializer.Deserialize(this._profilePath, typeof(LFCProfile));
                Profiles = new List<LFCProfile>();
                Profiles.Add(ProfileConverter.ConvertProfile(tempProfile));
            }
            else
            {
                Profiles = new List<LFCProfile>();

                // individual external profile directory
                if (!String.IsNullOrEmpty(_externalProfileDirectory) && Directory.Exists(_externalProfileDirectory))
                {
                    // The /dir folder is reported as the shared folder but merged with Unknown
                    // scope, so hotkeys, window offset overrides and flow switches are not
                    // applied. The personal and custom folders are not read: the personal folder
                    // stays unset and the custom list empty.
                    AllUsersProfileDirectory = _externalProfileDirectory;
                    MergeProfiles(_externalProfileDirectory, LFCAppScope.Unknown);
                    // Returning here skips the sorted-flag reset and the override pruning that end
                    // the default branch.
                    return;

                }

                // AllUsers location
                string allUsersDir = Path.Combine(IOUtil.GetAllUsersAppDataFolder(), "Profiles");
                // Both default folders are created when absent, so the directory properties below
                // point at folders that exist.
                if (!Directory.Exists(allUsersDir))
                    Directory.CreateDirectory(allUsersDir);

                string personalDir = Path.Combine(IOUtil.GetPersonalAppDataFolder(), "Profiles");
                if (!Directory.Exists(personalDir))
                    Directory.CreateDirectory(personalDir);

              
                // Merge order is the initial order of Profiles: shared, then personal, then each
                // custom location in list order.
                AllUsersProfileDirectory = allUsersDir;
                MergeProfiles(allUsersDir, LFCAppScope.AllUsers);

                PersonalProfileDirectory = personalDir;
                MergeProfiles(personalDir, LFCAppScope.Personal);

                // Each custom location's Path is merged with Custom scope; MergeProfiles skips one
                // that is empty or missing.
                CustomProfileDirectories = ProfileUtil.LoadCustomProfileSettings();
                foreach (CustomProfileLocation path in CustomProfileDirectories)
                {
                    MergeProfiles(path.Path, LFCAppScope.Custom);
                }

                // Clearing the flag makes the next SortProfiles call re-sort, validate and relink
                // the freshly loaded list.
                this._profileSorted = false;
                // Pruning runs after every folder is merged, so an override survives if any loaded
                // profile, shared, personal or custom, still has that flow id.
                CleanupOverrideSetting();
            }

        }

        /// <summary>
        /// One-shot guard for SortProfiles; only the default branch of LoadProfile clears it.
        /// </summary>
        private bool _profileSorted = false;

        /// <summary>
        /// Orders Profiles by the name of the first flow of the first app def, breaking ties by
        /// that app def's name. It then validates the list and links flows through CleanupProfiles.
        /// A null or empty list returns before the flag is set, so a later call still sorts.
        /// </summary>
        public void SortProfiles()
        {
            if (_profileSorted)
                return;

            if (Profiles == null)
                return;
            if (Profiles.Count == 0)
                return;
            Profiles.Sort(
                    delegate(LFCProfile r1, LFCProfile r2)
                    {
                        // A profile lacking a first app def or a first flow is placed before one
                        // that has both.
                        if (r1 == null || r1.ApplicationDefs == null || r1.ApplicationDefs.Count == 0 || r1.ApplicationDefs[0].Flows == null || r1.ApplicationDefs[0].Flows.Count == 0)
                            return -1;
                        else if (r2 == null || r2.ApplicationDefs == null || r2.ApplicationDefs.Count == 0 || r2.ApplicationDefs[0].Flows == null || r2.ApplicationDefs[0].Flows.Count == 0)
                            return 1;
                        else
                        {
                            // String.Compare without options uses the current culture. Example:
                            // first flows "Billing" and "Archive" put Archive first; two profiles
                            // whose flows are both "Export" are ordered by app def name.
                            int ret = String.Compare(r1.ApplicationDefs[0].Flows[0].Name, r2.ApplicationDefs[0].Flows[0].Name);
                            if (ret != 0)
                                return ret;
                            else
                                return String.Compare(r1.ApplicationDefs[0].Name, r2.ApplicationDefs[0].Name);
                        }
                    }
                );

            // Validation and linking run on the sorted list. When two profiles share a flow id,
            // the one sorted first stays Valid and the later one becomes DuplicateFlowId.
            CleanupProfiles();

            _profileSorted = true;
        }

        /// <summary>
        /// Callers treat a null result as no override for that flow.
        /// </summary>
        private LFCProfileOverrideSettingDef GetOverrideSetting(string flowId)
        {
            LFCProfileOverrideSettingDef def = OverrideSettings.GetById(flowId);

            return def;
        }

        /// <summary>
        /// remove override setting of profile that no longer exist
        /// </summary>
        private void CleanupOverrideSetting()
        {
            // With no override settings there is nothing to prune; with no profile list, every
            // entry is dropped by replacing the whole object.
            if (OverrideSettings == null)
                return;
            if (Profiles == null)
            {
                OverrideSettings = new LFCProfileOverride();
                return;
            }

            // Ids are collected first and removed after the loop, so IdDefs is not changed while
            // it is being enumerated.
            List<string> idsToRemove = new List<string>();
            foreach (LFCProfileOverrideSettingDef osDef in OverrideSettings.IdDefs)
            {
                bool flowExist = false;
                foreach (LFCProfile prf in Profiles)
                {
                    foreach (LFCAppDef appDef in prf.ApplicationDefs)
                    {
                        {
                            // An entry is kept only if its FlowId equals the Id of some app def's
                            // first flow; app defs without flows never match. Example: entries "A"
                            // and "B" with only flow "A" loaded leave "A".
                            if (appDef.Flows.Count > 0 && osDef.FlowId == appDef.Flows[0].Id)
                                flowExist = true;
                        }
                    }

                }
                if (!flowExist)
                    idsToRemove.Add(osDef.FlowId);
            }

            foreach (string flowId in idsToRemove)
                OverrideSettings.RemoveById(flowId);


        }

        /// <summary>
        /// Take a directory and merge profiles found in it.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="scope"></param>
        private void MergeProfiles(string directory, LFCAppScope scope)
        {
            // A missing or empty folder adds nothing. A failure from EnumerateFiles is logged and
            // skips only this folder, so the others in LoadProfile still load.
            if (String.IsNullOrEmpty(directory) || !Directory.Exists(directory))
                return;

            IEnumerable<String> files = null;

            // Only .xml files directly in the folder are read; subfolders are not searched.
            string pattern = "*.xml";
            try
            {
                files = Directory.EnumerateFiles(directory, pattern);
            }
            catch (Exception ex)
            {
                _log.Error("fail to enumerate profiles", ex);
                return;
            }

            foreach (string pf in files)
            {
                ProcessSingleProfile(pf, scope);
            }
        }

        /// <summary>
        /// Loads one file, stamps each app def with the scope, the file path and a name taken from
        /// the file name, adds the result to Profiles and returns it. A file that fails
        /// verification is still added, with every app def marked InvalidProfile. A file that
        /// throws anywhere becomes a one-app placeholder marked InvalidXML. If Deserialize returns
        /// null, nothing is added and null is returned. Example: "Profiles\Invoice.xml" gives app
        /// defs named "Invoice".
        /// </summary>
        private LFCProfile ProcessSingleProfile(string pf, LFCAppScope scope)
        {

            string profileFlowName = Path.GetFileNameWithoutExtension(pf);
            LFCProfile profile = null;

            try
            {
                ICollection<string> verificationResult = null;
                // With /novalidate the result stays null, so the file takes the valid branch
                // whatever its content.
                if (!DisableValidate)
                    verificationResult = XMLUtil.ProfileVerification(pf);
                Object object2 = LFCSerializer.Deserialize(pf, typeof(LFCProfile));
                if (object2 != null)
                {
                    LFCProfile newProfile = ProfileConverter.ConvertProfile((LFCProfile)object2);

                    // Any verification message marks every app def invalid, but they are still
                    // filled in and added to Profiles.
                    if (verificationResult != null && verificationResult.Count > 0)
                    {
                        if (newProfile.ApplicationDefs.Count > 0)
                        {
                            foreach (LFCAppDef appDef in newProfile.ApplicationDefs)
                            {
                                appDef.Valid = LFCAppStatus.InvalidProfile;

                                appDef.Scope = scope;
                                appDef.Path = pf;

                                    if (appDef.Flows.Count > 0)
                                    {
                                        appDef.Name = profileFlowName;
                                        // The offset read from the file is saved before an
                                        // override replaces WindowOffset below; the valid branch
                                        // does the same.
                                        appDef.OriginalWinOffset = appDef.WindowOffset;
                                        appDef.Flows[0].Version = newProfile.SchemaVersion;

                                        // Hotkeys, window offset overrides and flow switches are
                                        // applied only for AllUsers and Custom scopes. Personal,
                                        // Unknown and Command profiles keep the values from the
                                        // file.
                                        if (scope == LFCAppScope.AllUsers || scope == LFCAppScope.Custom)
                                        {
                                            LFCHotkey hotkey = KeyboardUtil.ReadHotkey(appDef.Flows[0].Id);
                                            if (hotkey != null)
                                            {
                                                appDef.Flows[0].Hotkey = hotkey;
                                            }
                                            LFCProfileOverrideSettingDef os = GetOverrideSetting(appDef.Flows[0].Id);
                                            if (os != null)
                                            {
                                                appDef.WindowOffset = os.WindowOffset;
                                            }

                                            LFCFlowSwitch fs = FlowSwitchUtil.Read(appDef.Flows[0].Id);
                                            if (fs != null)
                                            {
                                                // Disabled belongs to the whole profile, so with
                                                // several app defs the last one that has a switch
                                                // decides it.
                                                newProfile.Disabled = !fs.On;
                                            }

                                        }
                                    }
                                    else
                                    {
                                        appDef.Name = profileFlowName;
                                    }


                            }
                            // The sort runs before the profile is added, so UpdateInitialFlowInfo
                            // later chains flows in this sorted order.
                            newProfile.ApplicationDefs.Sort();
                            Profiles.Add(newProfile);

                            profile = newProfile;
                        }
                        else
                        {
                            // A profile that failed verification and has no app defs is replaced
                            // by a placeholder with one empty flow, so its file name and path
                            // still appear in Profiles.
                            LFCAppDef invalidAppDef = new LFCAppDef();
                            invalidAppDef.Name = profileFlowName;
                            invalidAppDef.Scope = scope;
                            invalidAppDef.Path = pf;
                            invalidAppDef.Valid = LFCAppStatus.InvalidProfile;
                            invalidAppDef.Flows.Add(new LFCFlowDef());

                            LFCProfile invalidProfile = new LFCProfile();
                            invalidProfile.ApplicationDefs.Add(invalidAppDef);
                            Profiles.Add(invalidProfile);

                            profile = invalidProfile;
                        }
                    
                    }
                    else
                    {
                        // Same stamping as the branch above, except that Valid is left as loaded.
                        foreach (LFCAppDef appDef in newProfile.ApplicationDefs)
                        {
                            appDef.Scope = scope;
                            appDef.Path = pf;

                                if (appDef.Flows.Count > 0)
                                {
                                    appDef.Flows[0].Version = newProfile.SchemaVersion;
                                    appDef.Name = profileFlowName;
                                    appDef.OriginalWinOffset = appDef.WindowOffset;

                                    if (scope == LFCAppScope.AllUsers || scope == LFCAppScope.Custom)
                                    {
                                        LFCHotkey hotkey = KeyboardUtil.ReadHotkey(appDef.Flows[0].Id);
                                        if (hotkey != null)
                                        {
                                            appDef.Flows[0].Hotkey = hotkey;
                                        }

                                        LFCProfileOverrideSettingDef os = GetOverrideSetting(appDef.Flows[0].Id);
                                        if (os != null)
                                        {
                                            appDef.WindowOffset = os.WindowOffset;
                                        }

                                        LFCFlowSwitch fs = FlowSwitchUtil.Read(appDef.Flows[0].Id);
                                        if (fs != null)
                                        {
                                            newProfile.Disabled = !fs.On;
                                        }
                                    }
                                }


                        }
                        newProfile.ApplicationDefs.Sort();
                        Profiles.Add(newProfile);

                        profile = newProfile;
                    }

                  
                }
                return profile;
            }
            catch (Exception x)
            {
                // Covers failures in verification, deserialization and conversion alike. Adding
                // the placeholder here gives a non-null result for every file that throws.
                _log.Error(String.Format("Cannot load profile '{0}'.", profileFlowName), x);
                LFCAppDef invalidAppDef = new LFCAppDef();
                invalidAppDef.Name = profileFlowName;
                invalidAppDef.Scope = scope;
                invalidAppDef.Path = pf;
                invalidAppDef.Valid = LFCAppStatus.InvalidXML;
                invalidAppDef.Flows.Add(new LFCFlowDef());

                LFCProfile invalidProfile = new LFCProfile();
                invalidProfile.ApplicationDefs.Add(invalidAppDef);
                Profiles.Add(invalidProfile);
                return invalidProfile;
            }

        }

      
        // Load command line profile
        public LFCProfile AddOrUpdateCmdFlow(string filePath, LFCProfile cmdProfile)
        {
            // Removes the previously loaded command-line profile, if one is passed, so reloading
            // the same file does not leave two copies. It then loads the file with Command scope,
            // validates the whole list and links only the new profile's flows.
            if (cmdProfile != null)
            {
                Profiles.Remove(cmdProfile);
            }
          // The new profile is appended to the end of Profiles and gets no hotkey, override or
          // switch handling. In ValidateProfiles, an earlier Valid profile with the same flow id
          // keeps it, and this one becomes DuplicateFlowId.
          LFCProfile newPrf =  ProcessSingleProfile(filePath, LFCAppScope.Command);

            ValidateProfiles();

            // because this function only add or update single flow from command
            // and the UpdateInitialFlowInfo is a 'global' function, so call it
            // with argument
            UpdateInitialFlowInfo(newPrf);
            
            return newPrf;
        }

        /// <summary>
        /// Go through the profiles, validate them and link the flows of each profile.
        /// </summary>
        private void CleanupProfiles()
        {
            // Validation comes first because UpdateInitialFlowInfo reads Flows[0] of every Valid
            // app def. ValidateProfiles is what marks a profile holding an app def without flows
            // as invalid.
            ValidateProfiles();

            if (Profiles == null)
                return;

            if (Profiles.Count == 0)
                return;

            foreach (LFCProfile p in Profiles)
            {
                UpdateInitialFlowInfo(p);
            }

        }
        /// <summary>
        /// Links the Valid app defs of one profile in list order, setting each first flow's NextId
        /// to the Id of the next valid first flow. It also copies process name, URL, window title
        /// and window class from the app def onto its first flow. Example: A, B (invalid) and C
        /// give A.NextId = C's Id, and C's NextId is left as it was.
        /// </summary>
        private void UpdateInitialFlowInfo(LFCProfile p)
        {
            LFCFlowDef lastFlow = null;

            foreach (LFCAppDef currAppDef in p.ApplicationDefs)
            {
                if (currAppDef.Valid != LFCAppStatus.Valid)
                    continue;

                LFCFlowDef flow = currAppDef.Flows[0];

                if (lastFlow != null)
                {
                    lastFlow.NextId = flow.Id;
                }

                lastFlow = flow;

                flow.ProcessName = currAppDef.ProcessName;
                flow.Url = currAppDef.URL;

                flow.WindowTitle = currAppDef.WindowTitle;
                flow.WindowClass = currAppDef.WindowClass;
            }
        }

        /// <summary>
        /// Checks if profile/app/flow is valid.
        /// </summary>
        private void ValidateProfiles()
        {
            if (Profiles == null)
                return;
            if (Profiles.Count == 0)
                return;

            // Flow ids seen so far across all profiles; the first Valid app def to claim an id
            // keeps it.
            Dictionary<string, LFCAppDef> flowIds = new Dictionary<string, LFCAppDef>();
            foreach (LFCProfile p in Profiles)
            {
                LFCAppStatus profileStatus = LFCAppStatus.Valid;
                // Status is kept per profile. One app def with no flow, an empty flow id or a
                // repeated id makes the whole profile non-Valid, and the last problem found is the
                // status given to all of its app defs.
                foreach (LFCAppDef appDef in p.ApplicationDefs)
                {
                    // App defs already marked invalid during loading are skipped, so their flow
                    // ids are never registered and cannot make another profile a duplicate.
                    if (appDef.Valid != LFCAppStatus.Valid)
                        continue;

                    if (appDef.Flows.Count == 0)
                    {
                        profileStatus = LFCAppStatus.InvalidProfile;
                        continue;
                    }
                    LFCFlowDef flow = appDef.Flows[0];
                    if (String.IsNullOrEmpty(flow.Id))
                        profileStatus = LFCAppStatus.InvalidProfile;
                    else
                    {
                        // Whichever file was created first, the app def met later in list order is
                        // the one marked DuplicateFlowId.
                        if (flowIds.ContainsKey(flow.Id)) // resolve conflicts
                        {
                            if (File.GetCreationTimeUtc(appDef.Path) < File.GetCreationTimeUtc(flowIds[flow.Id].Path))
                            {
                                profileStatus = LFCAppStatus.DuplicateFlowId;
                            }
                            else
                                profileStatus = LFCAppStatus.DuplicateFlowId;
                        }
                        else
                            flowIds.Add(flow.Id, appDef);
                    }
                }
                if (profileStatus != LFCAppStatus.Valid)
                {
                    foreach (LFCAppDef appDef in p.ApplicationDefs)
                    {
                        // This marking lasts: later ValidateProfiles calls skip these app defs.
                        appDef.Valid = profileStatus;
                    }
                }

            }
        }

        /// <summary>
        /// Each value option reads the next argument and is ignored when it is the last one. The
        /// loop does not skip that value, so the value is also tested as an option on the next
        /// pass. A repeated option keeps its last value, except /importfile, which collects each
        /// value. The four flag options are checked outside the guard, so they also work as the
        /// final argument. /rpp, /rpi, /rpn, the token options and /importfile accept only the /
        /// prefix.
        /// </summary>
        public static MonitorServiceOptions FromCommandLine(String[] args)
        {
            String profileNameStr = null;
            String logFileStr = null;
            String cultureStr = null;
            String dir = null;
            String screenshotstr = null;
            String ocrstr = null;
            Boolean nohook = false;
            Boolean hideui = false;
            Boolean novalidate = false;
            Boolean suppressConfig = false;

            String runProfilePath = null;
            String runProfileId = null;
            String runProfileName = null;

            Dictionary<string, LFCExternalToken> inputTokens = new Dictionary<string, LFCExternalToken>();
            String tokenFileName = null;  // file defines tokens used in /TV parameter, act like a definition file for those tokens

            List<string> importFiles = new List<string>();   // file to be imported through Import Files from Folder flow

            // /tn selects the current token, creating it on first use. /tv appends a value to it,
            // while /tp and /tt keep only the first pattern and type. Example: "/tn Id /tv 1 /tv 2
            // /tp p /tp q" yields token Id with values 1 and 2 and pattern p. /tv, /tp or /tt are
            // ignored before any /tn or after a /tn with an empty name.
            string curTokenName = "";

            // The loop evaluates the parameters which are passed to the service and
            // sets the variables accordingly
            for (int i = 0; i < args.Length; i++)
            {
                // Only the compared option name is lowered; values come from args unchanged, so
                // paths and token values keep their case.
                string currArg = args[i].ToLowerInvariant();

                if (i != args.Length - 1)
                {                  
                    if (currArg == "-profile" || currArg == "/profile")
                    {
                        profileNameStr = args[i + 1];
                    }
                    else if (currArg == "-log" || currArg == "/log")
                    {
                        logFileStr = args[i + 1];
                    }
                    else if (currArg == "-c" || currArg == "/c")
                    {
                        cultureStr = args[i + 1];
                    }
                    else if (currArg == "-dir" || currArg == "/dir")
                    {
                        dir = args[i + 1];
                    }
                    else if (currArg == "-screenshots" || currArg == "/screenshots")
                    {
                        screenshotstr = args[i + 1];
                    }
                    else if (currArg == "-ocrparameter" || currArg == "/ocrparameter")
                    {
                        ocrstr = args[i + 1];
                    }
                    else if (currArg == "/rpp")
                    {
                        runProfilePath = args[i + 1];
                    }
                    else if (currArg == "/rpi")
                    {
                        runProfileId = args[i + 1];
                    }
                    else if (currArg == "/rpn")
                    {
                        runProfileName = args[i + 1];
                    }

                    else if (currArg == "/tn")
                    {
                        curTokenName = args[i + 1];
                        if (!String.IsNullOrEmpty(curTokenName))
                        {
                            if (!inputTokens.ContainsKey(curTokenName))
                            {
                                inputTokens.Add(curTokenName, new LFCExternalToken() { TokenName = curTokenName });
                            }
                        }
                    }
                    else if (currArg == "/tv")
                    {
                        if (!String.IsNullOrEmpty(curTokenName))
                        {
                            inputTokens[curTokenName].TokenValue.Add(args[i + 1]);
                        }
                    }
                    else if (currArg == "/tff")
                    {
                        tokenFileName = args[i + 1];
                    }
                    else if (currArg == "/tp")
                    {
                        if (!String.IsNullOrEmpty(curTokenName) && String.IsNullOrEmpty(inputTokens[curTokenName].Pattern))
                        {
                            inputTokens[curTokenName].Pattern = args[i + 1];
                        }
                    }
                    else if (currArg == "/tt")
                    {
                        if (!String.IsNullOrEmpty(curTokenName) && String.IsNullOrEmpty(inputTokens[curTokenName].Type))
                        {
                            inputTokens[curTokenName].Type = args[i + 1];
                        }
                    }
                    else if (currArg == "/importfile")
                    {
                        importFiles.Add(args[i + 1]);
                    }
                   
                }
                
            
                if (currArg == "-console" || currArg == "/console")
                    hideui = true;
                if (currArg == "-nohook" || currArg == "/nohook")
                    nohook = true;
                if (currArg == "-novalidate" || currArg == "/novalidate")
                    novalidate = true;
                if (currArg == "-suppressconfig" || currArg == "/suppressconfig")
                    suppressConfig = true;

            }


            //sets configuration for logging
            if (!String.IsNullOrEmpty(logFileStr) && System.IO.File.Exists(logFileStr))
            {
                // log4net is configured from the /log file before the options object exists; a
                // missing file leaves log4net's configuration untouched.
                XmlConfigurator.Configure(new System.IO.FileInfo(logFileStr));
            }


            // The two private profile sources go into fields that LoadProfile reads later. Options
            // not given are stored as null.
            MonitorServiceOptions opt = new MonitorServiceOptions();

            opt._externalProfileDirectory = dir;
            opt._profilePath = profileNameStr;
            opt.Culture = LocalizationUtil.GetCultureInfoFromString(cultureStr);
            opt.DisableHook = nohook;
            opt.HideUI = hideui;
            opt.DisableValidate = novalidate;
            opt.SuppressMainWindowOnStartup = suppressConfig;


            opt.ScreenshotDirectory = screenshotstr;
            opt.OcrParameterFile = ocrstr;

            opt.RunProfileFromPath = runProfilePath;
            opt.RunProfileFromId = runProfileId;
            opt.RunProfileFromName = runProfileName;

            opt.InputTokens = inputTokens;
            opt.ExternalTokenFile = tokenFileName;
            opt.ImportSourceFiles = importFiles;


            return opt;
        }




    }




}
