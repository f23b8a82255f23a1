namespace TWS_Constants
{
    /// <summary>
    /// Type of a PBX link: the PBX maker (which CTI services it needs, see CTwsWindowsServices.GetByPbxType)
    /// or the protocol of the link (which socket CGenericProvider opens).
    /// Stored by its number in the database (CTelenorLink.PbxType): add new members at the end only.
    /// </summary>
    public enum EPbxType
    {
        PBX_NONE,

        #region PBX makers
        ASCOTEL,
        A400,
        AASTRA,
        CISCO,
        MITEL,
        AVAYA,
        ALCATEL4400,
        AIRSPAN,
        INTERACTION,
        MIXED,
        CTI,
        BROKER,
        #endregion

        #region link protocols
        PBX_APPLICATION_CALL,
        PBX_ASTERISK,
        PBX_CISCO_TAPI_LEGACY,
        PBX_CSTA,
        PBX_GROUP,
        PBX_HTTP,
        PBX_MITAI,
        PBX_SIP_ED3,
        PBX_SIP_ED3_NP,
        PBX_SIP_ED3_UPDATE,
        PBX_SIP_ED4,
        PBX_SIP_ED4_NP,
        PBX_SIP_ED5,
        PBX_SIP_ED5_NP,
        PBX_SKILL,
        PBX_TAPI,
        PBX_UCA_CSTA_ED3,
        PBX_UCA_CSTA_ED3_NP,
        PBX_UCA_CSTA_ED3_SPLIT,
        PBX_UCA_CSTA_ED4,
        PBX_UCA_CSTA_ED5,
        #endregion
    }
}
