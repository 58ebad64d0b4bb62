using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The state the game keeps on the device between runs: the chosen language and the saved login and progress.
/// </summary>
public class Cache : SingletonMonoBehaviour<Cache>
{
    public class CacheState
    {
        public List<int> seenQuests = new List<int>();
        public string playerId;
        public string accessType;
        public string accessId;
        public bool facebookLogged;
    }

    class SavedCache
    {
        public SystemLanguage language = SystemLanguage.English;
        public CacheState state = new CacheState();
    }

    public SystemLanguage Language { get; set; }

    public CacheState State { get; set; } = new CacheState();

    static string FilePath
    {
        get { return Path.Combine(Application.persistentDataPath, "cache.json"); }
    }

    /// <summary>
    /// Reads what the last run saved; a first run starts in English with no account.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        var saved = File.Exists(FilePath) ? JsonConvert.DeserializeObject<SavedCache>(File.ReadAllText(FilePath)) : new SavedCache();
        Language = saved.language;
        State = saved.state ?? new CacheState();
    }

    public void Save()
    {
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(new SavedCache { language = Language, state = State }, Formatting.Indented));
    }
}
