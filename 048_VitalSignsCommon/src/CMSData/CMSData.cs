/*
 * Gives names to 16-bit numeric codes in two tables: source identifiers in SpiSourceIds and
 * message types in SpiMsgTypes. Both enums are backed by ushort, so a raw 16-bit field casts to
 * them and back without loss, but an int above 0xFFFF is cut down by an unchecked cast. In each
 * table no two members share a value, so ToString on a listed code gives exactly one name. A code
 * that is not listed still casts, but to an unnamed value, and Enum.IsDefined returns false for
 * it.
 */
namespace CMSData
{
    /// <summary>
    /// Every value lies from 0x8000 to 0xBFFF, so bit 15 is set and bit 14 is clear, and a source
    /// code read as a signed short is negative. The values form separate blocks with gaps, such as
    /// 0x8014 to 0x801F and 0x803F. Members are also not declared in numeric order: 0x8CA0 comes
    /// before 0x88B8. Code must not assume the values are contiguous or sorted.
    /// </summary>
    public enum SpiSourceIds : ushort
    {
	    /// <summary>
	    /// 0x8000 to 0x8013 is one unbroken run of twenty codes.
	    /// </summary>
	    SRC_CardiacOutput= 0x8000,
	    SRC_CO2= 0x8001,
	    SRC_HeartModule= 0x8002,
	    SRC_InvPress=0x8003,
	    SRC_NBP=0x8004,
	    SRC_O2=0x8005,
	    SRC_Pleth=0x8006,
	    SRC_Resp=0x8007,
	    SRC_SaO2=0x8008,
	    SRC_Temp=0x8009,
	    SRC_ThreeChanEcg=0x800A,
	    SRC_DeltaTemp=0x800B,
	    SRC_Wedge=0x800C,
	    SRC_EcgPacer=0x800D,
	    SRC_ThreeChanSt=0x800E,
	    SRC_TwoChanFenveza=0x800F,
	    SRC_BpTool=0x8010,
	    SRC_Cpp=0x8011,
	    SRC_TcpO2=0x8012,
	    SRC_TcpCO2=0x8013,

	    /* CPM-Application or CPM-Resources */
	    SRC_Sdn=0x8020,
	    SRC_Mhi=0x8021,
	    SRC_FeMgr=0x8022,
	    SRC_AlMgr=0x8023,
	    SRC_Arrhy=0x8024,
	    SRC_VCP=0x8025,
	    SRC_RecMgr=0x8026,
	    SRC_DateTime=0x8027,
	    SRC_Aoc=0x8028,
	    SRC_RestDsp=0x8029,
	    /* Resting Application */
	    SRC_ErrorHdl=0x802A,
	    SRC_StatPromptHdl=0x802B,
	    SRC_Loa=0x802C,
	    SRC_RestingTrends=0x802D,
	    SRC_ExtendCRG=0x802E,
	    SRC_RvtApp=0x802F,
	    SRC_GlbInfoHdl=0x8030,
	    SRC_OpModHdl=0x8031,
	    SRC_CalTest=0x8032,
	    SRC_NumPos=0x8033,

	    /* Neuro Module */
	    /* EXCALIBUR code */
	    SRC_Excalibur=0x8034,
	    /// <summary>
	    /// This run skips 0x803F, going from 0x803E straight to 0x8040, so stepping through it by
	    /// +1 reaches an unnamed value.
	    /// </summary>
	    SRC_ExcalUpcCalc=0x8035,
	    SRC_ExcalUpcTab=0x8036,
	    SRC_ExcalUpcTrend=0x8037,
	    SRC_ExcalUpcEad1=0x8038,
	    SRC_ExcalUpcEad2=0x8039,
	    SRC_ExcalUpcEph=0x803A,
	    SRC_ExcalEca=0x803B,
	    SRC_ExcalEdb=0x803C,
	    SRC_ExcalEda=0x803D,
	    SRC_ExcalEhc=0x803E,
	    SRC_ExcalUpcConfg=0x8040,
	    SRC_ExcalEdq=0x8041,
	    SRC_ExcalTransf=0x8042,
	    SRC_ExcalDrug=0x8043,

