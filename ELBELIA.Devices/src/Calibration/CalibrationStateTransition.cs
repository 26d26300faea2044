/*
 * Carries the outcome of one calibration step: either the next state, or an error message and
 * exception, with the other properties left null. The IronPython-exception form stores the wrapped
 * CLR exception and builds a message from the given text, the Python exception and one file:line
 * method line per script stack frame.
 */
using System;
using System.Text;
using static IronPython.Runtime.Exceptions.PythonExceptions;

namespace ELBELIA.Devices.Calibration
{
    public class CalibrationStateTransition
    {
        public CalibrationStateTransition(ICalibrationState nextState)
        {
            NextState = nextState;
        }

        public CalibrationStateTransition(string errorMessage, Exception exception)
        {
            ErrorMessage = errorMessage;
            Exception = exception;
        }

        public CalibrationStateTransition(string errorMessage, BaseException exception)
        {
            Exception = exception.clsException;
            // Reads the frames from the CLR exception assigned just above, so these two lines must
            // stay in this order.
            Microsoft.Scripting.Runtime.DynamicStackFrame[] frames = IronPython.Runtime.Operations.PythonOps.GetDynamicStackFrames(Exception);
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(errorMessage);
            sb.AppendLine(exception.ToString());
            foreach (var df in frames)
            {
                sb.AppendFormat("{0}:{1} {2}", df.GetFileName(), df.GetFileLineNumber(), df.GetMethodName());
                sb.AppendLine();
            }

            ErrorMessage = sb.ToString();
        }

        public string ErrorMessage { get; private set; }

        public Exception Exception { get; private set; }

        public ICalibrationState NextState { get; private set; }
    }
}
