/*
 * Abstracts file access: opening streams for reading or writing, and querying file sizes.
 */
namespace Talletro.Client;

public interface IFileAccessor
{
    Stream OpenRead(string path);
    Stream OpenWrite(string path, FileMode fileMode = FileMode.Create);
    long GetFileSize(string path);
};
