/*
 * Holds one moisture/voltage pair of a calibration curve, serialized by XmlSerializer in its own
 * namespace. Equality is approximate: two points are equal when both values differ by less than
 * about 0.0005. The operators go through object.Equals, so nulls compare without throwing.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Stores the Moisture and Voltage point.
    /// </summary>
    [XmlRootAttribute(ElementName = "MoisturePoint", Namespace = "urn:velviza:alta:moisturepoint", IsNullable = false)]
    [Serializable]
    public class MoisturePoint
    {
        private double _moisture;
        private double _voltage;

        /// <summary>
        /// Public parameterless constructor needed by XmlSerializer.
        /// </summary>
        public MoisturePoint() { }

        public MoisturePoint(double moisture, double voltage)
        {
            Moisture = moisture;
            Voltage = voltage;
        }

        /// <summary>
        /// Gets or sets the moisture.
        /// </summary>
        /// <value>The moisture.</value>
        public double Moisture
        {
            get { return _moisture; }
            set
            {
                _moisture = value;
            }
        }

        /// <summary>
        /// Gets or sets the voltage.
        /// </summary>
        /// <value>The voltage.</value>
        public double Voltage
        {
            get { return _voltage; }
            set
            {
                _voltage = value;
            }
        }

        public static bool operator ==(MoisturePoint left, MoisturePoint right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(MoisturePoint left, MoisturePoint right)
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

            // Requires the exact type, so derived types never compare equal.
            if (obj.GetType() != typeof(MoisturePoint))
            {
                return false;
            }

            return Equals((MoisturePoint)obj);
        }

        public override int GetHashCode()
        {
            // Equals allows a tolerance, so points that are equal must share one hash code.
            return 0;
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            // Ends with a newline so MoistureCurve.ToString can append points one after another.
            stringBuilder.AppendFormat("Moisture: {0}; Voltage: {1}{2}", Moisture, Voltage, Environment.NewLine);
            return stringBuilder.ToString();
        }

        public bool Equals(MoisturePoint other)
        {
            //0.001 / 2 as max deviation to still be considered the same = 0.0005
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Example: (10.0, 1.2200) and (10.0003, 1.2204) are equal. The tolerance is not
            // transitive: (10.0, 1.2200) equals (10.0, 1.2204), and that equals (10.0, 1.2208),
            // yet the first and third differ by 0.0008.
            if (Math.Abs(other.Moisture - Moisture) < 0.0005f && Math.Abs(other.Voltage - Voltage) < 0.0005f)
            {
                return true;
            }

            return false;
        }
    }
}
