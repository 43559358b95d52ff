/*
 * A label that carries a trace name and prints as "name: content", with an empty content part when
 * Content is null.
 */
using System.Windows.Controls;

namespace ralvaTra.Signum.Controls.TraceControls
{
    public class NumericalTraceLabel : Label
    {
        static NumericalTraceLabel()
        {
        }

        public string TraceName { get; set; }

        public override string ToString()
        {
            return TraceName + ": " + Content?.ToString();
        }
    }
}
