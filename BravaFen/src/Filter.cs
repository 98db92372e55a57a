/*
 * Base filter that passes values through unchanged, with a factory that builds count filters whose
 * subclass is chosen by options.FilterType.
 */
namespace BravaFen
{
	class Filter
	{
		public bool IsEnabled;
		public int  Order;

		public virtual void Reset()
		{

		}

		public virtual double Transform(double value)
		{
			return value;
		}

		public static Filter[] CreateFilters(BravodexEngineOptions options, double frequency, int count)
		{
			Filter[] filters = new Filter[count];

			for (int i = 0; i < count; i++)
			{
				// A FilterType matching none of these cases leaves that array slot null.
				switch (options.FilterType)
				{
					case BravodexEngineOptions.FilterTypeEnum.Standard:
						if (options.FilterCoeff != null)
						{
							filters[i] = new WeightingFilter(options.FilterCoeff);
						}
						else
						{
							// Without explicit coefficients the weighting filter gets twice the
							// given frequency, so 50 becomes 100.
							filters[i] = new WeightingFilter(frequency * 2);
						}
						break;

					case BravodexEngineOptions.FilterTypeEnum.TypeB_25:
						filters[i] = new ScheduledLowPassFilter(frequency);
						break;

					case BravodexEngineOptions.FilterTypeEnum.TypeB_100:
						filters[i] = new LowPassFilterSmall();
						break;
				}
			}

			return filters;
		}
	}
}
