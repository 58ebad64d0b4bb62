// Part of the Unity engine stand-in: UnityEngine.SystemLanguage, with Unity's numbers.
namespace UnityEngine
{
    public enum SystemLanguage
    {
        English = 10,
        German = 15,
        Russian = 30
    }
}
