/*
 * Serializable settings record for a perspective: the ids of the items that make it up, plus its
 * identity and sync members. Equals compares the name and the item ids, GetHashCode uses only
 * PerspectiveId, and Duplicate gives a copy with a fresh id and a copy name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ralvaTra.Patient.Data;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// A viewing setup for review or acquisition: which montages, event palettes, layouts,
    /// overview setup, amplifier setup, label system, photic program and timebase go together,
    /// and which user groups may use it.
    /// </summary>
    [DataContract]
    public partial class Perspective : MembershipInfoBase, ISettingsInfo, ISyncable
    {
        /// <summary>
        /// DataContract deserialization does not run this constructor, so MontageIds can still be
        /// null; Equals treats null as an empty array.
        /// </summary>
        public Perspective(Guid perspectiveId, IEnumerable<Guid> permittedUserGroupIds = null) : base(permittedUserGroupIds)
        {
            PerspectiveId = perspectiveId;
            MontageIds = new Guid[0];
        }

        /// <summary>The built-in Reader perspective (the users' default).</summary>
        public static readonly Guid ReaderPerspectiveId = Toolbox.Utils.DefaultUserSetting.ReaderPerspectiveId;

        [DataMember] public Guid PerspectiveId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public Guid MontageId { get; set; }
        [DataMember] public Guid[] MontageIds { get; set; }
        [DataMember] public Guid EventPaletteId { get; set; }
        [DataMember] public Guid? OperatorViewEventPaletteId { get; set; }
        [DataMember] public Guid? PatientViewEventPaletteId { get; set; }
        [DataMember] public AllChannelControl AllChannelControl { get; set; }
        [DataMember] public Guid OverviewSetupId { get; set; }
        [DataMember] public Guid LayoutId { get; set; }
        [DataMember] public Guid SecondLayoutId { get; set; }
        [DataMember] public Timebase Timebase { get; set; }
        [DataMember] public Guid AmplifierSetupId { get; set; }
        [DataMember] public Guid PerspectiveTypeId { get; set; }
        [DataMember] public Guid LabelSystemId { get; set; }
        [DataMember] public Guid? PhoticProgramId { get; set; }
        [DataMember] public DateTime? LastUpdated { get; set; }
        [DataMember] public Guid? UserId { get; set; }
        [DataMember] public Guid? LastUpdatedUserId { get; set; }

        public Guid InfoType
        {
            get { return InfoTypes.PerspectiveInfo; }
        }

        public string UniqueId
        {
            get { return PerspectiveId.ToString(); }
        }

        /// <summary>
        /// Through ISyncable the id is a Guid, not a string; setting it throws
        /// NotSupportedException, so only construction, deserialization or PerspectiveId changes
        /// the id.
        /// </summary>
        Guid ISyncable.UniqueId
        {
            get { return PerspectiveId; }
            set { throw new NotSupportedException(); }
        }

        public void PreApply() { }

        /// <summary>
        /// The copy gets a new PerspectiveId and a copy name, so it neither equals nor hashes like
        /// its source.
        /// </summary>
        public override object Duplicate()
        {
            Perspective perspective = base.Duplicate() as Perspective;
            perspective.PerspectiveId = Guid.NewGuid();
            perspective.Name = NamingHelper.CreateCopyOfName(Name);
            return perspective;
        }

        public override bool Equals(object obj)
        {
            Perspective other = obj as Perspective;
            // AllChannelControl, Timebase, LastUpdated, UserId, LastUpdatedUserId and the user
            // groups are left out. MontageIds are compared in order, so {A, B} and {B, A} differ,
            // while null and empty match.
            return other != null && other.PerspectiveId == PerspectiveId && other.Name == Name && other.MontageId == MontageId
                && (other.MontageIds ?? new Guid[0]).SequenceEqual(MontageIds ?? new Guid[0]) && other.EventPaletteId == EventPaletteId
                && other.OperatorViewEventPaletteId == OperatorViewEventPaletteId && other.PatientViewEventPaletteId == PatientViewEventPaletteId
                && other.OverviewSetupId == OverviewSetupId && other.LayoutId == LayoutId && other.SecondLayoutId == SecondLayoutId
                && other.AmplifierSetupId == AmplifierSetupId && other.PerspectiveTypeId == PerspectiveTypeId && other.LabelSystemId == LabelSystemId
                && other.PhoticProgramId == PhoticProgramId;
        }

        public override int GetHashCode()
        {
            // Hashing only PerspectiveId stays consistent with Equals, because equal perspectives
            // share that id.
            return PerspectiveId.GetHashCode();
        }

        public override string ToString()
        {
            // Returns Name, which is null until a name is set.
            return Name;
        }
    }
}
