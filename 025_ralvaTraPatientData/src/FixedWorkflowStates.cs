/*
 * Gives fixed GUIDs to the built-in workflow states, plus AllStates and Import, and orders nine of
 * them through _IndexOf and _GetWorkflowStateFromIndex: Initiated 0, Scheduled 1, Recording 2,
 * Recorded 3, Uploaded 4, Pruned 5, Import 6, Reviewed 7, Archived 8. The next and previous
 * lookups, IsBefore, IsAfter and the sort comparer all work through that index. The two mapping
 * methods must therefore stay inverses of each other and cover exactly the states IsFixed accepts.
 * AllStates is not in IsFixed, so every index-based method throws for it.
 */
namespace ralvaTra.Patient.Data
{
	using System;

    /// <summary>
    /// Fixes Workflow States that are always available.
    /// </summary>
    public static class FixedWorkflowStates
    {
        /// <summary>
        /// Each getter parses the same literal every time, so values from different calls compare
        /// equal with ==.
        /// </summary>
        public static Guid Initiated
        {
            get { return new Guid("E1CC65D6-719E-4CB3-ACD3-16E4DF91EC73"); }
        }
        public static Guid Scheduled
        {
            get { return new Guid("37C78984-ADAA-446C-9693-0C1DEEDFDA96"); }
        }
        public static Guid Recording
        {
            get { return new Guid("D1D10ACB-23C5-48C6-8463-D230DDCD26C5"); }
        }
        public static Guid Recorded
        {
            get { return new Guid("E3ACC88C-AED4-445A-9A2A-95F62F01E457"); }
        }
        public static Guid Uploaded
        {
            get { return new Guid("3F95A34C-EC5B-4B7C-B1F0-B35740672C96"); }
        }
        public static Guid Pruned
        {
            get { return new Guid("DF34A4FF-4614-4C4C-B42D-B920CA287934"); }
        }
        public static Guid Reviewed
        {
            get { return new Guid("FC104FC2-4298-479A-B530-F8E4044A2CD2"); }
        }
        public static Guid Archived
        {
            get { return new Guid("2E6CE622-4AC1-4A77-A67D-9A12C5E0A190"); }
        }
        /// <summary>
        /// Not accepted by IsFixed, so IndexOf, IsBefore, IsAfter and the next and previous lookups
        /// throw for it, and the tooltip lookup returns "".
        /// </summary>
        public static Guid AllStates
        {
            get { return new Guid("61E2D50B-1C8C-42E5-A7A5-0C3BE6127EC8"); }
        }

        public static Guid Import
        {
            get { return new Guid("55EFF310-FF92-4A20-9166-26E17A99EBFB"); }
        }

        /// <summary>
        /// Guid.Empty counts as not recorded, so an unset state is grouped with the first three
        /// states; Recorded, every later state and any unknown id give false.
        /// </summary>
        public static bool IsNotRecorded(Guid workflowStateId)
        {
            return workflowStateId == Initiated
                   || workflowStateId == Scheduled
                   || workflowStateId == Recording
                   || workflowStateId == Guid.Empty;
        }

        /// <summary>
        /// Returns true if the workflow state is fixed.
        /// </summary>
        /// <param name="workflowStateId"></param>
        /// <returns></returns>
        public static bool IsFixed(Guid workflowStateId)
        {
            // AllStates, Guid.Empty and custom ids give false; this set must match the branches in
            // _IndexOf, or _IndexOf reaches its final throw.
            return workflowStateId == Initiated
                   || workflowStateId == Scheduled
                   || workflowStateId == Recording
                   || workflowStateId == Recorded
                   || workflowStateId == Uploaded
                   || workflowStateId == Pruned
                   || workflowStateId == Reviewed
                   || workflowStateId == Import
                   || workflowStateId == Archived;
        }

        /// <summary>
        /// Pruned is the only state flagged optional; no IsFixed check is made, so any other id,
        /// fixed or not, gives false.
        /// </summary>
        public static bool IsFixedOptional(Guid workflowStateId)
        {
            return workflowStateId == Pruned;
        }

        /// <summary>
        /// Throws InvalidOperationException for ids that are not fixed, like _IndexOf.
        /// </summary>
        public static int IndexOf(Guid WorkflowStateId)
        {
            return _IndexOf(WorkflowStateId);
        }

        /// <summary>
        /// Has the shape of a Comparison&lt;Guid&gt; for sorting: fixed states go before custom
        /// ones, and two custom states compare equal, so their order is left to the sort. For
        /// example, (Uploaded, Scheduled) compares 4 with 1 and returns 1, so Scheduled sorts
        /// first.
        /// </summary>
        public static int SortWorkflowsFixedFirst(Guid x, Guid y)
        {
            if (!IsFixed(x) && !IsFixed(y))
            {
                return 0;
            }
            if (!IsFixed(x) && IsFixed(y))
            {
                return 1;
            }
            if (IsFixed(x) && !IsFixed(y))
            {
                return -1;
            }
            return _IndexOf(x) < _IndexOf(y) ? -1 : 1;
        }

