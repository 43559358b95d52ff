/*
 * Maps fixed Guid keys to the CLR types of the payloads they label, and answers membership
 * questions about those keys. Each public static readonly Guid names one kind of info. The private
 * list _infoTypes pairs some of them, plus five keys from ExtensionInfoTypes, with a type. IsInfo,
 * TryGetCacheTypeFromInfoType, GetTypeIdFromType and GetCacheTypeFromInfoType scan that list
 * linearly, so a key declared here but left out of the list is unknown to them. _vitalSignsInfos
 * and the three keys tested in IsAnalysisInfo classify keys apart from the type list, and all
 * state is static and shared process-wide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralvaTra.Patient.Extensions;
using ralvaTra.Patient.Data;
using ralvaTra.Signum.Data.Packets;

namespace ralvaTra.Signum.Data
{
    /// <summary>
    /// Holds no instance state. The Guid fields are static readonly because a Guid cannot be const,
    /// so their values are assigned when the type initializer runs, before any member is first
    /// used.
    /// </summary>
    public static class InfoTypes
    {        
        /// <summary>
        /// The access level (as the int IPatientData.RequestAccess takes) an outside client asks
        /// for to read an exam's annotations.
        /// </summary>
        public const int Annotation = (int)AccessLevel.Read;

        /// <summary>
        /// Returns true when at least one entry in _infoTypes carries this Guid; unlike the
        /// SingleOrDefault lookups below it does not throw if a key is listed twice. Keys declared
        /// as fields but absent from the list, such as ExamId, ChannelCount or SleepAnalysisInfo,
        /// give false.
        /// </summary>
        public static bool IsInfo(Guid id)
        {
            return _infoTypes.Count(t => t.Item1 == id) > 0;
        }       

        /// <summary>
        /// Tests only the five keys in _vitalSignsInfos. The four VitalSigns_StratusAmp_* keys are
        /// not in that set, so IsVitalSignsInfo(VitalSigns_StratusAmp_Write) returns false even
        /// though that key has an entry in _infoTypes.
        /// </summary>
        public static bool IsVitalSignsInfo(Guid id)
        {
            return _vitalSignsInfos.Contains(id);
        }

        /// <summary>
        /// Non-throwing, non-logging form of GetCacheTypeFromInfoType: an unknown key sets result
        /// to null and returns false. Example: MontageInfo yields true with result typeof(Montage);
        /// ExamId yields false with result null.
        /// </summary>
        public static bool TryGetCacheTypeFromInfoType(Guid infoType, out Type result)
        {
            // SingleOrDefault keeps scanning after the first match to confirm there is no second
            // one, and throws InvalidOperationException if the key appears in two entries.
            var foundInfo = _infoTypes.SingleOrDefault(t => t.Item1 == infoType);
            // Tuple is a reference type, so SingleOrDefault returns null when no entry matches;
            // this test depends on that.
            if (foundInfo == null)
            {
                result = null;
                return false;
            }
            result = foundInfo.Item2;
            return true;
        }

        /// <summary>
        /// Reverse lookup from a payload type to its key, matched by exact Type equality, so a
        /// subclass of a registered type does not match. Example: typeof(Hypnograms) returns
        /// HypnogramInfo. A null type throws ArgumentNullException, an unregistered type
        /// NotImplementedException, and a type listed under two keys InvalidOperationException from
        /// SingleOrDefault.
        /// </summary>
        public static Guid GetTypeIdFromType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type", "type must not be null");
            }
            var foundInfo = _infoTypes.SingleOrDefault(t => t.Item2 == type);
            if (foundInfo == null)
            {
                // The message carries only the short type name without its namespace, so
                // same-named types from different namespaces, such as the several *Info types,
                // read alike here.
                throw new NotImplementedException("Unrecognized info: " + type.Name);
            }
            return foundInfo.Item1;
        }


        /// <summary>
        /// Each field names one kind of info by a fixed Guid. The lookups compare by value, so
        /// changing any digit means data tagged with the old value is no longer matched by IsInfo
        /// or the type lookups.
        /// </summary>
        public static readonly Guid AmplifierDescription = new Guid("3856653F-D014-4C37-86C6-319034C9C39E");
        public static readonly Guid AmplifierSetup = new Guid("B31EBAA4-158C-47CC-A9A2-E5E2B5F6ADEC");
        public static readonly Guid VideoDescription = new Guid("0D293776-12CB-46A3-BE59-51D0CB7C0B37");
        public static readonly Guid ChannelsDescriptionsInfo = new Guid("A0AD6A46-88FC-4E5B-9F83-3973F0B70592");
        public static readonly Guid DisplayInfo = new Guid("FA401488-53B9-4209-A292-B5C0E5A36F31");
        public static readonly Guid LabelInfo = new Guid("2809DA5A-0AA9-4458-A2A6-6BF40DA5D29E");
        public static readonly Guid LabelCollectionInfo = new Guid("74B36068-C2D7-4ED5-84C3-87ED7A702174");
        public static readonly Guid LabelCombinationInfo = new Guid("9A4442A4-79B0-45b2-B617-949FFF215E57");
        public static readonly Guid LabelCombinationItemInfo = new Guid("5155C151-5372-4287-A12C-1472A4E3251A");
        public static readonly Guid SeriesDescriptionInfo = new Guid("F75DB957-FD2A-4333-92A4-47D36A08C7E6");
        public static readonly Guid CameraSettingInfo = new Guid("8F31DA0D-AC4C-49A9-B220-B2526C88E8C2");
        public static readonly Guid MontageInfo = new Guid("5382B216-1FD3-4a83-8BAB-BCD66AF98603");
        public static readonly Guid EventTypeInfo = new Guid("4F975262-26AF-45fd-971E-FC837DAFE9C7");
        public static readonly Guid EventTypeCollectionInfo = new Guid("C90C7596-BB3A-4F7D-A9A3-684BFDC8FABA");
        public static readonly Guid EventTypeEnumerationInfo = new Guid("9FC5983F-D06E-44CD-8112-D556B2A36B19");
        public static readonly Guid EventPaletteInfo = new Guid("79B62948-4204-49BB-A6C3-3148D5E3F348");
        public static readonly Guid EventCategoryInfo = new Guid("FF744FE8-85D4-422f-8CDB-A4FC33336F91");
        public static readonly Guid EventPriorityInfo = new Guid("1A48D0B5-F3EB-476e-BC44-244E5472853E");
        public static readonly Guid AllChannelInfo = new Guid("79EF10EB-BC88-428C-9938-B56A6C5ED16E");
        public static readonly Guid FilterInfo = new Guid("7592E44F-B3EE-42B2-B613-69DA8480B7EE");
        public static readonly Guid FilterGroupInfo = new Guid("9B12E1DF-A5D0-40A5-824E-9C35C9CE3F27");
        public static readonly Guid MontageDisplayParameterInfo = new Guid("0A91BD8C-1F81-41A5-A507-3A03AFDA8D80");
        public static readonly Guid TraceInfo = new Guid("5129F5DB-2075-4754-A38C-8F061C7C0C87");
        public static readonly Guid TraceCombinationInfo = new Guid("96048152-5B9A-4E32-9100-B2AFD58F3FD9");
        public static readonly Guid SpectrumInfo = new Guid("8D0B0518-3921-465D-9E18-82ACCCB3039C");
        public static readonly Guid PerspectiveInfo = new Guid("96A9D23E-BCAB-4EB1-94A3-387BDB35A7B0");
        public static readonly Guid ConfigMontageCollection = new Guid("17317E0C-B637-4A10-A631-E8040F82A3E1");
        public static readonly Guid PatientId = new Guid("3C7F2BAB-E12D-4126-8F5A-E92067350D80");
        public static readonly Guid ExamId = new Guid("9AB0B645-850A-45AD-BFB0-CCB73AF16A2E");
        public static readonly Guid ChannelCount = new Guid("F8B631CE-AE67-4C8A-B45C-AF7D00D53E53");
        public static readonly Guid Segments = new Guid("FAB03FED-9F6E-4a36-8723-8CF6F3B8BC6B");
        public static readonly Guid EventInfo = new Guid("CA890BAD-FC55-479E-BCA5-22469C851039");
        public static readonly Guid EventInfo2 = new Guid("A736856E-5322-4B97-94EB-05F9241BF638");
        public static readonly Guid EventCollectionInfo = new Guid("58ECAE6F-9FC3-4F22-9F8A-854BCC0D2A7C");
        /// <summary>
        /// The Guid constructor accepts the braced form and either letter case, so this equals the
        /// same digits written without braces; ConnectionInfo and DaisyChainInfo below, and the
        /// lowercase analysis keys, parse the same way.
        /// </summary>
        public static readonly Guid CompressedEventIds = new Guid("{A7DC0F69-B510-4C14-8135-00FE35EF64D6}");
        public static readonly Guid VideoSyncInfo = new Guid("619ED4E7-BD7C-4D9C-8B1A-D6635D3CF58C");
        public static readonly Guid VideoFENVEZASyncPointInfo = new Guid("3729662D-B5B7-49B3-B866-6238D4305C4C");
        public static readonly Guid VideoStreamNumbersInfo = new Guid("7E96C44D-206F-49C7-9F60-E364CC7B99BC");
        public static readonly Guid VideoFileReady = new Guid("405BFDDC-C64D-4921-8897-EB01F7C8C182");
        public static readonly Guid VideoFileConverted = new Guid("11F275C1-22A8-41DB-9DC5-D3359102628C");
        public static readonly Guid VirtualPruneInfo = new Guid("3FC35624-911A-4C1C-B3E0-F602BB27388B");
        public static readonly Guid VideoSyncPointInfo = new Guid("57E8429E-2472-4D5C-9749-CD590BC68EA0");
        public static readonly Guid MeasurementToolInfo = new Guid("61CB8931-114F-4D33-A30A-7D90A92DBF07");
        public static readonly Guid TransformationInfo = new Guid("E35A73DD-5702-4275-9D02-CB389FB7FC83");
        public static readonly Guid OverviewInfo = new Guid("B12B5D16-0988-46D4-8D46-4F170BDEDA45");
        /// <summary>
        /// Differs from OverviewInfo only in its final hex digit. The two are separate keys with
        /// separate entries, mapping to Overview and OverviewSetup; editing either digit so that
        /// they become equal would make SingleOrDefault on that key throw.
        /// </summary>
        public static readonly Guid OverviewSetupInfo = new Guid("B12B5D16-0988-46D4-8D46-4F170BDEDA44");
        public static readonly Guid LayoutInfo = new Guid("A6762E5F-4F5F-432A-8D75-6884F167ABA2");
        public static readonly Guid PanelItem = new Guid("F43EEE66-E940-4573-9CB4-D6622A36F4BE");
        public static readonly Guid LabelSystemInfo = new Guid("052F8BD2-8AE8-4E10-9C28-74A0AC386C73");
        public static readonly Guid SensorTypeInfo = new Guid("39F48C77-4B54-4A78-BD8A-078D8A5F7FAF");

        /// <summary>
        /// Of this group only HypnogramInfo has an entry in _infoTypes. AnalysisSessionsInfo,
        /// SleepAnalysisInfo, AnalysisSessionInfo and SleepEpochInfo are unknown to IsInfo and to
        /// the type lookups.
        /// </summary>
        public static readonly Guid AnalysisSessionsInfo = new Guid("EE5F77B8-93CC-4EBF-894C-DD1F2549F42B");
        public static readonly Guid SleepAnalysisInfo = new Guid("32eadbd7-a953-4864-9eeb-ff9472bb8e9b");
        public static readonly Guid AnalysisSessionInfo = new Guid("f6340640-64a9-4f67-ba9a-37672ea4e646");
        public static readonly Guid HypnogramInfo = new Guid("4a61ecde-07ee-45be-b5e4-592b748f6a5a");
        public static readonly Guid SleepEpochInfo = new Guid("a495eb79-d6b4-400f-98c8-4dd6caa10cc8");

        public static readonly Guid PerspectiveLastUpdatedInfo = new Guid("10A1B397-BC00-486C-ADB1-B54400249DB8");
        public static readonly Guid RemoveArtifactInfo = new Guid("38FA31B1-031C-4416-86C8-76DC928E0BC1");
        public static readonly Guid UseAsRecordedMontage = new Guid("BC315113-6A70-465C-B75E-2F0C9BF9AA99");
        public static readonly Guid UseInputMontage = new Guid("2EBD0028-C27F-4B42-88F0-12FD1107716A");
        public static readonly Guid UseAbsoluteVideoPath = new Guid("B2ACAB7E-57CC-4C0E-ADEF-4277A1C78BA2");
        public static readonly Guid RecorderCommandInfo = new Guid("8477386A-56DB-483C-B9DB-A045763F30A9");
        public static readonly Guid GenerationConfigurationInfo = new Guid("BDC7F9C8-22CB-4E91-9D4D-5D0F33C920F1");
        public static readonly Guid PowerLossRecoveryInfo = new Guid("5F137812-C211-4197-8E9B-3EC01EDB46AE");
        public static readonly Guid CatchupCommandInfo = new Guid("A6CE1F56-61D7-4758-8333-8E08A25AE263");

        public static readonly Guid AmplifierSpecialSettingsInfo = new Guid("141C4A53-4CF0-414D-A69B-0DBF84A3B26C");
        /// <summary>
        /// The three split keys below share this key's leading digits and differ only in the final
        /// byte. None of the Notify* keys has an entry in _infoTypes, so the type lookups return
        /// null, false or throw for them.
        /// </summary>
        public static readonly Guid NotifyRecordingFinished = new Guid("87EF9571-2234-4CDB-A721-8EBE0ED86C63");
        public static readonly Guid NotifyRecordingSplitStarted = new Guid("87EF9571-2234-4CDB-A721-8EBE0ED86C00");
        public static readonly Guid NotifyRecordingSplitFinished = new Guid("87EF9571-2234-4CDB-A721-8EBE0ED86C01");
        public static readonly Guid NotifyRecordingSplitRelease = new Guid("87EF9571-2234-4CDB-A721-8EBE0ED86C02");
        public static readonly Guid NotifyRemoteResync = new Guid("71C3CF3E-A162-4207-B74E-9262DAB3D920");
        public static readonly Guid NotifyRemoteControllerDisconnect = new Guid("C5C421A8-00D8-478C-99F7-2AC5E9CD8C74");
        public static readonly Guid NotifyAboartCatchup = new Guid("CF57A395-D010-4E37-90EA-C4022917A1D7");

        public static readonly Guid ClassifyInfo = new Guid("AADD8DB1-D0A9-43B0-825E-4503F6F1F178");
        
        public static readonly Guid PhoticCommandInfo = new Guid("7A763C1B-DDE2-4708-B0B4-7AC4863296B6");
        public static readonly Guid PhoticStatus = new Guid("CBACDBB9-A2FA-4727-8D56-FBA92B8F3048");
        public static readonly Guid PhoticProgram = new Guid("3B7CF714-6E7B-40C9-9C04-189272084D8C");
        public static readonly Guid ReactionTimeCommandInfo = new Guid("ACA5EB50-EE21-4F2B-A6AB-F2A52A3E28B3");

        public static readonly Guid CameraCommandInfo = new Guid("B481F3FC-C3EC-4DA1-9586-5BF2B32C02CD");
        public static readonly Guid CameraDeviceStatus = new Guid("E3539B04-21C9-466A-9A25-AF551D85A8BC");
        public static readonly Guid ConnectionInfo = new Guid("{FF183D99-DFE7-4885-8016-C21790896820}");
        public static readonly Guid AmplifierConnectionInfo = new Guid("558CAF37-8A3C-4B27-962B-BDA4F7C964AC");
        public static readonly Guid RemoteControlServiceServerConnectionInfo = new Guid("F5043C43-1659-446B-914B-D206C01DC23B");
        public static readonly Guid AsRecordedMontageCollection = new Guid("CDEA9F34-5E80-4A94-BB62-86E57A5D4D28");
        public static readonly Guid AmplifierSetupColection = new Guid("CF419A28-4E25-456B-96BB-8B8A0596FD83");

         public static readonly Guid GlobalParameters = new Guid("AF391ADC-69DF-409C-955C-1EB9F4FA8999");
         public static readonly Guid ImpedanceThreshold = new Guid("8AB8C4F7-BBFB-43EB-8B9A-EA4F00B88CFE");
         public static readonly Guid ContinuousImpedanceInfo = new Guid("D818DE4F-28EB-48A7-ACD9-3C51A9FDBDC8");
         public static readonly Guid ImpedanceTypeInfo = new Guid("2FA92902-3495-496D-8AAF-0FA8B816A218");
         public static readonly Guid LicenseInfo = new Guid("56FB668F-1042-4C97-B320-531DE115A0AA");
         public static readonly Guid ExamFolderInfo = new Guid("EA66C749-C9C7-4916-BDD6-FFB32157C8A2");

        public static readonly Guid DaisyChainInfo = new Guid("{2D922A6A-1414-4DF3-B8E2-5F4A544C0EBE}");

        /// <summary>
        /// These five keys make up _vitalSignsInfos, the set checked by IsVitalSignsInfo, and each
        /// of them also has a type entry in _infoTypes.
        /// </summary>
        public static readonly Guid VitalSignsCommand = new Guid("303DA813-2D9B-418F-A431-5EAA037B30AB");
        public static readonly Guid VitalSignsStatusChange = new Guid("C90532DA-1210-4612-A58C-5B18056D35DE");
        public static readonly Guid VitalSignsComPort = new Guid("F068CC04-D164-43F8-9F73-3D8E5F5166E0");
        public static readonly Guid VitalSignsComOpenError = new Guid("0F90EE0D-224C-432C-A7BE-7E8730342CD1");
        public static readonly Guid VitalSignsNumericParametersList = new Guid("EA52D6AB-F5F2-48F5-BBB6-36CF05054634");

        public static readonly Guid VitalSigns_StratusAmp_OpenPort = new Guid("0C0AC74C-39D7-4D05-93A4-3B088AE0C813");
        public static readonly Guid VitalSigns_StratusAmp_OpenPortResponse = new Guid("339EA3E2-E0F3-4DB0-AD87-5776BCD4832E");
        public static readonly Guid VitalSigns_StratusAmp_Write = new Guid("C970CF13-B032-4593-9EE3-4F06FA3AD803");
        public static readonly Guid VitalSigns_StratusAmp_ReceiveData = new Guid("38874845-80BC-4DB3-81E2-14C02D751D6F");
        public static readonly Guid SoftwareVersionInfo = new Guid("DA8F615A-D805-4C8C-B9DE-46300FCF8A74");
        public static readonly Guid LastImpedanceTestUserInfo = new Guid("E1C9DA23-6064-4D78-AEAE-7DAE2EEA2677");
        

        public static readonly Guid LaptopPluggedInInfo = new Guid("F90A0D4A-7497-4BCB-9AB3-08717C56F524");
        public static readonly Guid PatientVideoCoverageInfo = new Guid("D96CEEFE-3965-4D78-A608-D1E17DFD9B77");
        public static readonly Guid DeblockCommand = new Guid("D9CB5319-AA0D-4DAB-9AE0-8190821ED48C");
        public static readonly Guid AmplifierUnitInfo = new Guid("EF31E293-22B0-4E8F-9E9D-38FCD3B77CE0");
        public static readonly Guid RequestInfoFromRecorder = new Guid("8EB9BDE1-14FC-476B-8CE5-920D1D6F61AA");
        public static readonly Guid AmplifierConnectionUpdate = new Guid("E84A5070-4BDB-41CC-9D3B-7F8636CA5D12");
        public static readonly Guid AmplifierVersionUpdate = new Guid("EEE3E0FC-9137-4B8A-9DA4-2213CED458E1");
        public static readonly Guid AmplifierTopWarningBanner = new Guid("21600F54-A51F-4BA5-955E-29AA8042A6A6");

        /// <summary>
        /// Key-to-type table behind the four list lookups. Static field initializers run in textual
        /// order, so this list must stay below the Guid fields it reads; moved above them, each
        /// tuple would capture the fields' default values instead of the keys. Each Guid and each
        /// Type may appear in at most one entry, because the SingleOrDefault lookups throw
        /// InvalidOperationException on a second match. A new payload needs a tuple here, since
        /// declaring its Guid alone does not make the lookups see it.
        /// </summary>
        private static List<Tuple<Guid, Type>> _infoTypes = new List<Tuple<Guid, Type>>
        {
            new Tuple<Guid, Type>(VideoSyncPointInfo, typeof(VideoPCSyncPoint)),
            new Tuple<Guid, Type>(VideoFENVEZASyncPointInfo, typeof(VideoFENVEZASyncPoint)),
            new Tuple<Guid, Type>(VideoStreamNumbersInfo, typeof(VideoStreamNumbersInfo)),
            new Tuple<Guid, Type>(VideoDescription, typeof(VideoDescription)),
            new Tuple<Guid, Type>(MontageInfo, typeof(Montage)),
            new Tuple<Guid, Type>(EventInfo, typeof(EventMarker)),
            new Tuple<Guid, Type>(EventTypeInfo, typeof(EventType)),
            new Tuple<Guid, Type>(CameraSettingInfo, typeof(CameraSetting)),
            new Tuple<Guid, Type>(EventTypeEnumerationInfo, typeof(EventTypeEnumeration)),
            new Tuple<Guid, Type>(EventCollectionInfo, typeof(EventCollection)),
            new Tuple<Guid, Type>(LabelInfo, typeof(Label)),
            new Tuple<Guid, Type>(PerspectiveInfo, typeof(Perspective)),
            new Tuple<Guid, Type>(EventPriorityInfo, typeof(EventPriority)),
            new Tuple<Guid, Type>(EventCategoryInfo, typeof(EventCategory)),
            new Tuple<Guid, Type>(EventPaletteInfo, typeof(EventPalette)),
            new Tuple<Guid, Type>(UseAsRecordedMontage, typeof(UseAsRecordedInfo)),
            new Tuple<Guid, Type>(UseInputMontage, typeof(UseInputMontageInfo)),
            new Tuple<Guid, Type>(DisplayInfo, typeof(DisplayInfo)),
            new Tuple<Guid, Type>(AllChannelInfo, typeof(AllChannelControl)),
            new Tuple<Guid, Type>(TransformationInfo, typeof(Transformation)),   
            new Tuple<Guid, Type>(LabelSystemInfo, typeof(LabelSystem)),
            new Tuple<Guid, Type>(SensorTypeInfo, typeof(SeriesDescription)),
            new Tuple<Guid, Type>(LabelCombinationInfo, typeof(LabelCombination)),
            new Tuple<Guid, Type>(RemoveArtifactInfo, typeof(RemoveArtifactsInfo)),
            new Tuple<Guid, Type>(MeasurementToolInfo, typeof(MeasurementTool)),
            new Tuple<Guid, Type>(VideoSyncInfo, typeof(VideoSyncInfo)),
            new Tuple<Guid, Type>(SpectrumInfo, typeof(SpectrumInfo)),
            new Tuple<Guid, Type>(Segments, typeof(Segments)),
            new Tuple<Guid, Type>(EventTypeCollectionInfo, typeof(EventTypes)),
            new Tuple<Guid, Type>(ChannelsDescriptionsInfo, typeof(ChannelsDescriptions)),
            new Tuple<Guid, Type>(OverviewInfo, typeof(Overview)),
            new Tuple<Guid, Type>(OverviewSetupInfo, typeof(OverviewSetup)),
            new Tuple<Guid, Type>(LayoutInfo, typeof(Layout)),
            new Tuple<Guid, Type>(PanelItem, typeof(PanelItem)),
            new Tuple<Guid, Type>(AmplifierDescription, typeof(AmplifierDescription)),
            new Tuple<Guid, Type>(AmplifierSetup, typeof(AmplifierSetup)),
            new Tuple<Guid, Type>(LabelCollectionInfo, typeof(LabelCollection)),
            new Tuple<Guid, Type>(RecorderCommandInfo, typeof(RecordingCommandInfo)),
            new Tuple<Guid, Type>(CatchupCommandInfo, typeof(CatchupCommandInfo)),
            new Tuple<Guid, Type>(GenerationConfigurationInfo, typeof(GeneratorConfiguration)),
            new Tuple<Guid, Type>(PowerLossRecoveryInfo, typeof(PowerLossRecoveryInfo)),
            new Tuple<Guid, Type>(PhoticCommandInfo, typeof(PhoticCommandInfo)),
            new Tuple<Guid, Type>(PhoticStatus, typeof(PhoticStatus)),
            new Tuple<Guid, Type>(PhoticProgram, typeof(PhoticProgram)),
            new Tuple<Guid, Type>(ReactionTimeCommandInfo, typeof(ReactionTimeCommandInfo)),
            new Tuple<Guid, Type>(CameraCommandInfo, typeof(CameraCommandInfo)),
            new Tuple<Guid, Type>(CameraDeviceStatus, typeof(CameraDeviceStatus)),
            new Tuple<Guid, Type>(ExtensionInfoTypes.HelpPageInfo, typeof(ralvaTra.Patient.Data.HelpPageInfo)),
            new Tuple<Guid, Type>(ExtensionInfoTypes.PatientInfo, typeof(ralvaTra.Patient.Extensions.PatientInfo)),
            new Tuple<Guid, Type>(ExtensionInfoTypes.VisitInfo, typeof(ralvaTra.Patient.Extensions.VisitInfo)),
            new Tuple<Guid, Type>(ExtensionInfoTypes.ExamInfo, typeof(ralvaTra.Patient.Extensions.ExamInfo)),
            new Tuple<Guid, Type>(ExtensionInfoTypes.NotchFrequencyInfo, typeof(ralvaTra.Patient.Extensions.NotchFrequencyInfo)),
            new Tuple<Guid, Type>(ConnectionInfo, typeof(Packets.ConnectionV1)),
            new Tuple<Guid, Type>(AmplifierConnectionInfo, typeof(AmplifierConnection)),
            new Tuple<Guid, Type>(CompressedEventIds, typeof(CompressedDeleteEventGuids)),
            new Tuple<Guid, Type>(VirtualPruneInfo, typeof(VirtualPruneInfo)),
            new Tuple<Guid, Type>(GlobalParameters, typeof(Parameters.GlobalParameters)),
            new Tuple<Guid, Type>(ImpedanceThreshold, typeof(ImpedanceThreshold)),            
            new Tuple<Guid, Type>(ImpedanceTypeInfo, typeof(ImpedanceTypeInfo)),
            new Tuple<Guid, Type>(PerspectiveLastUpdatedInfo, typeof(PerspectiveLastUpdated)),
            new Tuple<Guid, Type>(RemoteControlServiceServerConnectionInfo, typeof(RemoteControlServiceServerConnectionInfo)),
            new Tuple<Guid, Type>(LicenseInfo, typeof(LicenseInfo)),
            new Tuple<Guid, Type>(ConfigMontageCollection, typeof(ConfigMontageCollection)),
            new Tuple<Guid, Type>(VitalSignsCommand, typeof(VitalSignsCommand)),
            new Tuple<Guid, Type>(VitalSignsComPort, typeof(VitalSignsComPort)),
            new Tuple<Guid, Type>(VitalSignsStatusChange, typeof(VitalSignsStatusChange)),
            new Tuple<Guid, Type>(VitalSignsComOpenError, typeof(VitalSignsComOpenError)),
            new Tuple<Guid, Type>(VitalSignsNumericParametersList, typeof(VitalSignsNumericParametersList)),
            new Tuple<Guid, Type>(VitalSigns_StratusAmp_OpenPort, typeof(VitalSigns_StratusAmp_OpenPort)),
            new Tuple<Guid, Type>(VitalSigns_StratusAmp_OpenPortResponse, typeof(VitalSigns_StratusAmp_OpenPortResponse)),
            new Tuple<Guid, Type>(VitalSigns_StratusAmp_Write, typeof(VitalSigns_StratusAmp_Write)),
            new Tuple<Guid, Type>(VitalSigns_StratusAmp_ReceiveData, typeof(VitalSigns_StratusAmp_ReceiveData)),
            new Tuple<Guid, Type>(SoftwareVersionInfo, typeof(SoftwareVersionInfo)),
            new Tuple<Guid, Type>(LastImpedanceTestUserInfo, typeof(LastImpedanceTestUserInfo)),
            new Tuple<Guid, Type>(ExamFolderInfo, typeof(ExamFolderInfo)),
            new Tuple<Guid, Type>(LaptopPluggedInInfo, typeof(LaptopPluggedInInfo)),
            new Tuple<Guid, Type>(PatientVideoCoverageInfo, typeof(PatientVideoCoverageInfo)),
            new Tuple<Guid, Type>(DeblockCommand, typeof(DeblockCommand)),
            new Tuple<Guid, Type>(VideoFileReady, typeof(VideoFileReadyInfo)),
            new Tuple<Guid, Type>(VideoFileConverted, typeof(VideoFileConvertedInfo)),
            new Tuple<Guid, Type>(DaisyChainInfo, typeof(Packets.DaisyChainInfo)),
            new Tuple<Guid, Type>(AmplifierUnitInfo, typeof(AmplifierUnitInfo)),
            new Tuple<Guid, Type>(RequestInfoFromRecorder, typeof(RequestInfoFromRecorder)),
            new Tuple<Guid, Type>(AmplifierConnectionUpdate, typeof(AmplifierConnectionUpdate)),
            new Tuple<Guid, Type>(AmplifierVersionUpdate, typeof(AmplifierVersionUpdate)),
            new Tuple<Guid, Type>(AmplifierTopWarningBanner, typeof(AmplifierTopWarningBanner)),
            new Tuple<Guid, Type>(HypnogramInfo, typeof(Hypnograms)),
        };

        /// <summary>
        /// Read only by IsVitalSignsInfo. Like _infoTypes, it depends on being declared after the
        /// Guid fields it lists. Contains is a linear scan using Guid value equality.
        /// </summary>
        private static List<Guid> _vitalSignsInfos = new List<Guid>
        {
            VitalSignsCommand,
            VitalSignsComPort,
            VitalSignsStatusChange,
            VitalSignsComOpenError,
            VitalSignsNumericParametersList
        };

        /// <summary>
        /// Used only by GetCacheTypeFromInfoType to report keys with no entry.
        /// </summary>
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof (InfoTypes));
        /// <summary>
        /// Static and publicly settable, so one value is shared by every caller in the process; it
        /// starts as false.
        /// </summary>
        public static bool DoNotSetLastUpdatedOnChange { get; set; } = false;

        /// <summary>
        /// Logging form of TryGetCacheTypeFromInfoType: an unknown key logs a warning and returns
        /// null instead of false, so callers must null-check the result. Example: EventInfo returns
        /// typeof(EventMarker); EventInfo2, which has no entry, logs and returns null. A key
        /// present in two entries makes SingleOrDefault throw instead.
        /// </summary>
        public static Type GetCacheTypeFromInfoType(Guid infoType)
        {
            var foundType = _infoTypes.SingleOrDefault(t => t.Item1 == infoType);
            if (foundType == null)
            {
                // Concatenation formats the Guid with its default ToString, giving the hyphenated
                // digits without braces.
                _logger.Warn("Unrecognized info, could be from older version of software : " + infoType);
                return null;
            }
            return foundType.Item2;
        }

        /// <summary>
        /// Tests three fixed keys, independent of the type table. EventCollectionInfo and
        /// HypnogramInfo also have type entries, but SleepAnalysisInfo has none, so
        /// GetCacheTypeFromInfoType(SleepAnalysisInfo) returns null while this returns true.
        /// AnalysisSessionInfo and SleepEpochInfo give false.
        /// </summary>
        public static bool IsAnalysisInfo(Guid infoType)
        {
            return infoType == EventCollectionInfo 
                || infoType == SleepAnalysisInfo 
                || infoType == HypnogramInfo
                ;
        }
    }
}
