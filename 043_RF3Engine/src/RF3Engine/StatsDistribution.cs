/*
 * Immutable description of a distribution's type, mean, standard deviation and bounds, all fixed
 * at construction.
 */
namespace RF3Engine {
	public class StatsDistribution {
		public readonly eDistributionType dist;
		public readonly double mean;
		public readonly double stdv;
		public readonly double min;
		public readonly double max;

		/// <summary>
		/// The bounds default to one standard deviation around the mean: mean 10 and stdv 2 give
		/// min 8 and max 12.
		/// </summary>
		public StatsDistribution(eDistributionType vdist, double vmean, double vstdv) {
			dist = vdist;
			mean = vmean;
			stdv = vstdv;
			min = vmean - vstdv;
			max = vmean + vstdv;
		}

		public StatsDistribution(eDistributionType vdist, double vmean, double vstdv, double vmin, double vmax) {
			dist = vdist;
			mean = vmean;
			stdv = vstdv;
			min = vmin;
			max = vmax;
		}

		public StatsDistribution() {
			dist = eDistributionType.CSTATISTICS_NONE;
			mean = 0;
			stdv = 0;
			min = 0;
			max = 0;
		}

		/// <summary>
		/// With stdv zero, min and max both equal the mean, so mean 5 gives bounds 5 to 5.
		/// </summary>
		public static StatsDistribution GetNoStatsDistribution(double mean) {
			return new StatsDistribution(eDistributionType.CSTATISTICS_NONE, mean, 0);
		}
	}
}
