namespace MPFitLib
{
    /// <summary>
    /// Holds the outcome of one fit. Parameters and Residuals stay null until something assigns
    /// them.
    /// </summary>
    internal class FitResult
    {
        public double BestNorm = 0;            /* Final residual norm squared */
        public double OrigNorm = 0;            /* Starting residual norm squared */
        public int NIter = 0;
        public int NFev = 0;
        public int Status = 0;
        public int NPegged = 0;
        public int NFunc = 0;
        public int NFreeParams = 0;
        public int NData = 0;
        public double[] Parameters = null;
        public double[] Residuals = null;
        public double[] ParamErrors = null;
        public string ErrorMessage = null;

        /// <summary>
        /// ParamErrors is sized by the numParam argument, so that array's length is whatever the
        /// caller passes here.
        /// </summary>
        public FitResult(int numParam)
        {
            ParamErrors = new double[numParam];
        }
    }
}
