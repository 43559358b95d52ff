/*
 * Flags for groups of static data to reload; each member is a distinct bit, so hints combine with
 * bitwise OR.
 */
using System;

namespace ralvaTra.Patient.ViewModels
{
    /// <summary>
    /// What PatientStateManager.RefreshStaticData reloads; one flag per group of static data, All for every group.
    /// </summary>
    [Flags]
    public enum RefreshHint
    {
        Beds = 1 << 0,
        ExamTypes = 1 << 1,
        WorkflowStates = 1 << 2,
        PopulatedWorkflowStates = 1 << 3,
        Users = 1 << 4,
        User = 1 << 5,
        UserGroup = 1 << 6,
        UsersGroupRefresh = 1 << 7,
        RefreshUsers = 1 << 8,
        Role = 1 << 9,
        Sites = 1 << 10,
        RefreshSites = 1 << 11,
        ReportTypes = 1 << 12,
        Applications = 1 << 13,
        ApplicationTypes = 1 << 14,
        Exams = 1 << 15,
        HL7 = 1 << 16,
        HL7MessageType = 1 << 17,
        HL7ValidateMessage = 1 << 18,
        DatabaseHL7Refreshed = 1 << 19,
        UserLogin = 1 << 20,
        LoginViewModel = 1 << 21,
        StaticDataRefreshed = 1 << 22,
        Patient = 1 << 23,
        /// <summary>
        /// All sets bits 0 through 23, covering every member above; a flag past bit 23 needs this
        /// mask widened.
        /// </summary>
        All = (1 << 24) - 1
    }
}
