/*
 * Groups the public server repositories behind one object, and builds each one over the same
 * PublicServerDbContext instance. Because the context is shared, its change tracker is shared too.
 * A save issued by one repository also writes changes pending from the others, and entities loaded
 * through one repository are tracked for all of them.
 */
using CalleNix.Domain.Commons.Database;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Infra.Database.Repositories.PublicServer;

namespace CalleNix.Infra.Database
{
    /// <summary>
    /// Unit of Work for Public Server Database
    /// </summary>
    public class PublicServerUnitOfWork : IPublicServerUnitOfWork
    {
        public IUserStationEntityRepository UserStationRepository { get; }

        public IVirtualQueueEntityRepository VirtualQueueRepository { get; }

        public IVirtualQueueTokenEntityRepository VirtualQueueTokenEntityRepository { get; }

        public IUserStationTokenEntityRepository UserStationTokenEntityRepository { get; }

        public IBannedUserStationsRepository BannedUserStationsRepository { get; }

        /// <summary>
        /// The caller keeps ownership of the context's lifetime; this class only holds it through
        /// its repositories.
        /// </summary>
        public PublicServerUnitOfWork(Infra.Commons.PublicServerDbContext context)
        {
            UserStationRepository = new UserStationEntityRepository(context);
            VirtualQueueRepository = new VirtualQueueEntityRepository(context);
            VirtualQueueTokenEntityRepository = new VirtualQueueTokenEntityRepository(context);
            UserStationTokenEntityRepository = new UserStationTokenEntityRepository(context);
            BannedUserStationsRepository = new BannedUserStationsRepository(context);
        }
    }
}
