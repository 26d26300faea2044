/*
 * Runs a Python calibration script end to end through ScriptedCalibrator and checks the typing of
 * PythonEngineWrapper.TryGetMember. The script defines two CalibrationState classes and a
 * ScaleCalibration class. Its start method returns the first state, and its complete method writes
 * to device.Reading. mass comes from a variable added to the runner and factor from a header line,
 * so both are registered before the calibrator is built. The test follows the states through
 * Transition, checks the reading and the tare flag, then checks that cancelling fails for a class
 * with no cancel method.
 */
using System.IO;
using ELBELIA.Devices;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Scripting;
using Xunit;

namespace Tests.Scripting
{
    public class ScriptedCalibratorTests
    {
        /// <summary>
        /// Weigh's message embeds mass, and complete_calibration sets the reading to mass times
        /// factor, so mass 500 and factor 2 give 1000.
        /// </summary>
        private const string Script = @"
class Weigh(CalibrationState):
    def __init__(self):
        self.Message = 'Place ' + str(mass) + ' g'
    @property
    def CanTransition(self):
        return True
    def Transition(self):
        return CalibrationStateTransition(Done())

class Done(CalibrationState):
    def __init__(self):
        self.Message = 'Done'
    @property
    def CanTransition(self):
        return False
    def Transition(self):
        return None

class ScaleCalibration(object):
    tare_on_completion = True
    def start_calibration(self):
        return Weigh()
    def complete_calibration(self):
        device.Reading = mass * factor
";

        [Fact]
        public void PythonCalibrationRunsThroughItsStatesAndCancelNeedsItsMethod()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            try
            {
                var file = Path.Combine(folder, "scale.py");
                File.WriteAllText(file, Script);
                using var runner = new DeviceScriptRunner("Meter");
                var meter = new Meter(runner);
                runner.AddVariable(new ScriptVariable("mass", 500));
                runner.Header.Add("factor = 2");
                // ClassName picks which class in the file the calibrator uses.
                var calibrator = new ScriptedCalibrator(new ScriptConfiguration(file, new DeviceDebugLogger()) { ClassName = "ScaleCalibration" }, "Scale", meter);

                var start = calibrator.StartCalibration();
                Assert.Equal("Place 500 g", start.Message);
                Assert.True(start.CanTransition);
                // Transition wraps the next state, Done, whose CanTransition is false, so the
                // chain ends there.
                var next = start.Transition().NextState;
                Assert.Equal(("Done", false), (next.Message, next.CanTransition));
                calibrator.CompleteCalibration();
                Assert.Equal(1000.0, meter.Reading);
                Assert.True(calibrator.TareOnCompletion);

                calibrator.StartCalibration();
                // ScaleCalibration defines no cancel_calibration, so cancelling raises
                // CalibrationException, and the next StartCalibration checks that a start still
                // works after that failure.
                Assert.Throws<CalibrationException>(() => calibrator.CancelCalibration());
                calibrator.StartCalibration();
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TypedTryGetMemberIsFalseForAValueOfAnotherType()
        {
            var engine = new PythonEngineWrapper();
            // Creates an instance of an ad hoc Python class whose attribute holds the int 1.
            object calibration = engine.Engine.Execute("type('Scale', (object,), {'tare_on_completion': 1})()");
            // Asking for a bool fails even though 1 is truthy in Python, while asking for an int
            // succeeds.
            Assert.False(engine.TryGetMember(calibration, "tare_on_completion", out bool tare));
            Assert.True(engine.TryGetMember(calibration, "tare_on_completion", out int value) && value == 1);
        }
    }
}
