using System;
using ralvaTra.Patient.Reports.Parser;
using Xunit;

namespace ralvaTra.Patient.Reports.Tests
{
    /// <summary>
    /// DocumentManager.AddValues fills InlineField runs of a FlowDocument (WPF, which does not run
    /// under Mono) and computes each InlineFormula from its parameter values with FormulaCalculator.
    /// These tests run that computation with the values a template's parameters would get.
    /// </summary>
    public class FormulaTests
    {
        [Fact]
        public void FormulaFieldIsComputedFromItsParameterValues()
        {
            // Weight 70 kg and height 1.75 m give a body mass index of 22.86.
            var calculator = new FormulaCalculator("{1} / ({2} * {2})", new[] { 70.0, 1.75 });

            Assert.Equal(22.857, calculator.Calc(), 3);
        }

        [Fact]
        public void BracketedSumIsComputedBeforeTheProduct()
        {
            var calculator = new FormulaCalculator("({1}+{2})*4", new[] { 2.0, 3.0 });

            Assert.Equal(20.0, calculator.Calc(), 6);
        }

        [Fact]
        public void PlaceholderWithoutAValueThrows()
        {
            var calculator = new FormulaCalculator("{1}+{3}", new[] { 2.0, 3.0 });

            Assert.Throws<ArgumentOutOfRangeException>(() => calculator.Calc());
        }
    }
}
