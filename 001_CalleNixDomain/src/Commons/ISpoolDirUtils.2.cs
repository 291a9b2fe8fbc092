/*
 * Gives the default spool directory and a printer's spool directory; the second call takes the
 * default as an input.
 */
namespace CalleNix.Domain.Commons;

public interface ISpoolDirUtils
{
    string GetDefaultSpoolDir();
    string GetPrinterSpoolDir(string printerName, string defaultSpoolDir);
}
