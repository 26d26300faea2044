using System;
using ELBELIA.Utilities;

namespace ELBELIA.Devices {
    /// <summary>
    /// A description of a device parameter.
    /// </summary>
    public class DeviceParameter {
        /// <summary>
        /// Gets or sets the key used to uniquely identify the parameter.
        /// </summary>
        /// <value>
        /// The parameter key.
        /// </value>                                                                    
        public string ParameterKey {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the minimum valid value.
        /// </summary>
        /// <value>
        /// The minimum valid value.
        /// </value>
        public string MinimumValidValue {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the maximum valid value.
        /// </summary>
        /// <value>
        /// The maximum valid value.
        /// </value>
        public string MaximumValidValue {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the parameter is read-only, meaning it can only be set to a single, defined value.
        /// </summary>
        /// <value><c>true</c> if the parameter is read only; otherwise, <c>false</c>.</value>
        public bool IsReadOnly {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the value type of the parameter.
        /// </summary>
        /// <value>
        /// The value type.
        /// </value>
        public DeviceParameterValueType ValueType {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the unit of measure for the parameter.
        /// </summary>
        /// <value>
        /// The unit of measure.
        /// </value>
        public DeviceUnitOfMeasure UnitOfMeasure {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the default interlock comparison.
        /// </summary>
        /// <value>
        /// The default interlock comparison.
        /// </value>
        public ConditionCompareFunction? DefaultInterlockComparison {
            get;
            set;
        }
    }
}
