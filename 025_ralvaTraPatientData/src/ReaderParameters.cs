using System.Linq;
using System.Runtime.Serialization;

namespace ralvaTra.Patient.Data
{
    /// <summary>
    /// Start options of the reader, passed to IOpenExam.OpenExam and along the launch states.
    /// </summary>
    [DataContract]
    public class ReaderParameters
    {
        [DataMember]
        public bool IsMoveExamToReviewedWorkflowStateRequested { get; set; }

        [DataMember]
        public bool IsSelfContainedMode { get; set; }

        public ReaderParameters()
        {
        }

        /// <summary>
        /// Takes the options of the first ReaderParameters among the launch states, if any.
        /// </summary>
        public ReaderParameters(params object[] states)
        {
            if (states != null)
                Copy(states.OfType<ReaderParameters>().FirstOrDefault());
        }

        public void Copy(ReaderParameters other)
        {
            if (other == null)
                return;
            IsMoveExamToReviewedWorkflowStateRequested = other.IsMoveExamToReviewedWorkflowStateRequested;
            IsSelfContainedMode = other.IsSelfContainedMode;
        }
    }
}
