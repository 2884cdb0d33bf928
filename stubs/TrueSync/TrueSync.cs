// Stand-in for TrueSync: the scripts only name the namespace, so it holds nothing they can use.
namespace TrueSync {
    static class NamespaceMarker { }
}
