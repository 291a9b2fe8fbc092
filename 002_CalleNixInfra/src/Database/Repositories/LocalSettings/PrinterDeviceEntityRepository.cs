/*
 * Stores and reads printer device entities in the local settings database through Entity Framework
 * Core. Every method takes one static semaphore before touching the context and releases it in
 * finally, so calls run one at a time, since a DbContext cannot run concurrent operations. Add,
 * Update and RepopulateDatabase save immediately. AddRange, UpdateRange and RemoveRange only stage
 * changes and need a later SaveChanges call. The delete methods run directly in the database and
 * skip the change tracker.
 */
using Microsoft.EntityFrameworkCore;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models.Entities.LocalSettings;

namespace CalleNix.Infra.Database.Repositories.LocalSettings
{
    public class PrinterDeviceEntityRepository : IPrinterDeviceEntityRepository
    {
        private readonly LocalSettingsDbContext context;
        /// <summary>
        /// Static, so it is shared by all repository instances, even ones holding different
        /// contexts; a count of one allows a single holder at a time.
        /// </summary>
        private static readonly SemaphoreSlim semaphore = new(1, 1);

        public PrinterDeviceEntityRepository(LocalSettingsDbContext context)
        {
            this.context = context;
        }

        public async Task Add(PrinterDeviceEntity printerDevice, CancellationToken cToken)
        {
            // A cancelled wait throws before entering try, so nothing is released for a semaphore
            // that was never taken.
            await semaphore.WaitAsync(cToken);
            try
            {
                await context.PrinterDevices.AddAsync(printerDevice, cToken);
                // Zero written rows counts as failure and surfaces as DatabaseOperationException;
                // finally still releases the semaphore.
                if (await context.SaveChangesAsync(cToken) == 0)
                {
                    throw new DatabaseOperationException("Failed to add printer device entity into the database.");
                }
            }
            finally
            {
                semaphore.Release();
            }
        }

        public async Task Update(PrinterDeviceEntity printerDevice, CancellationToken cToken)
        {
            await semaphore.WaitAsync(cToken);
            try
            {
                // Update marks the entity and all its properties as modified, attaching it even if
                // this context did not load it.
                context.PrinterDevices.Update(printerDevice);
                if (await context.SaveChangesAsync(cToken) == 0)
                {
                    throw new DatabaseOperationException("Failed to update printer device entity into the database.");
                }
            }
            finally
            {
                semaphore.Release();
            }
        }

        public async Task<List<PrinterDeviceEntity>> GetAll(CancellationToken cToken)
        {
            await semaphore.WaitAsync(cToken);
            try
            {
                // Results are tracked, so later edits to them are written by SaveChanges.
                return await context.PrinterDevices.ToListAsync();
            }
            finally
            {
                semaphore.Release();
            }
        }

        public async Task<List<PrinterDeviceEntity>> GetAllAsNoTracking(CancellationToken cToken)
        {
            await semaphore.WaitAsync(cToken);
            try
            {
                // Results are untracked; edits to them need Update or UpdateRange before saving.
                return await context.PrinterDevices.AsNoTracking().ToListAsync();
            }
            finally
            {
                semaphore.Release();
            }
        }

        public async Task Delete(PrinterDeviceEntity printerDevice, CancellationToken cToken)
        {
            await semaphore.WaitAsync(cToken);
            try
            {
                // Only the passed entity's Id is used; an unknown Id deletes zero rows without
                // error, and a tracked copy stays in the context.
                await context.PrinterDevices
                    .Where(p => p.Id == printerDevice.Id)
                    .ExecuteDeleteAsync(cToken);
            }
            finally
            {
                semaphore.Release();
            }
        }

        public async Task<PrinterDeviceEntity> GetById(int printerDeviceId, CancellationToken cToken)
        {
            await semaphore.WaitAsync(cToken);
            try
            {
                // FindAsync checks already tracked entities before querying and yields null when
                // no row has this Id.
                return await context.PrinterDevices.FindAsync([printerDeviceId], cToken);
            }
            finally
            {
                semaphore.Release();
            }
        }

        public async Task AddRange(List<PrinterDeviceEntity> range, CancellationToken cToken)
        {
            await semaphore.WaitAsync(cToken);
            try
            {
                // Staged only; nothing is written until SaveChanges.
                await context.PrinterDevices.AddRangeAsync(range, cToken);
            }
            finally
            {
                semaphore.Release();
            }
        }

        public async Task RemoveRange(List<PrinterDeviceEntity> range, CancellationToken cToken)
        {
            await semaphore.WaitAsync(cToken);
            try
            {
                context.PrinterDevices.RemoveRange(range);
            }
            finally
            {
                semaphore.Release();
            }
        }

        public async Task SaveChanges(CancellationToken cToken)
        {
            await semaphore.WaitAsync(cToken);
            try
            {
                await context.SaveChangesAsync(cToken);
            }
            finally
            {
                semaphore.Release();
            }
        }

        public async Task UpdateRange(List<PrinterDeviceEntity> entities, CancellationToken cToken)
        {
            await semaphore.WaitAsync(cToken);
            try
            {
                context.PrinterDevices.UpdateRange(entities);
            }
            finally {
                semaphore.Release();
            }
        }

        public async Task RepopulateDatabase(List<PrinterDeviceEntity> entities, CancellationToken cToken)
        {
            await semaphore.WaitAsync(cToken);
            try
            {
                // Example: with three stored printers and a list of two, this delete removes the
                // three at once, then SaveChangesAsync inserts the two.
                await context.PrinterDevices.ExecuteDeleteAsync();
                await context.PrinterDevices.AddRangeAsync(entities, cToken);
                await context.SaveChangesAsync(cToken);
            }
            finally
            {
                semaphore.Release();
            }
        }

        public async Task DeleteByName(string printerName, CancellationToken cToken)
        {
            await semaphore.WaitAsync(cToken);
            try
            {
                // Removes every row with exactly this name; no match deletes nothing and raises no
                // error.
                await context.PrinterDevices
                     .Where(p => p.Name == printerName)
                     .ExecuteDeleteAsync(cToken);
            }
            finally
            {
                semaphore.Release();
            }
        }

        public async Task<PrinterDeviceEntity> GetByName(string printerName, CancellationToken cToken)
        {
            await semaphore.WaitAsync(cToken);
            try
            {
                // Returns null when no printer has this name; with several matches, one of them is
                // returned.
                return await context.PrinterDevices
                    .FirstOrDefaultAsync(p => p.Name == printerName, cToken);
            }
            finally
            {
                semaphore.Release();
            }
        }
    }
}
