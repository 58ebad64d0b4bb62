// Stand-in for DOTween (namespace DG.Tweening), which the game only imports. An empty namespace leaves
// nothing in the assembly's metadata, so this internal type is what lets `using DG.Tweening;` compile
// in the game.
namespace DG.Tweening
{
    internal static class NamespaceAnchor { }
}
