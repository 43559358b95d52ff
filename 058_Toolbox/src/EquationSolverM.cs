/// <summary>
/// Holds no state; its only constructor sets nothing.
/// </summary>
public class EquationSolverM
{
    public EquationSolverM()
    {
    }
}
