/*
 * Contract for deleting a printer by name, returning a Result.
 */
using FluentResults;
using Vanara.PInvoke;

namespace CalleNix.Infra.Commons;

public interface IPrintQueueDeleter
{
    Result DeletePrinter(string printerName);
}
