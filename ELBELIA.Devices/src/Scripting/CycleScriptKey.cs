/*
 * Pairs a cycle script type with an observer number as a value-equality key. Two keys are equal
 * when both fields match, and the hash is built from the same two fields so it agrees with
 * equality.
 */
namespace ELBELIA.Devices.Scripting
{
    internal class CycleScriptKey
    {
        public CycleScriptKey(CycleScriptType cycleScriptType, int observer)
        {
            CycleScriptType = cycleScriptType;
            Observer = observer;
        }

        public CycleScriptType CycleScriptType { get; set; }

        public int Observer { get; set; }

        public bool Equals(CycleScriptKey other)
        {
            // A null argument is never equal. The type field is compared through object.Equals,
            // the observer by plain integer equality.
            return !ReferenceEquals(other, null) && Equals(other.CycleScriptType, CycleScriptType) && other.Observer == Observer;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Only an exact type match is accepted, so an instance of a derived type never equals
            // a CycleScriptKey.
            if (obj.GetType() != typeof (CycleScriptKey))
            {
                return false;
            }
            return Equals((CycleScriptKey)obj);
        }

        public override int GetHashCode()
        {
            return (CycleScriptType.GetHashCode() * 397) ^ Observer;
        }

        public static bool operator ==(CycleScriptKey left, CycleScriptKey right)
        {
            // The static object.Equals handles null on either side before it reaches the
            // overridden Equals, so comparing two null keys gives true.
            return Equals(left, right);
        }

        public static bool operator !=(CycleScriptKey left, CycleScriptKey right)
        {
            return !Equals(left, right);
        }
    }
}
