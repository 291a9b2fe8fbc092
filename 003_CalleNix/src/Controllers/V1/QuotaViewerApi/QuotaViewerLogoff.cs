/*
 * Ends a quota viewer session by removing what is cached under the given session id. A missing or
 * empty sessionId query value gets 400; otherwise the cache removal is followed by 200.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Domain.Features.SessionMemory;
using CalleNix.Domain.Models;
using CalleNix.Infra.Commons.Attributes;

namespace CalleNix.Controllers.V1.QuotaViewerApi
{
    [Route("api/v1/quotaViewer/Logoff")]
    [DisableRateLimiting]
    public class QuotaViewerLogoff : ControllerBase
    {
        private readonly ISessionMemoryCache sessionMemoryCache;
        public QuotaViewerLogoff(ISessionMemoryCache sessionMemoryCache)
        {
            this.sessionMemoryCache = sessionMemoryCache;
        }

        [HttpPost]   
        [AllowAnonymous]      
        [DisabledIfPublicServer]
        public Task<IActionResult> Post([FromQuery] string? sessionId)
        {
            if (string.IsNullOrEmpty(sessionId))
            {
                IActionResult a = BadRequest("sessionId should not be null or empty");
                // Nothing here is awaited, so results are wrapped with Task.FromResult to match
                // the Task-returning signature.
                return Task.FromResult(a);
            }

            // A new, empty PrintJob is passed along with the session id; the id is the only
            // request data that reaches the cache.
            this.sessionMemoryCache.RemoveCache(new PrintJob(), sessionId);
            return Task.FromResult<IActionResult>(Ok());
        }
    }
}
