using System;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Converts grain weight, collection plot depth and space and the grain's bulk density
    /// and moisture to calculate yield.
    /// </summary>
    public class YieldCalculator
    {
        /// <summary>
        /// A constant to convert hectares to acres.
        /// </summary>
        private const double AcrePerHectare = 2.47105;

        /// <summary>
        /// A constant to convert kilograms to pounds.
        /// </summary>
        private const double KilogramsToPound = 2.20462;

        /// <summary>
        /// A constant to convert kilograms in U.S. short ton.
        /// </summary>
        private const double KilogramsToShortTon = 0.00110231;

        /// <summary>
        /// A constant to convert square meters to hectares.
        /// </summary>
        private const double OneHectareInSquareMeters = 10000;

        /// <summary>
        /// A constant to convert test weight in Kilograms per Hectoliter to Pounds per Bushel.
        /// Used for standard yield calculation.
        /// </summary>
        private const double YieldRatio = 0.776888553;

        /// <summary>
        /// The plot area in acres.
        /// </summary>
        private readonly double _studyAcre;

        /// <summary>
        /// The plot area in hectares.
        /// </summary>
        private readonly double _studyHectacre;

        /// <summary>
        /// Caches the standard bulk density.
        /// </summary>
        private readonly double _standardBulkDensity;

        /// <summary>
        /// the standard value of moisture ratio.
        /// </summary>
        private readonly double _standardMoistureRatio;

        /// <summary>
        /// Caches the standard bulk density in pounds per bushel.
        /// </summary>
        private readonly double _standardYieldEnglish;

        /// <summary>
        /// Initializes a new instance of the <see cref="YieldCalculator"/> class.
        /// </summary>
        /// <param name="standardBulkDensity">The standard yield of bulk density.</param>
        /// <param name="standardMoisture">The standard moisture in percent.</param>
        /// <param name="plotWidth">Width of the plot in meters.</param>
        /// <param name="plotDepth">Depth of the plot in meter.</param>
        /// <exception cref="System.ArgumentException">Thrown when the value is less-than or equal to 0.</exception>
        public YieldCalculator(double standardBulkDensity, double standardMoisture, double plotWidth, double plotDepth)
        {
            if (standardBulkDensity <= 0)
            {
                throw new ArgumentException(Resource.TheStandardYieldMustBeGreaterThan0, "standardBulkDensity");
            }

            if (standardMoisture <= 0)
            {
                throw new ArgumentException(Resource.TheStandardMoistureMustBeGreaterThan_0, "standardMoisture");
            }

            if (plotWidth <= 0)
            {
                throw new ArgumentException(Resource.The_plot_width_must_be_greater_than_0, "plotWidth");
            }

            if (plotDepth <= 0)
            {
                throw new ArgumentException(Resource.The_plot_depth_must_be_greater_than_0, "plotDepth");
            }

            _standardBulkDensity = standardBulkDensity;
            _standardYieldEnglish = standardBulkDensity * YieldRatio;
            _standardMoistureRatio = 1 - (standardMoisture / 100);
            _studyHectacre = (plotWidth * plotDepth) / OneHectareInSquareMeters;
            _studyAcre = _studyHectacre * AcrePerHectare;
        }

        /// <summary>
        /// Calculates the forage yield.
        /// </summary>
        /// <param name="moisture">The grain moisture in percent.</param>
        /// <param name="weight">The weight in kilograms.</param>
        /// <returns>
        /// The yield in pounds per acre.
        /// </returns>
        public double CalculateForageYield(double moisture, double weight)
        {
            var poundsWeight = weight * KilogramsToPound;
            var mass = 1 - (moisture / 100);
            return ((((poundsWeight * mass) / _standardMoistureRatio) / _studyAcre));
        }

        /// <summary>
        /// Calculates the grain metric yield.
        /// </summary>
        /// <param name="moisture">The grain moisture in percent.</param>
        /// <param name="weight">The weight in kilograms.</param>
        /// <returns>
        /// The yield in kilograms per hectare.
        /// </returns>
        public double CalculateMetricYield(double moisture, double weight)
        {
            var mass = 1 - (moisture / 100);
            return ((((weight * mass) / _standardMoistureRatio) / _studyHectacre));
        }

        /// <summary>
        /// Calculates the standard yield.
        /// </summary>
        /// <param name="moisture">The grain moisture in percent.</param>
        /// <param name="weight">The weight in kilograms.</param>
        /// <returns>
        /// The yield in bushels per acre.
        /// </returns>
        public double CalculateStandardYield(double moisture, double weight)
        {
            var poundsWeight = weight * KilogramsToPound;
            var mass = 1 - (moisture / 100);
            return ((((poundsWeight * mass) / _standardMoistureRatio) / _standardYieldEnglish) / _studyAcre);
        }
    }
}
