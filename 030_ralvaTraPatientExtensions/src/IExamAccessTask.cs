/*
 * Extends ITask with the access level that a task requires, exposed read-only.
 */
namespace ralvaTra.Patient.Extensions
{
    public interface IExamAccessTask : ITask
    {
        AccessLevel RequiredAccessLevel { get; } 
    }
}