        /* Record Mgr */
	    SRC_DelRecMgr=0x8048,
	    SRC_RtRecMgr=0x8049,
	    SRC_RecWaves=0x804A,
	    SRC_StoRecMgr=0x804B,
	    SRC_StripRec=0x8052,
	    SRC_SdnRec=0x8053,
	    SRC_FelpRec=0x8054,

	    /* CPM-Interface */
	    SRC_AnalogOut=0x805C,
	    SRC_MipTypeB=0x805D,
	    SRC_MipTypeC=0x805E,
	    SRC_MipTypeA=0x805F,
	    SRC_Rs232Mgr=0x8060,
	    SRC_ParServer=0x8061,
	    SRC_TwServer=0x8062,
	    SRC_LanMgr=0x8066,

	    /* CPM-Nomad */
	    SRC_NomadCtl=0x8CA0,

	    /* Philips (non FinerMetriQ) code */
	    SRC_MagicEcg=0x88B8,
	    SRC_Inop=0x88B9,
	    SRC_Service=0x88BA,
	    SRC_Mua=0x88BB,

	    /* Standard FinerMetriQ code */
	    SRC_SdnComm=0x8AAC,
	    SRC_SdnInt=0x8AAD,
	    SRC_SdnSys=0x8AAE,
	    SRC_UpcSys=0x8AAF,
	    SRC_PrDr=0x8AB0,
	    SRC_UpcAdmit=0x8AB1,
	    SRC_RdConfig=0x8AB2,
	    SRC_PrintMgr=0x8AB3,
	    SRC_Annot=0x8AB4,
	    SRC_UpcRd=0x8AB5,
	    SRC_DelayMgr=0x8AB6,
	    SRC_UpcRec=0x8AB7,
	    SRC_RecReq=0x8AB8,

	    /// <summary>
	    /// At 0xBFFF this is the largest value, well above the next highest, 0x8CA0.
	    /// </summary>
	    SRC_Unspec=0xBFFF
    }; // SPI_SOURCE_IDS;

