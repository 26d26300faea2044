/*
 * Holds a moisture calibration curve: an ordered list of moisture/voltage points plus
 * coefficients, weights and crop data, saved to and loaded from XML. A curve comes from the fixed
 * default table, from a copy, or from fitting a linear or logarithmic function through a dry and a
 * wet reading and sampling it. GetErrorMessage checks the point list, and IsValid and IsInvalid
 * build on it. Equality uses the name alone, while AreSame compares every stored value within
 * tolerances and uses MoisturePoint's own tolerant equality for the points.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ELBELIA.Devices.Properties;
using SELVEREN.Common.Serialization;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Moisture calibration curve for HM devices.
    /// </summary>
    [XmlRootAttribute(ElementName = "MoistureCurve", Namespace = "urn:velviza:alta:moisturecurve", IsNullable = false)]
    [Serializable]
    public class MoistureCurve
    {
        /// <summary>
        /// The default curve file extension to be used for curve file save and load operations.
        /// </summary>
        public const string DefaultExtension = ".xml";

        /// <summary>
        /// Extension used for curves whose M2GrainModel is not Scio; see Extension.
        /// </summary>
        public const string H2Moisture2Extension = ".m2m";

        /// <summary>
        /// Starting coefficients set by the parameterless constructor, and so by every curve
        /// created through it; the copy constructor takes the source's values instead.
        /// </summary>
        private const double DefaultEmf = 1.0;
        private const double DefaultEmv = -11.0;
        private const double DefaultEmz = 67.0;
        private const double DefaultTemperatureCoefficient = 0.092;

        /// <summary>
        /// Backing list exposed only through the getter-only MoisturePoints; XmlSerializer fills it
        /// through that getter, and AreSame reads the field directly.
        /// </summary>
        private Collection<MoisturePoint> _moisturePoints;


        /// <summary>
        /// Default constructor used for serialization.
        /// </summary>
        public MoistureCurve()
        {
            // Created here so ConstituentOffsets starts non-null on a new curve; AreSame and the
            // copy constructor enumerate it without a null check.
            ConstituentOffsets = new SerializableDictionary<string, double>();
            EMFCoefficient = DefaultEmf;
            EMZCoefficient = DefaultEmz;
            EMVCoefficient = DefaultEmv;
            TemperatureCoefficient = DefaultTemperatureCoefficient;

            _moisturePoints = new Collection<MoisturePoint>();
        }

        public MoistureCurve(string name, double calibrationTemperature)
            : this()
        {
            // Null and empty names both raise ArgumentNullException; a whitespace-only name is
            // accepted.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            Name = name;
            CalibrationTemperature = calibrationTemperature;
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="copyCurve"></param>
        public MoistureCurve(MoistureCurve copyCurve)
        {
            EMFCoefficient = copyCurve.EMFCoefficient;
            EMZCoefficient = copyCurve.EMZCoefficient;
            EMVCoefficient = copyCurve.EMVCoefficient;
            TemperatureCoefficient = copyCurve.TemperatureCoefficient;
            // ToList makes a new list, so adding or removing points in the copy leaves the
            // source's list alone, but the MoisturePoint objects themselves are shared by both
            // curves.
            _moisturePoints = new Collection<MoisturePoint>(copyCurve.MoisturePoints.ToList());
            CalibrationTemperature = copyCurve.CalibrationTemperature;
            FullChamberWeight = copyCurve.FullChamberWeight;
            ChamberInsertsCount = copyCurve.ChamberInsertsCount;
            M2GrainModel = copyCurve.M2GrainModel;
            M2Offset = copyCurve.M2Offset;
            FullBucketWeight = copyCurve.FullBucketWeight;
            EffectiveCupVolume = copyCurve.EffectiveCupVolume;
            Name = copyCurve.Name;
            ScioCrop = copyCurve.ScioCrop;
            SampleCount = copyCurve.SampleCount;
            // Offsets are copied entry by entry into a new dictionary, so the two curves' offsets
            // can change independently.
            ConstituentOffsets = new SerializableDictionary<string, double>();
            foreach (var pair in copyCurve.ConstituentOffsets)
            {
                ConstituentOffsets.Add(pair.Key, pair.Value);
            }
        }

        public string Extension
        {
            // Only M2GrainModel decides the extension; a curve that has a ScioCrop but another
            // grain model still gets ".m2m".
            get { return M2GrainModel == GrainModel.Scio ? DefaultExtension : H2Moisture2Extension; }
        }

        public GrainModel M2GrainModel { get; set; }

        public float M2Offset { get; set; }

        public int ChamberInsertsCount { get; set; }

        /// <summary>
        /// Get or set the calibration temperature.
        /// </summary>
        public double CalibrationTemperature { get; set; }

        /// <summary>
        /// Get or Set the Slope value
        /// </summary>
        /// <value>Slope</value>
        public double EMFCoefficient
        {
            get;
            set;
        }

        /// <summary>
        ///  Gets or sets the EMV co-efficient.
        /// </summary>
        /// <value>The E MV co-efficient.</value>
        public double EMVCoefficient { get; set; }

        /// <summary>
        /// Get or Set the Y-Offset
        /// </summary>
        /// <value>Y-Offset</value>
        public double EMZCoefficient
        {
            get;
            set;
        }

        /// <summary>
        /// No setter, so the collection initializers in Default and CreateNewLinearCurvePoints add
        /// to this existing collection rather than replacing it.
        /// </summary>
        public Collection<MoisturePoint> MoisturePoints
        {
            get { return _moisturePoints; }
        }

        /// <summary>
        /// Get or set the Name of the curve
        /// </summary>
        /// <value>The
        ///  name.</value>
        [XmlIgnore]
        public string Name { get; set; }

        /// <summary>
        /// Get or set the temperature coefficient.
        /// </summary>
        public double TemperatureCoefficient { get; set; }

        public double FullChamberWeight { get; set; }

        /// <summary>
        /// Full bucket weight of harvested grain creating curve.
        /// </summary>
        public double FullBucketWeight { get; set; }

        /// <summary>
        /// Volume of the effective cup, CupVolume x ChamberInsertionsCount. Will be 0 for Generic Instruments
        /// </summary>
        public double EffectiveCupVolume { get; set; }

        public string ScioCrop { get; set; }

        public int SampleCount { get; set; }

        public SerializableDictionary<string, double> ConstituentOffsets { get; set; }

        /// <summary>
        /// True for any ScioCrop holding non-whitespace text; AreSame uses it to skip the M2
        /// fields.
        /// </summary>
        public bool IsScio { get { return !string.IsNullOrWhiteSpace(ScioCrop); } }

        public static MoistureCurve Default()
        {
            // Twelve points from 0% to 40% with rising voltage; the list passes every check in
            // GetErrorMessage.
            var moistureCurve = new MoistureCurve("Default", 20.0)
            {
                MoisturePoints =
                {
                    new MoisturePoint(0.0,0.0),
                    new MoisturePoint(10.0,1.22),
                    new MoisturePoint(13.0,1.61),
                    new MoisturePoint(16.0,1.93),
                    new MoisturePoint(19.0,2.19),
                    new MoisturePoint(22.0,2.41),
                    new MoisturePoint(25.0,2.60),
                    new MoisturePoint(28.0,2.77),
                    new MoisturePoint(31.0,2.93),
                    new MoisturePoint(34.0,3.07),
                    new MoisturePoint(37.0,3.19),
                    new MoisturePoint(40.0,3.30)
                }
            };

            return moistureCurve;

        }

        public static MoistureCurve Deserialize(string filePath)
        {
            // FileShare.Read lets other readers open the file at the same time; a missing file
            // makes the FileStream constructor throw.
            using (Stream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(MoistureCurve));
                var moistureCurve = (MoistureCurve)xmlSerializer.Deserialize(fileStream);
                // Name is not written to the XML, so the loaded curve takes its name from the
                // file: a file named "Wheat.m2m" yields Name "Wheat".
                moistureCurve.Name = Path.GetFileNameWithoutExtension(filePath);

                return moistureCurve;
            }
        }

        /// <summary>
        /// Serialize the Curve to the file specified
        /// </summary>
        /// <param name="filePath">The path to serialize the curve to</param>
        /// <param name="moistureCurve">The Moisture Curve to be serialized</param>
        public static void Serialize(string filePath, MoistureCurve moistureCurve)
        {
            // A null or empty path raises ArgumentNullException before any file is opened.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            // FileMode.Create truncates an existing file or creates a new one.
            using (Stream fileStream = new FileStream(filePath, FileMode.Create))
            {
                // Puts curve elements in the default namespace and point elements under the "mp"
                // prefix, matching the namespaces in the two XmlRoot attributes.
                var xmlns = new XmlSerializerNamespaces();
                xmlns.Add("", "urn:velviza:alta:moisturecurve");
                xmlns.Add("mp", "urn:velviza:alta:moisturepoint");
                var xmlSerializer = new XmlSerializer(typeof(MoistureCurve));
                xmlSerializer.Serialize(fileStream, moistureCurve, xmlns);
            }
        }

        /// <summary>
        /// Goes through the static object.Equals, so two null curves compare equal and a null
        /// against a curve compares unequal without throwing.
        /// </summary>
        public static bool operator ==(MoistureCurve left, MoistureCurve right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(MoistureCurve left, MoistureCurve right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact type, so an instance of a derived class never equals a
            // MoistureCurve.
            if (obj.GetType() != typeof(MoistureCurve))
            {
                return false;
            }

            return Equals((MoistureCurve)obj);
        }

        public override int GetHashCode()
        {
            // Hashes only Name, which keeps the hash in step with Equals, which also compares
            // names alone.
            if (Name == null)
            {
                return 0;
            }

            return Name.GetHashCode();
        }

        [Localizable(false)]
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("Name: " + Name + Environment.NewLine);
            stringBuilder.Append(string.Format("Calibration Temperature: {0}{1}", CalibrationTemperature, Environment.NewLine));
            stringBuilder.Append(string.Format("Temperature Coefficient: {0}{1}", TemperatureCoefficient, Environment.NewLine));
            stringBuilder.Append(string.Format("EMV: {0}{1}", EMVCoefficient, Environment.NewLine));
            stringBuilder.Append(string.Format("EMF: {0}{1}", EMFCoefficient, Environment.NewLine));
            stringBuilder.Append(string.Format("EMZ: {0}{1}", EMZCoefficient, Environment.NewLine));
            stringBuilder.Append(string.Format("CupVol: {0}{1}", EffectiveCupVolume, Environment.NewLine));
            stringBuilder.Append(string.Format("FullChamberWeight: {0}{1}", FullChamberWeight, Environment.NewLine));
            stringBuilder.Append(string.Format("FullBucketWeight: {0}{1}", FullBucketWeight, Environment.NewLine));
            stringBuilder.Append(string.Format("ChamberInsertsCount: {0}{1}", ChamberInsertsCount, Environment.NewLine));
            stringBuilder.Append(string.Format("M2GrainModel: {0}{1}", M2GrainModel, Environment.NewLine));
            stringBuilder.Append(string.Format("M2Offset: {0}{1}", M2Offset, Environment.NewLine));
            stringBuilder.Append("ScioCrop: " + ScioCrop + Environment.NewLine);
            // Each point's ToString already ends in a newline, so every point lands on its own
            // line.
            for (var i = 0; i < MoisturePoints.Count; i++)
            {
                stringBuilder.AppendFormat("Point {0} - {1}", i + 1, MoisturePoints[i]);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Determines whether the specified <see cref="HM.Devices.MoistureCurve" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="HM.Devices.MoistureCurve" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="HM.Devices.MoistureCurve" /> is equal to
        /// this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(MoistureCurve other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Only the names decide equality, compared as ordinal strings; two curves with the
            // same name but different points are equal here, and AreSame does the full comparison.
            return Equals(other.Name, Name);
        }

        /// <summary>
        ///   Creates a new linear curve.
        /// </summary>
        public static MoistureCurve CreateNewLinearCurve(string curveName, double probeTemperature, double wetVoltage, double dryVoltage, double wetMoisture, double dryMoisture)
        {
            // Example: dry 10% at 1.0 V and wet 30% at 3.0 V give m = (3.0 - 1.0) / (30 - 10) =
            // 0.1 and b = 1.0 - 0.1 * 10 = 0.
            var m = GetSlope(wetVoltage, dryVoltage, wetMoisture, dryMoisture);
            var b = GetYOffset(dryVoltage, dryMoisture, m);

            // Passes the dry values before the wet ones to match the parameter order of
            // CreateNewLinearCurvePoints.
            return CreateNewLinearCurvePoints(curveName, probeTemperature, dryMoisture, dryVoltage, wetMoisture, wetVoltage,
                moisture => m * moisture + b);
        }

        /// <summary>
        ///   Populates the points.
        /// </summary>
        /// <param name = "probeTemperature">The probe temperature.</param>
        /// <param name = "dryMoisture">The dry moisture.</param>
        /// <param name = "dryVoltage">The dry voltage.</param>
        /// <param name = "wetMoisture">The wet moisture.</param>
        /// <param name = "wetVoltage">The wet voltage.</param>
        /// <param name = "moistureToVoltsFunction">The moisture to volts.</param>
        /// <param name="curveName"></param>
        /// <returns></returns>
        private static MoistureCurve CreateNewLinearCurvePoints(string curveName, double probeTemperature, double dryMoisture, double dryVoltage, double wetMoisture, double wetVoltage, Func<double, double> moistureToVoltsFunction)
        {
            // Builds four points: the origin, a 1% point whose voltage comes from the line but is
            // held between 0.1 and 0.33 V, then the dry and wet readings as given. With the
            // example line the 1% voltage is 0.1 * 1 + 0 = 0.1. GetErrorMessage accepts the order
            // only if the dry point lies above 1% and at or below the wet point.
            return new MoistureCurve(curveName, probeTemperature)
            {
                MoisturePoints =
                {
                    new MoisturePoint(0.0, 0.0),
                    new MoisturePoint(1.0, Math.Max(0.1, Math.Min(0.33, moistureToVoltsFunction(1.0)))), //0.1 <= x <= 0.33
                    new MoisturePoint(dryMoisture, dryVoltage),
                    new MoisturePoint(wetMoisture, wetVoltage),
                }
            };
        }

        /// <summary>
        /// Intercept of the line through the dry reading: dryVoltage = m * dryMoisture + b, solved
        /// for b.
        /// </summary>
        public static double GetYOffset(double dryVoltage, double dryMoisture, double m)
        {
            return dryVoltage - (m * dryMoisture);
        }

        /// <summary>
        /// The values are doubles, so equal wet and dry moistures divide by zero and give an
        /// infinite or NaN slope.
        /// </summary>
        public static double GetSlope(double wetVoltage, double dryVoltage, double wetMoisture, double dryMoisture)
        {
            return (wetVoltage - dryVoltage) / (wetMoisture - dryMoisture);
        }

        /// <summary>
        /// Creates a new logarithmic curve.
        /// </summary>
        /// <param name="curveName">Name of the curve.</param>
        /// <param name="probeTemperature">The probe temperature.</param>
        /// <param name="wetVoltage">The wet voltage.</param>
        /// <param name="dryVoltage">The dry voltage.</param>
        /// <param name="wetMoisture">The wet moisture.</param>
        /// <param name="dryMoisture">The dry moisture.</param>
        public static MoistureCurve CreateNewCurve(string curveName, double probeTemperature, 
            double wetVoltage, double dryVoltage, double wetMoisture, double dryMoisture)
        {

            // Checked before the coefficients are computed, in addition to the same check in the
            // constructor.
            if (string.IsNullOrEmpty(curveName))
            {
                throw new ArgumentNullException("curveName");
            }

            // Example: dry 10% at 1.0 V and wet 30% at 2.0 V give a = 1.0 / ln 3 ≈ 0.910 and b =
            // 1.0 - 0.910 * ln 10 ≈ -1.096. The function then gives about 0.904 V at 9% and 2.239
            // V at 39%.
            var a = GetA(wetVoltage, dryVoltage, wetMoisture, dryMoisture);
            var b = GetB(a, dryVoltage, dryMoisture);

            // Math.Log is the natural log, so a moisture of zero or below gives a non-finite
            // voltage.
            return CreateCurvePoints(curveName, probeTemperature, moisture => a * Math.Log(moisture) + b);
        }

        /// <summary>
        /// Creates the curve points.
        /// </summary>
        /// <param name="probeTemperature">The probe temperature.</param>
        /// <param name="moistureToVoltsFunction">The moisture to volts function.</param>
        /// <param name="curveName"></param>
        private static MoistureCurve CreateCurvePoints(string curveName, double probeTemperature, Func<double, double> moistureToVoltsFunction)
        {
            var linearizedPoints = new MoistureCurve(curveName, probeTemperature);
            linearizedPoints.MoisturePoints.Add(new MoisturePoint(0.0, 0.0));
            // The 1% voltage equals b because ln 1 = 0; in the example b ≈ -1.096, so it is raised
            // to 0.1 V.
            linearizedPoints.MoisturePoints.Add(new MoisturePoint(1.0, Math.Max(0.1, Math.Min(0.33, moistureToVoltsFunction(1.0))))); //0.1 <= x <= 0.33

            //start at the first moisture from 9% whose voltage exceeds 0.1V
            var pointMoisture = 9;
            // If no whole moisture up to 39% exceeds 0.1 V, this loop leaves pointMoisture at 40
            // and the next loop adds nothing. The curve then keeps only two points, and
            // GetErrorMessage rejects it as having too few.
            for (; pointMoisture <= 39; pointMoisture++)
            {
                if (moistureToVoltsFunction(pointMoisture) > 0.1)
                {
                    break;
                }
            }

            // Samples every 3% from the start point through 39%; starting at 9% gives 9, 12, ...,
            // 39, which is eleven points and thirteen in all.
            for (var moisture = pointMoisture; moisture <= 39; moisture += 3)
            {
                var point = new MoisturePoint(moisture, moistureToVoltsFunction(moisture));
                linearizedPoints.MoisturePoints.Add(point);
            }

            return linearizedPoints;
        }

        /// <summary>
        ///     Gets the logarithmic coefficient of the curve.
        /// </summary>
        /// <param name="wetVoltage">The wet voltage.</param>
        /// <param name="dryVoltage">The dry voltage.</param>
        /// <param name="wetMoisture">The wet moisture.</param>
        /// <param name="dryMoisture">The dry moisture.</param>
        /// <returns></returns>
        public static double GetA(double wetVoltage, double dryVoltage, double wetMoisture, double dryMoisture)
        {
            // Voltage change divided by the change in natural log of moisture; equal moistures
            // divide by zero.
            return (wetVoltage - dryVoltage) / (Math.Log(wetMoisture) - Math.Log(dryMoisture));
        }

        public static double GetB(double a, double dryVoltage, double dryMoisture)
        {
            // Intercept that makes the log curve pass through the dry reading.
            return dryVoltage - a * Math.Log(dryMoisture);
        }

        /// <summary>
        ///   Determines whether the specified curves are the same.
        /// </summary>
        /// <param name = "curve1">The first curve.</param>
        /// <param name = "curve2">The second curve.</param>
        public static bool AreSame(MoistureCurve curve1, MoistureCurve curve2)
        {
            // The static object.Equals returns true for two nulls, so the null check below still
            // runs; differing names end the comparison here.
            if (!Equals(curve1, curve2))
            {
                return false;
            }

            if (curve1 == null || curve2 == null)
            {
                return false;
            }

            //verify same probe temperature
            if (Math.Abs(curve1.CalibrationTemperature - curve2.CalibrationTemperature) > 0.001f)
            {
                return false;
            }

            // Most numeric fields must match within 0.001 (a float literal widened to double), the
            // two weights within 1, and the counts exactly.
            if (Math.Abs(curve1.EMFCoefficient - curve2.EMFCoefficient) > 0.001f)
            {
                return false;
            }

            if (Math.Abs(curve1.EMVCoefficient - curve2.EMVCoefficient) > 0.001f)
            {
                return false;
            }

            if (Math.Abs(curve1.EMZCoefficient - curve2.EMZCoefficient) > 0.001f)
            {
                return false;
            }

            if (Math.Abs(curve1.EffectiveCupVolume - curve2.EffectiveCupVolume) > 0.001f)
            {
                return false;
            }

            if (Math.Abs(curve1.FullChamberWeight - curve2.FullChamberWeight) > 1)
            {
                return false;
            }

            if (Math.Abs(curve1.FullBucketWeight - curve2.FullBucketWeight) > 1)
            {
                return false;
            }

            if (Math.Abs(curve1.TemperatureCoefficient - curve2.TemperatureCoefficient) > 0.001f)
            {
                return false;
            }

            if (curve1.ChamberInsertsCount != curve2.ChamberInsertsCount)
            {
                return false;
            }

            // The M2 offset and grain model are ignored whenever curve1 has a ScioCrop; curve2's
            // crop then has to match through the check below.
            if (Math.Abs(curve1.M2Offset - curve2.M2Offset) > 0.001f && !curve1.IsScio)
            {
                return false;
            }

            if (curve1.M2GrainModel != curve2.M2GrainModel && !curve1.IsScio)
            {
                return false;
            }

            // Null and empty crops count as the same.
            if ((curve1.ScioCrop ?? string.Empty) != (curve2.ScioCrop ?? string.Empty))
            {
                return false;
            }

            if (curve1.SampleCount != curve2.SampleCount)
            {
                return false;
            }

            //checks to make sure each point is the same order
            if (curve1.MoisturePoints.Count != curve2.MoisturePoints.Count)
            {
                return false;
            }

            // Because the counts are equal, finding every curve1 key in curve2 means both curves
            // hold the same keys; each value must match within 0.001.
            if (curve1.ConstituentOffsets.Count != curve2.ConstituentOffsets.Count)
            {
                return false;
            }
            foreach (var name in curve1.ConstituentOffsets.Keys)
            {
                if (!curve2.ConstituentOffsets.ContainsKey(name) ||
                    Math.Abs(curve1.ConstituentOffsets[name] - curve2.ConstituentOffsets[name]) > 0.001f)
                {
                    return false;
                }
            }

            // Points are compared by position in the list, not matched by value.
            for (var i = 0; i < curve1.MoisturePoints.Count; i++)
            {
                //0.01% or 0.001V Or 1V Compare, approximately equal (0.000 or 0.0010V rounded to 3 places behave as the same)
                if (curve1._moisturePoints[i] != curve2._moisturePoints[i])
                {
                    // A point that fails MoisturePoint's own 0.0005 equality still passes if
                    // moisture is within 0.01 and voltage within 0.00099. For example, (10.000,
                    // 1.2200) and (10.005, 1.2208) differ by 0.005 and 0.0008 and count as the
                    // same.
                    if (Math.Abs(curve1._moisturePoints[i].Moisture - curve2._moisturePoints[i].Moisture) > 0.01)
                    {
                        return false;
                    }

                    if (Math.Abs(curve1._moisturePoints[i].Voltage - curve2._moisturePoints[i].Voltage) > 0.00099)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        ///     Copies the specified original.
        /// </summary>
        /// <param name="copyCurve">The original.</param>
        /// <returns></returns>
        public static MoistureCurve Copy(MoistureCurve copyCurve)
        {
            // Same result as the copy constructor: the point list is new, but its MoisturePoint
            // objects are shared.
            return new MoistureCurve(copyCurve);
        }

        /// <summary>
        /// Runs the full validation again on every read.
        /// </summary>
        public bool IsInvalid { get { return !IsValid(this); } }

        public static bool IsValid(MoistureCurve curve)
        {
            // A curve is valid when GetErrorMessage finds nothing, because it returns null once
            // every check passes.
            return string.IsNullOrEmpty(GetErrorMessage(curve));
        }

        public static string GetErrorMessage(MoistureCurve curve)
        {
            // At least three points are required; two or fewer fail whatever they hold.
            if ((curve.MoisturePoints == null) || (curve.MoisturePoints.Count <= 2))
            {
                return Resource.MoistureCurve_GetErrorMessage_Insufficient_curve_points;
            }

            var firstPoint = curve.MoisturePoints.First();
            // The first point must be exactly 0% at 0 V; comparing against double.Epsilon allows
            // no practical tolerance.
            if ((firstPoint == null) || (Math.Abs(firstPoint.Moisture - 0.0) > double.Epsilon) ||
                (Math.Abs(firstPoint.Voltage - 0.0) > double.Epsilon))
            {
                return Resource.MoistureCurve_GetErrorMessage_Moisture_curve_first_point_is_not_0_volts;
            }

            var lastPoint = (MoisturePoint)null;
            foreach (var pt in curve.MoisturePoints)
            {
                if (lastPoint != null)
                {
                    // Moisture and voltage may stay the same from one point to the next but may
                    // never drop.
                    if ((lastPoint.Moisture > pt.Moisture) || (lastPoint.Voltage > pt.Voltage))
                    {
                        return Resource.MoistureCurve_GetErrorMessage_Moisture_curve_points_are_not_in_incrementing_order;
                    }
                }

                // Moisture scaled to hundredths must fit a signed 16-bit range, so it must lie
                // between -327.68 and 327.67.
                if ((pt.Moisture * 100.0 > 32767) || (pt.Moisture * 100.0 < -32768))
                {
                    return Resource.MoistureCurve_GetErrorMessage_Curve_contains_invalid_moisture_points;
                }

                // Voltage scaled to thousandths must fit the same range, so it must lie between
                // -32.768 and 32.767.
                if ((pt.Voltage * 1000.0 > 32767) || (pt.Voltage * 1000.0 < -32768))
                {
                    return Resource.MoistureCurve_GetErrorMessage_Curve_contains_invalid_voltage_points;
                }

                lastPoint = pt;
            }

            // The loop above has confirmed the order, so the first and last points are the minimum
            // and maximum.
            var minPoint = curve.MoisturePoints.First();
            var maxPoint = curve.MoisturePoints.Last();
            // Since the first point is 0%, the last must reach at least 2%, and its voltage at
            // least 0.1 V.
            if (((maxPoint.Moisture - minPoint.Moisture) < 2.0))
            {
                return Resource.MoistureCurve_GetErrorMessage_Insufficient_moisture_range;
            }

            if (((maxPoint.Voltage - minPoint.Voltage) < 0.1))
            {
                return Resource.MoistureCurve_GetErrorMessage_Insufficient_voltage_range;
            }

            // null marks a valid curve.
            return null;
        }
    }
}
