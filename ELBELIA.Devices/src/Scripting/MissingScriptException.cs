/*
 * ScriptHelper throws this when a required script file is still absent after it has tried copying
 * in the default. It has the usual four exception constructors, and the protected one rebuilds the
 * exception during deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Devices.Scripting
{
    /// <summary>
    /// Thrown when an expected script was not found.
    /// </summary>
    [Serializable]
    public class MissingScriptException : Exception
    {
        public MissingScriptException()
        {
        }

        public MissingScriptException(string message)
            : base(message)
        {
        }

        public MissingScriptException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected MissingScriptException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
