/*
 * Checks that / and * are evaluated left to right: with {1}=45 and {2}=60, 45/60 gives 0.75 and
 * times 100 gives 75, not 45/6000.
 */
using ralvaTra.Patient.Reports.Parser;
using Xunit;

namespace ralvaTra.Patient.Reports.Tests
{
    public class FormulaOrderTests
    {
        [Fact]
        public void DivisionThenMultiplicationIsEvaluatedLeftToRight()
        {
            // 45 of 60 as a percentage is 75.
            var calculator = new FormulaCalculator("{1}/{2}*100", new[] { 45.0, 60.0 });

            Assert.Equal(75.0, calculator.Calc(), 6);
        }
    }
}
