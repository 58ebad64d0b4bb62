// Stand-in for SimpleJSON (namespace SimpleJSON), which the game only imports. An empty namespace leaves
// nothing in the assembly's metadata, so this internal type is what lets `using SimpleJSON;` compile
// in the game.
namespace SimpleJSON
{
    internal static class NamespaceAnchor { }
}
