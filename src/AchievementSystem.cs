/*
 * Keeps the game's achievements and the named variables their requirements test, and persists both
 * to a per-user progress file. LoadAchievements builds every Achievement from the packed
 * definitions and overlays the saved unlocks and variables. SetVariable stores a value and re-runs
 * the requirements indexed under that name. Dirty flags, set by variable changes and by
 * Achievement.Unlock, decide whether SaveIfDirty writes the file. As a Synchronizable registered
 * with the Synchronizer, it serializes its state with AsDictionary and folds in remote state with
 * Merge.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Achievements;
using UnityEngine;

using Operator = Achievements.Operator;
using MergeOperator = Achievements.MergeOperator;

public class AchievementSystem : MonoSingleton<AchievementSystem>, Synchronizable
{
    #region State

    /// <summary>
    /// Current values, boxed as object. Loaded and newly merged numbers are narrowed to int or
    /// float by ConvertVariable, which GetVariable's direct cast relies on.
    /// </summary>
    private Dictionary<string, object> variables = new Dictionary<string, object>();

    /// <summary>
    /// Names that AsDictionary writes out. A variable that is set but not listed here lives in
    /// memory only.
    /// </summary>
    private List<string> persistentVariables = new List<string>();

    private Dictionary<string, Achievements.Achievement> achievements = new Dictionary<string, Achievements.Achievement>();

    /// <summary>
    /// Per-variable rule that Merge applies when both sides hold the variable.
    /// </summary>
    private Dictionary<string, MergeOperator> variableMergeOperators = new Dictionary<string, MergeOperator>();

    /// <summary>
    /// Requirements indexed by the variable name they read. LoadAchievements fills this so
    /// SetVariable checks only the affected ones.
    /// </summary>
    private Dictionary<string, List<Requirement>> variableRequirements = new Dictionary<string, List<Requirement>>();

    /// <summary>
    /// Ids unlocked in merged data but not defined locally. They are kept so AsDictionary writes
    /// them back and they survive a save.
    /// </summary>
    private HashSet<string> unlockedUnknownAchievements = new HashSet<string>();
    internal string pathAchievementDataStore;

    #endregion

    #region Interface

    public string pathProgressDirectory { get; private set; }
    public string pathProgressFile { get; private set; }
    public int AchievementPoints { get; private set; }
    public bool isDirty
    {
        get
        {
            return areVariablesDirty || areUnlocksDirty;
        }
    }
    public bool areVariablesDirty { get; private set; }

    // Variable internal setter because it does not share state with himself nicely. Atm Achievement.Unlock 
    // sets this bool to true under certain circumstances which in turn invalidates this variable
    public bool areUnlocksDirty { get; internal set; }

    public Action<Achievement> achievementUnlocked;

    #endregion

    #region Initialization

    /// <summary>
    /// The progress path must be set before LoadAchievements, which reads it. The file name follows
    /// useRawUserFiles: plain JSON versus an encrypted .msm2.
    /// </summary>
    protected override void Init()
    {
        pathAchievementDataStore = Paths.AppContentDataPath;
        pathProgressDirectory = Path.Combine(Paths.DocumentsPath, "Progress");
        if (DebugSettings.instance.useRawUserFiles)
        {
            pathProgressFile = Path.Combine(pathProgressDirectory, "achievements.json");
        }
        else
        {
            pathProgressFile = Path.Combine(pathProgressDirectory, "achievements.msm2");
        }
        LoadAchievements();
        MonoSingleton<ExternalAchievementService>.EnsureExistance();
        DontDestroyOnLoad(this);
        // Registration here is undone in OnDestroy, and only when a Synchronizer still exists.
        MonoSingleton<Synchronizer>.instance.AddSynchronizeable(this);
    }

    protected override void OnDestroy()
    {
        if (MonoSingleton<Synchronizer>.hasInstance)
        {
            MonoSingleton<Synchronizer>.instance.RemoveSynchronizeable(this);
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Adding is idempotent and only the first call marks variables dirty, but the merge operator
    /// is overwritten on every call.
    /// </summary>
    public void MarkVariableAsPersisting(string variable, MergeOperator mergeOperator)
    {
        if(!persistentVariables.Contains(variable)) {
            persistentVariables.Add(variable);
            areVariablesDirty = true;
        }
        variableMergeOperators[variable] = mergeOperator;
    }

    /// <summary>
    /// Stores the value and marks variables dirty only for persistent names. It then calls Check in
    /// Notification mode on each requirement reading this name, in the order they were loaded.
    /// </summary>
    public void SetVariable<T>(string variable, T value) where T : IComparable<T>
    {
        variables[variable] = value;
        if (persistentVariables.Contains(variable))
        {
            areVariablesDirty = true;
        }
        if (variableRequirements.ContainsKey(variable))
        {
            var reqs = variableRequirements[variable];
            for (int i = 0; i < reqs.Count; i++)
            {
                reqs[i].Check(DisplayMode.Notification);
            }
        }
    }

    /// <summary>
    /// Missing names return defaultValue. A present value is first unboxed directly.
    /// </summary>
    public T GetVariable<T>(string variable, T defaultValue = default(T)) where T : System.IComparable<T>
    {
        object obj = null;

        if (variables.TryGetValue(variable, out obj))
        {
            try
            {
                return (T)obj;
            }
            catch
            {
                Debug.LogError("type missmatch, using slow but working code for variable: " + variable);
                Type t = typeof(T);
                switch (Type.GetTypeCode(t))
                {
                    case TypeCode.String:
                        return (T)(object)(string)MutableDictionary.Wrapper_DoNotUseDirectly.CreateWrapperFromObject(obj);
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                        return (T)(object)(int)MutableDictionary.Wrapper_DoNotUseDirectly.CreateWrapperFromObject(obj);
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                        return (T)(object)(long)MutableDictionary.Wrapper_DoNotUseDirectly.CreateWrapperFromObject(obj);
                    case TypeCode.Boolean:
                        return (T)(object)(bool)MutableDictionary.Wrapper_DoNotUseDirectly.CreateWrapperFromObject(obj);
                    case TypeCode.Single:
                        return (T)(object)(float)MutableDictionary.Wrapper_DoNotUseDirectly.CreateWrapperFromObject(obj);
                    case TypeCode.Double:
                        return (T)(object)(double)MutableDictionary.Wrapper_DoNotUseDirectly.CreateWrapperFromObject(obj);
                    default:
                        throw new Exception("type (" + t + ") not recognized");
                }
            }
        }

        return defaultValue;
    }

    public bool HasVariable(string variable)
    {
        return variables.ContainsKey(variable);
    }

    /// <summary>
    /// An unknown id sends a bug report that includes all loaded achievements, then returns null.
    /// </summary>
    public Achievement GetAchievement(string id)
    {
        Achievements.Achievement achievement = null;
        if (!achievements.TryGetValue(id, out achievement))
        {
            BugReportUtil.SendReport("GetAchievement", "Couldn't get achievement '" + id + "'.\n\n" + JSON.Serialize(achievements) + "\n", new System.Diagnostics.StackTrace());
        }
        return achievement;
    }

    public bool HasAchievement(string id)
    {
        var result = false;

        result = achievements.ContainsKey(id);

        Debug.Log(" ______________ HasAchievement result=" + result);
        
        return result;
    }

    public List<Achievements.Achievement> GetAchievements()
    {
        return new List<Achievements.Achievement>(achievements.Values);
    }

    public string GetAchievementsAsString()
    {
        return JSON.Serialize(achievements);
    }

    public bool SaveIfDirty()
    {
        if (isDirty)
        {
            Save();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Recomputed from scratch on each call. For example, unlocked values 10 and 25 with a locked 5
    /// give 35.
    /// </summary>
    internal void UpdateAchievementPoints()
    {
        AchievementPoints = 0;
        for (int i = 0; i < achievements.Values.Count; i++)
        {
            var achievement = achievements.Values.ElementAt(i);
            if (achievement.unlocked)
            {
                AchievementPoints += achievement.value;
            }
        }
    }

    /// <summary>
    /// Null or empty values are ignored. A value already in the set logs an error, so sharing one
    /// set across calls finds repeats among them.
    /// </summary>
    void CheckForDuplicate(HashSet<string> duplicateCheckerSet, string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return;
        }
        if (!duplicateCheckerSet.Add(value))
        {
            Debug.LogError("Copy-paste-fail, found duplicate in achievements.json: " + value);
        }
    }

    /// <summary>
    /// Rebuilds all state from the shipped definitions plus the saved progress, replacing whatever
    /// was loaded before.
    /// </summary>
    public bool LoadAchievements()
    {
        string dataDirectory = pathAchievementDataStore;
        String assets_achievements = "achievements.json";
        string file = Path.Combine(dataDirectory, "achievements.ezip");

        MutableDictionary data = null;

        MonoSingleton<ExternalAchievementService>.EnsureExistance();

        try
        {
            using (var inStream = File.OpenRead(file))
            using (var outStream = new MemoryStream())
            {
                // Definitions come from achievements.json inside the achievements.ezip archive in
                // the content data path, unpacked into memory. A failed unpack is logged and
                // reported.
                if (!ZipUtil.UnpackFile(assets_achievements, inStream, outStream))
                {
                    Debug.LogError("Failed to extract: " + assets_achievements);
                    BugReportUtil.SendReport("LoadAchievements", "Failed to extract achievement zip", new System.Diagnostics.StackTrace());
                }

                outStream.Seek(0, SeekOrigin.Begin);
                data = new MutableDictionary(outStream);
            }

            MutableDictionary userdata = null;
            // A missing or unreadable progress file falls back to an empty dictionary, so every
            // achievement loads locked and no variables are set.
            if (File.Exists(pathProgressFile))
            {
                try
                {
                    if (DebugSettings.instance.useRawUserFiles)
                    {
                        userdata = new MutableDictionary(pathProgressFile);
                    }
                    else
                    {
                        userdata = new MutableDictionary(ZipUtil.LoadJSONEncrypted(pathProgressFile) as Dictionary<string, object>);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    BugReportUtil.SendReport("LoadAchievements", "Failed to load progress file", e);
                    userdata = null;
                }
            }

            if (userdata == null)
            {
                userdata = new MutableDictionary();
            }

            variables.Clear();
            persistentVariables.Clear();

            MutableDictionary userVariables = (MutableDictionary)userdata["variables"];
            if (userVariables != null)
            {
                foreach (var key in userVariables.Keys)
                {
                    // Every variable found in the progress file becomes persistent again, so it
                    // keeps being saved.
                    persistentVariables.Add(key);
                    var value = userVariables[key].val;
                    variables[key] = ConvertVariable(value);
                }
            }

            // These four are persisted even if they were never saved before, each with its own
            // merge rule.
            MarkVariableAsPersisting("last_jam_win_day", MergeOperator.Newest);
            MarkVariableAsPersisting("last_jam_race_day", MergeOperator.Newest);
            MarkVariableAsPersisting("last_jam_round_number", MergeOperator.Max);
            MarkVariableAsPersisting("jam_reach_division", MergeOperator.Min);

            MutableDictionary userAchievements = (MutableDictionary)userdata["achievements"];
            if (userAchievements == null)
            {
                userAchievements = new MutableDictionary();
            }

            achievements.Clear();
            unlockedUnknownAchievements.Clear();
            variableRequirements.Clear();

            HashSet<string> duplicateCheckerSet = new HashSet<string>();
            List<Achievements.UnlockedAchievementRequirement> unlockedAchievementRequirements = new List<Achievements.UnlockedAchievementRequirement>();
            foreach (string key in data.Keys)
            {
                Debug.Log("Key = " + key);
                MutableDictionary dict = (MutableDictionary)data[key];
                string icon = (string)dict["icon"];
                string title = (string)dict["title"];
                string description = (string)dict["description"];
                string googlePlayId = (string)dict["googlePlayId"];
                string gameCenterId = (string)dict["gameCenterId"];
                // Without an explicit Game Center id, one is derived from the key; key first_win
                // gives achievement.first_win.
                if (string.IsNullOrEmpty(gameCenterId))
                {
                    gameCenterId = "achievement." + key;
                }
                string steamId = (string)dict["steamId"];
                bool unlocked = (bool)userAchievements[key];
                int value = (int)dict["value"];
                List<Achievements.Requirement> requirements = new List<Achievements.Requirement>();
                MutableDictionary.Array requireArray = (MutableDictionary.Array)dict["requires"];
                for (int i = 0; i < requireArray.Count; i++)
                {
                    MutableDictionary.Wrapper_DoNotUseDirectly require = requireArray[i];
                    string type = (string)require["type"];
                    MutableDictionary.Wrapper_DoNotUseDirectly singleValue = require["value"];
                    string op = (string)require["operator"];
                    Operator parsedOP = Operator.Invalid;
                    // An absent operator silently stays Invalid. Only a non-empty name that fails
                    // to parse is logged and reported.
                    if (!string.IsNullOrEmpty(op) && 
                            !EnumTryParse<Operator>(op, out parsedOP))
                    {
                        Debug.LogError("Invalid achievement operator: " + op);
                        BugReportUtil.SendReport("LoadAchievements", "Invalid achievement operator: " + op, new System.Diagnostics.StackTrace());
                    }

                    Achievements.Requirement requirement = null;
                    // Achievement-type requirements are gathered for a second pass, because the
                    // achievement they name may come later in the data.
                    if (type == "achievement")
                    {
                        // Requirement a.k.a previous achievement unlocked
                        Achievements.UnlockedAchievementRequirement req = new Achievements.UnlockedAchievementRequirement((string)singleValue);
                        requirement = req;
                        unlockedAchievementRequirements.Add(req);
                    }
                    else
                    {
                        // Requirement a.k.a condition in career mode
                        string name = (string)require["name"];
                        bool persistent = (bool)require["persistent"];
                        requirement = Achievements.Requirement.CreateVariableRequirement(name, singleValue, persistent, parsedOP, type);
                        // Variable requirements are indexed by name here so SetVariable can find
                        // them.
                        if (!variableRequirements.ContainsKey(name))
                        {
                            variableRequirements.Add(name, new List<Achievements.Requirement>());
                        }
                        variableRequirements[name].Add(requirement);
                    }

                    if (requirement != null)
                    {
                        requirements.Add(requirement);
                    }
                }

                List<string> rewards = new List<string>();
                MutableDictionary.Array rewardsArray = (MutableDictionary.Array)dict["rewards"];
                for (int i = 0; rewardsArray != null && i < rewardsArray.Count; i++)
                {
                    rewards.Add((string)rewardsArray[i]);
                }
                // display defaults to true when the entry omits it.
                bool display = dict["display"].WithDefault(true);
                Achievements.Achievement achievement = new Achievements.Achievement(key, icon, title, description, googlePlayId, gameCenterId, steamId, unlocked, value, requirements, rewards, display);
                achievements.Add(key, achievement);
            }
            // Links each achievement requirement to the achievement it names, so that
            // achievement's Unlock calls Check on it. An unknown id is logged and reported here,
            // on top of the report GetAchievement sends.
            foreach (var req in unlockedAchievementRequirements)
            {
                if (req.type == "achievement")
                {
                    Achievements.UnlockedAchievementRequirement achievementReq = (Achievements.UnlockedAchievementRequirement)req;
                    Achievements.Achievement achievement = GetAchievement(achievementReq.achievementId);
                    if (achievement != null)
                    {
                        achievement.unlockRequirement = achievementReq;
                    }
                    else
                    {
                        Debug.LogError("Achievement ID: \"" + achievementReq.achievementId + "\" not found");
                        BugReportUtil.SendReport("LoadAchievements", "Achievement ID: \"" + achievementReq.achievementId + "\" not found", new System.Diagnostics.StackTrace());
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Any exception skips the rest of the load and is reported. Points are still
            // recomputed from whatever was built, and true is returned either way.
            Debug.LogException(e);
            BugReportUtil.SendReport("LoadAchievements", "Failed at loading achievements", e);
        }
        UpdateAchievementPoints();
        return true;
    }

    /// <summary>
    /// Enum.Parse with this overload is case-sensitive and throws on unknown names. That throw
    /// becomes false, with the enum's default value as the result.
    /// </summary>
    static bool EnumTryParse<TEnum>(string value, out TEnum result) where TEnum : struct
    {
        try
        {
            Type enumType = typeof(TEnum);
            result = (TEnum) Enum.Parse(enumType, value);
            return true;
        }
        catch
        {
            result = default(TEnum);
            return false;
        }
    }

    #endregion

    #region Synchronizable

    public string identifier
    {
        get { return "achievement system"; }
    }

    /// <summary>
    /// Writes the AsDictionary output as plain JSON or encrypted, per useRawUserFiles. Exceptions
    /// are only logged, and both dirty flags are cleared afterwards in either case.
    /// </summary>
    public void Save()
    {
        try
        {
            Directory.CreateDirectory(pathProgressDirectory);
            if (DebugSettings.instance.useRawUserFiles)
            {
                new MutableDictionary(AsDictionary()).SaveToFile(pathProgressFile);
            }
            else
            {
                ZipUtil.SaveJSONEncrypted(AsDictionary(), pathProgressFile);
            }
        }
        catch(Exception e)
        {
            Debug.LogException(e);
        }

        areVariablesDirty = false;
        areUnlocksDirty = false;
    }

    public bool isPublic
    {
        get { return false; }
    }

    #endregion

    public void FromDictionary(Dictionary<string, object> dict)
    {

    }

    public bool Merge(Dictionary<string, object> dictionayToMerge)
    {
        MutableDictionary dataToMerge = new MutableDictionary(dictionayToMerge);


        // Only true entries matter. They unlock the local achievement in DisplayMode.None, so no
        // notification shows, and ids without a local definition are remembered instead.
        MutableDictionary mergeAchievements = (MutableDictionary)dataToMerge["achievements"];
        if (mergeAchievements != null)
        {
            foreach (string key in mergeAchievements.Keys)
            {
                bool unlocked = (bool)mergeAchievements[key];
                if (unlocked)
                {
                    if (achievements.ContainsKey(key))
                    {
                        achievements[key].Unlock(DisplayMode.None);
                    }
                    else 
                    {
                        unlockedUnknownAchievements.Add(key);
                    }
                }
            }
        }

        MutableDictionary mergeVariables = (MutableDictionary)dataToMerge["variables"];
        if (mergeVariables != null)
        {
            foreach (string key in mergeVariables.Keys)
            {
                MutableDictionary.Wrapper_DoNotUseDirectly value = mergeVariables[key];

                // Names already present locally are combined by their merge rule; new names are
                // taken as they come.
                if (variables.ContainsKey(key))
                {
                    MergeOperator operation = MergeOperator.Max;
                    variableMergeOperators.TryGetValue(key, out operation);
                    // Newest keeps the local value untouched.
                    if (operation == MergeOperator.Newest)
                    {
                        continue;
                    }

                    var baseValue = variables[key];
                    // With Unknown, the incoming value is compared with itself, so the result is
                    // the incoming value; local 3 and incoming 9 give 9.
                    if (operation == MergeOperator.Unknown)
                    {
                        baseValue = value.val;
                    }

                    try
                    {
                        // Numbers keep the larger value (the smaller for Min), e.g. local 7 and synced
                        // 12 give 12; bools are combined with or, and strings keep the local value.
                        if (baseValue is int || baseValue is long)
                        {
                            variables[key] = operation == MergeOperator.Min ? Mathf.Min(Convert.ToInt32(baseValue), (int)value) : Mathf.Max(Convert.ToInt32(baseValue), (int)value);
                        }
                        else if (baseValue is float || baseValue is double)
                        {
                            variables[key] = operation == MergeOperator.Min ? Mathf.Min(Convert.ToSingle(baseValue), (float)value) : Mathf.Max(Convert.ToSingle(baseValue), (float)value);
                        }
                        else if (baseValue is bool)
                        {
                            variables[key] = (bool)baseValue || (bool)value;
                        }
                        else if (!(baseValue is string))
                        {
                            Debug.LogError("Unknown type for achievement variable \"" + key + "\"");
                        }

                        // A merged variable becomes persistent so the combined value is saved.
                        if (!persistentVariables.Contains(key))
                        {
                            persistentVariables.Add(key);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                else
                {
                    // New names are narrowed like loaded ones and marked persisting with any rule
                    // already recorded for them.
                    variables[key] = ConvertVariable(value.val);
                    MergeOperator op = MergeOperator.Unknown;
                    variableMergeOperators.TryGetValue(key, out op);
                    MarkVariableAsPersisting(key, op);
                }
            }
        }
        
        // If the dictionaries aren't equal (in their serialized form)
        // then we return true
        var localSerializedDict = dataToMerge.Serialize();
        // The received data is compared with the merged local state, so a difference means local
        // holds something the received copy lacks.
        var mergedSerializedDict = new MutableDictionary(AsDictionary()).Serialize();
        bool needsToMakeUploadOnServer = localSerializedDict != mergedSerializedDict;
        return needsToMakeUploadOnServer;
    }

    /// <summary>
    /// Narrows long to int and double to float; other values pass through unchanged. AsDictionary
    /// widens ints back to long when writing.
    /// </summary>
    private object ConvertVariable(object variable)
    {
        if (variable is long)
        {
            return (int)(long)variable;
        }
        if (variable is double)
        {
            return (float)(double)variable;
        }
        return variable;
    }

    /// <summary>
    /// Only unlocked achievements are written, as true, along with remembered unknown unlocks;
    /// locked ones are left out. Of the variables, only persistent names that currently have a
    /// value are written.
    /// </summary>
    public Dictionary<string, object> AsDictionary()
    {
        MutableDictionary dict = new MutableDictionary();
        {
            MutableDictionary achievementDict = new MutableDictionary();
            foreach (var kvp in achievements)
            {
                bool unlocked = kvp.Value.unlocked;
                if (unlocked)
                {
                    achievementDict[kvp.Key] = true;
                }
            }
            foreach (string unlockedUnknownAchievement in unlockedUnknownAchievements)
            {
                achievementDict[unlockedUnknownAchievement] = true;
            }
            dict["achievements"] = achievementDict;
        }
        MutableDictionary vars = new MutableDictionary();
        // Ints are widened to long and floats or doubles written as float. Other types are logged
        // and skipped.
        Action<string, object> addVariable = delegate(string key, object value)
        {
            if (value is bool)
            {
                vars[key] = (bool)value;
            }
            else if (value is float || value is double)
            {
                vars[key] = Convert.ToSingle(value);
            }
            else if (value is string)
            {
                vars[key] = (string)value;
            }
            else if (value is int)
            {
                vars[key] = (long)(int)value;
            }
            else if (value is long)
            {
                vars[key] = (long)value;
            }
            else
            {
                Debug.LogError("unknown format for \"" + key + "\" (" + value.GetType() + ")");
            }
        };
        foreach (var key in persistentVariables)
        {
            if(variables.ContainsKey(key)) {
                addVariable(key, variables[key]);
            }
        }
        dict["variables"] = vars;
        return dict.hashtable;
    }

    /// <summary>
    /// Deletes the file, ignoring any error, then reloads. This leaves every achievement locked and
    /// only the four fixed variables marked persistent, all without values.
    /// </summary>
    public void Wipe()
    {
        try
        {
            File.Delete(pathProgressFile);
        }
        catch {}
        LoadAchievements();
    }
}
