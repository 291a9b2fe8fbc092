/*
 * Ends a quota viewer session by removing its entry from the session memory cache by id. A missing
 * or empty id is refused with 400 before the cache is touched.
 */
using Microsoft.AspNetCore.Mvc;

using CalleNix.Domain.Features.SessionMemory;
using CalleNix.Domain.Models;

using Serilog;

namespace CalleNix.Controllers.QuotaViewerApi;

[Route("api/v1/quotaViewer/Logoff")]
public class QuotaViewerLogoff : ControllerBase
{
    private readonly ISessionMemoryCache sessionMemoryCache;

    public QuotaViewerLogoff(ISessionMemoryCache sessionMemoryCache)
    {
        this.sessionMemoryCache = sessionMemoryCache;
    }

    [HttpPost]
    [ProducesResponseType(200)]
    [ProducesResponseType(500)]
    public Task<IActionResult> Post([FromQuery] string sessionId)
    {
        Log.Debug("POST api/v1/quotaViewer/Logoff :\n" + sessionId);
        if (string.IsNullOrEmpty(sessionId))
        {
            return Task.FromResult((IActionResult)BadRequest("sessionId should not be null or empty"));
        }

        // A fresh PrintJob is passed; the session id is the only request value used.
        this.sessionMemoryCache.RemoveCache(new PrintJob(), sessionId);

        return Task.FromResult((IActionResult)Ok());
    }
}
