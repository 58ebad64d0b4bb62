// Part of the Unity engine stand-in: UnityEngine.SceneManagement.LoadSceneMode; a load replaces the scene.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0
    }
}
