/*
 * Names one workflow state with its Guid and a numeric Index, as returned by
 * ICentrum.GetAllWorkflowStates.
 */
namespace CentrumAPI
{
    public class WorkflowStateData
    {
        public System.Guid WorkflowStateId { get; set; }
        public int Index { get; set; }
        public string Name { get; set; }
    }
}
