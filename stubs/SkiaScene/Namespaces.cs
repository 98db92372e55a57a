// Stands in for the SkiaScene.Tools and SkiaScene.Extensions namespaces, which SolsaVel.Core imports without using a member.
namespace SkiaScene.Tools { internal static class Namespace { } }
namespace SkiaScene.Extensions { internal static class Namespace { } }
