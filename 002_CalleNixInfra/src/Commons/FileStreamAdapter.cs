/*
 * Writes an uploaded form file to a disk path; FileMode.Create overwrites any existing file, and
 * the stream is disposed after copying.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;

namespace CalleNix.Infra.Commons;

[ExcludeFromCodeCoverage]
public class FileStreamAdapter : IFileStream
{
	public async Task CopyFormFileDataToAsync(IFormFile file, string filePath)
	{
		await using var fileStream = new FileStream(filePath, FileMode.Create);
		await file.CopyToAsync(fileStream);
	}
}
