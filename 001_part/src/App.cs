using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The application's root: cameras and canvas shared by the scenes, the build version and the current login.
/// </summary>
public class App : SingletonMonoBehaviour<App>
{
    public Camera mainCamera;
    public Canvas canvas;
    public string accessType;
    public string accessId;
    public bool acceptSync;

    public string VersionFullString { get; set; }

    public void OnLogin(HttpRequest request, JObject response)
    {
        throw new NotImplementedException();
    }

    public bool OnErrorLoginInCaseOfSocial(HttpRequest request, JObject response)
    {
        throw new NotImplementedException();
    }

    public void OnRegister(HttpRequest request, JObject response)
    {
        throw new NotImplementedException();
    }
}
