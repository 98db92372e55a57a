namespace SolsaVel.Core.SkiaLib.OnBoardingTutorials; public class OnBoardingPathsSkiaRenderer { }
