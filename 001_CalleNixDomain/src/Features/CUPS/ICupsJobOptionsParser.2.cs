/*
 * Declares parsing of one options string into a CupsJobOptions value.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.CUPS;

public interface ICupsJobOptionsParser
{
    CupsJobOptions Parse(string additionalOptions);
}
