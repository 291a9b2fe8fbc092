using System;

namespace CalleNix.Domain.Commons
{
    public interface IChmod
    {
        [Flags]
        // User:  4 read, 2 write, 1 execute
        // Group: 4 read, 2 write, 1 execute
        // Other: 4 read, 2 write, 1 execute
        public enum ChmodPermissions
        {
            /// <summary>
            /// Decimal forms of the Unix mode bits. Example: UserRead|UserWrite|GroupRead|OtherRead
            /// = 256+128+32+4 = 420, which is octal 644.
            /// </summary>
            UserRead = 256,
            UserWrite = 128,
            UserExecute = 64,
            GroupRead = 32,
            GroupWrite = 16,
            GroupExecute = 8,
            OtherRead = 4,
            OtherWrite = 2,
            OtherExecute = 1,
        }

        void Set(string fileName, ChmodPermissions flags);
    }
}
