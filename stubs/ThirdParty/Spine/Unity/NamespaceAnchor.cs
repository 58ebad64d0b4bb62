// Stand-in for spine-unity (namespace Spine.Unity), which the game only imports. An empty namespace
// leaves nothing in the assembly's metadata, so this internal type is what lets `using Spine.Unity;`
// compile in the game.
namespace Spine.Unity
{
    internal static class NamespaceAnchor { }
}
