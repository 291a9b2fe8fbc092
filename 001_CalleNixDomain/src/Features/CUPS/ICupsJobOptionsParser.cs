/*
 * Parses an additional-options string into a CupsJobOptions object.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Features.CUPS
{
    public interface ICupsJobOptionsParser
    {
        CupsJobOptions Parse(string additionalOptions);
    }
}
