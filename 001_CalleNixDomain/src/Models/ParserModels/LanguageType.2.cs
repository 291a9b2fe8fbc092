/*
 * Spool languages the parser can report. UNKNOWN comes first, so an unset value reads as unknown,
 * and because the values are implicit, inserting a member renumbers every later one.
 */
namespace CalleNix.Domain.Models.ParserModels;

public enum LanguageType
{
    UNKNOWN,
    PCL3, PCL4, PCL5, PCL6, PCLX, EMF, EMFW95, EMFW98, EMFWNT, EMFW2K, EMFWXP, EMFW3S, LEMF, EMFLX, ESCP, ESCP2, BJL, PS, PPA1500, SMART, TXT, TXTLINE, PCLRICOH,
    PCL3GUI, QPDL, CAPSYL, RPCS, LEXUNI, WCXE, PPA, EJL, PCL5PLO, HBP, ZIMF, ZJStream, RPCR, SPL, LIPS, KGDI, TPDL, KGDI2,
    HBPL, GAMF, XL2HB, UFR2LT, DJDE_ERP, HIPERC, DDST, GDI, LIDIL, TXT_80X66, UFRIILT, PDF, XPS, PMJOURNAL, PRO209, CANON, VGI, XPIF, RAW
};
