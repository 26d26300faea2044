using SELVEREN.Common.Units;
using Xunit;

namespace Tests.Common
{
    public class UnitTests
    {
        [Fact]
        public void ConvertsPoundsToKilogramsAndNamesUnitsFromResources()
        {
            Assert.Equal(0.90718474, UnitConverter.ConvertValue(2.0, Unit.Pounds, Unit.Kilograms), 8);
            Assert.Equal("kg", Unit.Kilograms.ToShortString());
        }
    }
}
