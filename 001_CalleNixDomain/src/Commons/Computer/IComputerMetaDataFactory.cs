/*
 * Declares the single call that produces a ComputerMetaData record.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Commons.Computer
{
    public interface IComputerMetaDataFactory
    {
        ComputerMetaData Create();
    }
}