    // Stratus specific message types.
    public enum SpiMsgTypes : ushort		/* MESSAGE TYPES */
    {	/* 4 char code	   hex value	*/
	    TYP_SpiPS	            =0x0001,
        TYP_SpiCW               =0x0002,
	    TYP_SpiWS               =0x0003,
	    TYP_SpiEV               =0x0004,
        TYP_SpiBV               =0x0005,
        TYP_SpiBS               =0x0006,
        TYP_SpiNU               =0x0007,
        TYP_SpiST               =0x0008,
        TYP_SpiPR               =0x0009,
        TYP_SpiAL               =0x000a,
        TYP_SpiIN               =0x000b,
        /// <summary>
        /// 0x000c has no member, and neither do 0x0013, 0x0018 or 0x0039 in this low band, which
        /// ends at 0x00a8.
        /// </summary>
        TYP_SpiOR               =0x000d,
        TYP_SpiOP               =0x000e,
        TYP_SpiTR               =0x000f,
        TYP_SpiAN               =0x0010,
        TYP_SpiMX               =0x0011,
        TYP_SpiIC               =0x0012,
	    TYP_SdnBedlb            =0x0014,
	    TYP_SdnPni              =0x0015,
	    TYP_SdnTime             =0x0016,
        TYP_SdnCW               =0x0017,
        TYP_Data                =0x0019,
	    TYP_Req                 =0x001a,
	    TYP_Rsp                 =0x001b,
	    TYP_Key                 =0x001e,
        /// <summary>
        /// Here the open and close checks are their request plus 2, not plus 1: 0x0028 pairs with
        /// 0x002a, and 0x0029 with 0x002b.
        /// </summary>
        TYP_AppOpnReq           =0x0028,
        TYP_AppClsReq           =0x0029,
        TYP_AppOpnChk           =0x002a,
        TYP_AppClsChk           =0x002b,
        TYP_Wv1Ctl              =0x002c,
        TYP_Wv2Ctl              =0x002d,
        TYP_LVTCtl              =0x002e,
        TYP_VTWvAnnot           =0x002f,
        TYP_Edb                 =0x0032,//50
        TYP_Eda                 =0x0033,
        TYP_Ehc                 =0x0034,
        TYP_Eup                 =0x0035,
        TYP_Eca                 =0x0036,
        TYP_Edt                 =0x0037,
        TYP_Eph                 =0x0038,
        TYP_Dyn                 =0x003a,
        TYP_Bdcst               =0x003b,
        TYP_Etm                 =0x003c,
        TYP_Etb                 =0x003d,
        TYP_UpcCalc             =0x003e,
        TYP_Ead1                =0x003f,
        TYP_Edq                 =0x0041,
        TYP_Change              =0x0044,
        TYP_Error               =0x0045,
        TYP_Status              =0x0046,
        TYP_Control             =0x0047,
        TYP_Info                =0x0048,
        TYP_Input               =0x0049,
        TYP_Output              =0x004a,
        TYP_Capability          =0x004b,
        /// <summary>
        /// From here the more common pattern holds, where a Chk code is its Req code plus 1. The
        /// same is true for CtlReq, DlyReq, StoredReq, StopReq, ClrReq, FilterReq, DataReq and
        /// TotalsReq.
        /// </summary>
        TYP_RecOpReq            =0x004c,
        TYP_RecOpChk            =0x004d,
        TYP_Config              =0x004e,
        TYP_MhiOSAl             =0x0050,
        TYP_MhiOSCapt           =0x0051,
        TYP_MhiOSInstr          =0x0052,
        TYP_MhiOSMark           =0x0053,
        TYP_MhiOSMon            =0x0054,
        TYP_MhiOSOvw            =0x0055,
        TYP_MhiOSPar            =0x0056,
        TYP_MhiOSPat            =0x0057,
        TYP_MhiOSRec            =0x0058,
        TYP_Numerics            =0x005a,
        TYP_Speeds              =0x005b,
        TYP_TraceMode           =0x005c,
        TYP_Waves               =0x005d,
        TYP_Colors              =0x005e,
        TYP_MakInternal         =0x0064,
        TYP_RVTAppl             =0x0078,
        TYP_RVTGen              =0x0079,
        TYP_RVTDspCmplt         =0x007a,
        TYP_RVTAppStChk         =0x007b,
        TYP_RVTSesUpdChk        =0x007c,
        TYP_RVTDspUpdChk        =0x007d,
        TYP_RVTDspCtlChk        =0x007e,
        TYP_RVTWvAnnReq         =0x007f,
        TYP_Isu                 =0x0080,
        TYP_PicCtl              =0x0084,
        TYP_CtlReq              =0x0086,
        TYP_CtlChk              =0x0087,
        TYP_MUAChk              =0x0088,
        TYP_LdSetCtl            =0x0089,
        TYP_ExtMonCtl           =0x008a,
        TYP_Vcp                 =0x008d,
        TYP_Vtp                 =0x008e,
        TYP_BedCtl              =0x0090,
        TYP_DlyReq              =0x0096,
        TYP_DlyChk              =0x0097,
        TYP_StoredReq           =0x0098,
        TYP_StoredChk           =0x0099,
        TYP_AnnotReq            =0x009a,
        /// <summary>
        /// 0x009b and 0x009f have no members, so StopReq does not follow AnnotReq directly, and
        /// ClrReq does not follow StopNotif directly.
        /// </summary>
        TYP_StopReq             =0x009c,
        TYP_StopChk             =0x009d,
        TYP_StopNotif           =0x009e,
        TYP_ClrReq              =0x00a0,
        TYP_ClrChk              =0x00a1,
        TYP_FilterReq           =0x00a2,
        TYP_FilterChk           =0x00a3,
        TYP_DataReq             =0x00a4,
        TYP_DataChk             =0x00a5,
        TYP_TotalsReq           =0x00a6,
        TYP_TotalsChk           =0x00a7,
        TYP_VolCtl              =0x00a8,
        /// <summary>
        /// 0x03e8 (1000) to 0x041d (1053) has no holes, so every value in that range names exactly
        /// one member.
        /// </summary>
        TYP_DemoReq             =0x03e8,
        TYP_Demographics        =0x03e9,
        TYP_SdnBranch           =0x03ea,
        TYP_SdnDspAssign        =0x03eb,
        TYP_SdnUnitStat         =0x03ec,
        TYP_PerseusMap          =0x03ed,
        TYP_GbnAssign           =0x03ee,
        TYP_GbnUnassign         =0x03ef,
        TYP_FiltTime            =0x03f0,
        TYP_Csa                 =0x03f1,
        TYP_GbnInfo             =0x03f2,
        TYP_GbnOnOff            =0x03f3,
        TYP_LbnGbnMap           =0x03f4,
        TYP_NetCensus           =0x03f5,
        TYP_SdnOnline           =0x03f6,
        TYP_TuneWv              =0x03f7,
        TYP_TuneWvAck           =0x03f8,
        TYP_StWvStop            =0x03f9,
        TYP_SdnBL               =0x03fa,
        /// <summary>
        /// Each Pkd member has its own code. PkdSdnBL happens to be SdnBL plus 1, but PkdIsu 0x040d
        /// is far from Isu 0x0080, and PkdSdnPni 0x03fc is far from SdnPni 0x0015, so no fixed
        /// offset converts between the two forms.
        /// </summary>
        TYP_PkdSdnBL            =0x03fb,
        TYP_PkdSdnPni           =0x03fc,
        TYP_SdnAS               =0x03fd,
        TYP_SdnAT               =0x03fe,
        TYP_PkdSdnAT            =0x03ff,
        TYP_SdnIT               =0x0400,
        TYP_PkdSdnIT            =0x0401,
        TYP_SdnAR               =0x0402,
        TYP_SdnWV               =0x0403,
        TYP_PkdSdnWV            =0x0404,
        TYP_SdnWSD              =0x0405,
        TYP_PkdSdnWSD           =0x0406,
        TYP_SdnPV               =0x0407,
        TYP_SdnPSD              =0x0408,
        TYP_PkdSdnPSD           =0x0409,
        TYP_Isb                 =0x040a,
        TYP_Isr                 =0x040b,
        TYP_PkdIsr              =0x040c,
        TYP_PkdIsu              =0x040d,
        TYP_MaintStatus         =0x040e,
        TYP_PkdCsa              =0x040f,
        TYP_SdnSwHdr            =0x0410,
        TYP_SdnBackoff          =0x0411,
        TYP_RecReq              =0x0412,
        TYP_RecOp               =0x0413,
        TYP_TxReq               =0x0414,
        TYP_Ws                  =0x0415,
        TYP_DataCap             =0x0416,
        TYP_AnnotData           =0x0417,
        TYP_FormName            =0x0418,
        TYP_PerConf             =0x0419,
        TYP_SectorAssign        =0x041a,
        TYP_DisplayForm         =0x041b,
        TYP_HRLimits            =0x041c,
        TYP_Discharge           =0x041d,
        /// <summary>
        /// The last four codes are near the top of the ushort range. For example, 0xff6c is 65388,
        /// so read as a signed short it would be negative. TYP_Unspec is 0xfffe, which leaves
        /// 0xffff unnamed.
        /// </summary>
        TYP_Int                 =0xff6c,
        TYP_Rw                  =0xffd4,
        TYP_Priv                =0xffdd,
        TYP_Unspec              =0xfffe
    }; // SPI_MSG_TYPES
}
