/*
 * Returns the default spool directory and a printer's own spool directory given that default.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons
{
    public interface ISpoolDirUtils
    {
        string GetDefaultSpoolDir();
        string GetPrinterSpoolDir(PrinterInfo printer, string defaultSpoolDir);
    }
}
