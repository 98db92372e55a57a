// Stands in for the SkiaScene.Tools and SkiaScene.Extensions namespaces, which 002 imports without using a member.
namespace SkiaScene.Tools { internal static class Namespace { } }
namespace SkiaScene.Extensions { internal static class Namespace { } }
