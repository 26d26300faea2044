/*
 * Pairs a name with a non-null object that the runner sets as a global in each script scope; both
 * are fixed at construction because their setters are private.
 */
using System;
using System.ComponentModel;

namespace ELBELIA.Devices.Scripting
    {
    public class ScriptVariable
        {
        [Localizable(false)]
        public ScriptVariable(string variableName, object value)
            {
            // An empty name also throws ArgumentNullException rather than ArgumentException.
            if (string.IsNullOrEmpty(variableName))
                {
                throw new ArgumentNullException("variableName");
                }

            if (value == null)
                {
                throw new ArgumentNullException("value");
                }

            this.VariableName = variableName;
            this.VariableObject = value;
            }

        public string VariableName
            {
            get;
            private set;
            }

        public object VariableObject
            {
            get;
            private set;
            }
        }
    }
