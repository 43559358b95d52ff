/*
 * Yes/No/N/A answer whose Description attributes supply its display text.
 */
using System.ComponentModel;

namespace ralvaTra.Signum.Data
{
    public enum CriteriaMet
    {
        [Description("Yes")]
        Yes,
        [Description("No")]
        No,
        [Description("N/A")]
        NA
    }
}
