// Stand-in for the MatriX XMPP library (namespaces Matrix and Matrix.Xml), which the game only
// imports. An empty namespace leaves nothing in the assembly's metadata, so this internal type is
// what lets `using Matrix.Xml;` (and, as its parent, `using Matrix;`) compile in the game.
namespace Matrix.Xml
{
    internal static class NamespaceAnchor { }
}
