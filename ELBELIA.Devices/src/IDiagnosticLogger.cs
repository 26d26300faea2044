/*
 * Builds a header from diagnostic names, writes it, and logs rows as string-to-string dictionaries
 * in a given style.
 */
using System.Collections.Generic;

namespace ELBELIA.Devices
{
    public interface IDiagnosticLogger
    {
        DiagnosticLoggerStyle Style { get; }

        void AddDiagnosticNameToHeader(string name);
        void LogData(Dictionary<string, string> data);
        void WriteHeader();
    }
}
