namespace SolsaVel.Core.SkiaLib; public class DistanceRenderer { }
