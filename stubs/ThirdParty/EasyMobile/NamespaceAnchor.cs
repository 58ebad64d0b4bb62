// Stand-in for Easy Mobile (namespace EasyMobile), which the game only imports. An empty namespace leaves
// nothing in the assembly's metadata, so this internal type is what lets `using EasyMobile;` compile
// in the game.
namespace EasyMobile
{
    internal static class NamespaceAnchor { }
}