        private static int _IndexOf(Guid fixedWorkflowStateId)
        {
            // The IsFixed check gives custom ids InvalidOperationException; the
            // NotImplementedException at the end is reached only if IsFixed accepts a state that
            // has no branch here.
            if (!IsFixed(fixedWorkflowStateId))
            {
                throw new InvalidOperationException("State must be fixed in order to get index");
            }
            if (fixedWorkflowStateId == Initiated)
            {
                return 0;
            }
            if (fixedWorkflowStateId == Scheduled)
            {
                return 1;
            }
            if (fixedWorkflowStateId == Recording)
            {
                return 2;
            }
            if (fixedWorkflowStateId == Recorded)
            {
                return 3;
            }
            if (fixedWorkflowStateId == Uploaded)
            {
                return 4;
            }
            if (fixedWorkflowStateId == Pruned)
            {
                return 5;
            }
            if (fixedWorkflowStateId == Import)
            {
                return 6;
            }
            if (fixedWorkflowStateId == Reviewed)
            {
                return 7;
            }
            if (fixedWorkflowStateId == Archived)
            {
                return 8;
            }
            throw new NotImplementedException("Unknown fixed state!");
        }

        /// <summary>
        /// Inverse of _IndexOf; any index outside 0 to 8 throws NotImplementedException.
        /// </summary>
        private static Guid _GetWorkflowStateFromIndex(int index)
        {
            switch (index)
            {
                case 0:
                    return Initiated;
                case 1:
                    return Scheduled;
                case 2:
                    return Recording;
                case 3:
                    return Recorded;
                case 4:
                    return Uploaded;
                case 5:
                    return Pruned;
                case 6:
                    return Import;
                case 7:
                    return Reviewed;
                case 8:
                    return Archived;
                default:
                    throw new NotImplementedException("Unknown workflow state index!");
            }
        }

        /// <summary>
        /// Gets the next state for a fixed workflow state.
        /// </summary>
        /// <param name="fixedWorkflowStateId"></param>
        /// <returns></returns>
        public static Guid? GetNextFixedWorkflowState(Guid fixedWorkflowStateId)
        {
            if (!IsFixed(fixedWorkflowStateId))
            {
                throw new InvalidOperationException("Workflow must be fixed!");
            }

            // For example, Pruned gives index 5, so the next state is Import at 6.
            var index = _IndexOf(fixedWorkflowStateId);
            // 8 is Archived, the last index; this bound must move if a state is appended after it.
            if (index >= 8)
            {
                return null;
            }
            return _GetWorkflowStateFromIndex(index + 1);
        }

        /// <summary>
        /// Gets the previous state for a fixed workflow state.
        /// </summary>
        /// <param name="fixedWorkflowStateId"></param>
        /// <returns></returns>
        public static Guid? GetPreviousFixedWorkflowState(Guid fixedWorkflowStateId)
        {
            if (!IsFixed(fixedWorkflowStateId))
            {
                throw new InvalidOperationException("Workflow must be fixed!");
            }

            var index = _IndexOf(fixedWorkflowStateId);
            // Initiated at index 0 has no predecessor, so null is returned.
            if (index <= 0)
            {
                return null;
            }
            return _GetWorkflowStateFromIndex(index - 1);
        }

        public static bool IsBefore(Guid fixedWorkflowStateId, Guid comparedToFixedWorkflowStateId)
        {
            if (!IsFixed(fixedWorkflowStateId) || !IsFixed(comparedToFixedWorkflowStateId))
            {
                throw new InvalidOperationException("Both states must be fixed!");
            }
            // The comparison is strict, so a state is neither before nor after itself.
            return _IndexOf(fixedWorkflowStateId) < _IndexOf(comparedToFixedWorkflowStateId);
        }

        public static bool IsAfter(Guid fixedWorkflowStateId, Guid comparedToFixedWorkflowStateId)
        {
            if (!IsFixed(fixedWorkflowStateId) || !IsFixed(comparedToFixedWorkflowStateId))
            {
                throw new InvalidOperationException("Both states must be fixed!");
            }
            return _IndexOf(fixedWorkflowStateId) > _IndexOf(comparedToFixedWorkflowStateId);
        }

        public static string GetWorkflowToolTipResourceStringKey(Guid fixedWorkflowStateId)
        {
            // No IsFixed check is made here; AllStates, Guid.Empty and unknown ids fall through to
            // the empty string.
            if (fixedWorkflowStateId == Initiated)
            {
                return "InitiatedWorkflowTooltipString";
            }
            if (fixedWorkflowStateId == Scheduled)
            {
                return "ScheduledWorkflowTooltipString";
            }
            if (fixedWorkflowStateId == Recording)
            {
                return "RecordingWorkflowTooltipString";
            }
            if (fixedWorkflowStateId == Recorded)
            {
                return "RecordedWorkflowTooltipString";
            }
            if (fixedWorkflowStateId == Uploaded)
            {
                return "UploadedWorkflowTooltipString";
            }
            if (fixedWorkflowStateId == Pruned)
            {
                return "PrunedWorkflowTooltipString";
            }
            if (fixedWorkflowStateId == Reviewed)
            {
                return "ReviewedWorkflowTooltipString";
            }
            if (fixedWorkflowStateId == Archived)
            {
                return "ArchivedWorkflowTooltipString";
            }
            if (fixedWorkflowStateId == Import)
            {
                return "ImportTooltipString";
            }
            return "";
        }
    }
}
