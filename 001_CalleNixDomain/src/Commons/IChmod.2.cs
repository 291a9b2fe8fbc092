/*
 * Sets Unix permission bits on a file from a flags value.
 */
namespace CalleNix.Domain.Commons;

public interface IChmod
{
    void Set(string fileName, ChmodPermissions flags);


    /// <summary>
    /// Each flag equals one Unix mode bit, so a combination sums to the octal mode. For example,
    /// _0755 is 256+128+64+32+8+4+1 = 493, which is octal 755.
    /// </summary>
    [Flags]
    public enum ChmodPermissions
    {
        UserRead = 256,
        UserWrite = 128,
        UserExecute = 64,
        GroupRead = 32,
        GroupWrite = 16,
        GroupExecute = 8,
        OtherRead = 4,
        OtherWrite = 2,
        OtherExecute = 1,
        UserReadAndWrite = UserRead | UserWrite,
        AllRead = UserRead | GroupRead | OtherRead,
        AllWrite = UserWrite | GroupWrite | OtherWrite,
        AllExecute = UserExecute | GroupExecute | OtherExecute,
        User_ReadWriteExecute = UserRead | UserWrite | UserExecute,
        _0755 = User_ReadWriteExecute | GroupRead | GroupExecute | OtherRead | OtherExecute,
    }
}
