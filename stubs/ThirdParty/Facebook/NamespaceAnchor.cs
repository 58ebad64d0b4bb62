// Stand-in for Facebook's Unity SDK (namespace Facebook.Unity), which the game only imports. An empty namespace leaves
// nothing in the assembly's metadata, so this internal type is what lets `using Facebook.Unity;` compile
// in the game.
namespace Facebook.Unity
{
    internal static class NamespaceAnchor { }
}
