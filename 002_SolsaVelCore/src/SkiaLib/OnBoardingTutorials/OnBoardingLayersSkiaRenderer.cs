namespace SolsaVel.Core.SkiaLib.OnBoardingTutorials; public class OnBoardingLayersSkiaRenderer { }
