// Stand-in for Cinemachine (Unity.Cinemachine): the game imports the namespace but references none of its types.
namespace Unity.Cinemachine
{
    internal static class NamespaceAnchor { }
}
