using System;
using System.Collections.Generic;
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

    public SystemLanguage Language { get; set; }

    public CacheState State { get; set; } = new CacheState();

    public void Save()
    {
        throw new NotImplementedException();
    }
}
