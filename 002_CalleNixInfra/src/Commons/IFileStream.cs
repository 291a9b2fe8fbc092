/*
 * Contract for copying an uploaded form file's data to a path.
 */
using Microsoft.AspNetCore.Http;

namespace CalleNix.Infra.Commons;

public interface IFileStream
{
    Task CopyFormFileDataToAsync(IFormFile file, string filePath);
}
