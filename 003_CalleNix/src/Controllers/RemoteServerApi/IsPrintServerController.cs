/*
 * Describes this host to a remote caller as a RemoteServer. It gives an HTTPS address on port
 * 56571, built from the local IP the request came in on, and the OS platform name.
 */
using Microsoft.AspNetCore.Mvc;

using CalleNix.Domain.Commons;
using CalleNix.Domain.Models;

namespace CalleNix.Controllers.RemoteServerApi
{
    [Route("api/v1/[controller]")]
    public class IsPrintServerController : ControllerBase
    {
        private readonly IOSInformation osInformation;

        public IsPrintServerController(IOSInformation osInformation)
        {
            this.osInformation = osInformation;
        }

        [HttpGet]
        [ProducesResponseType(202)]
        [ProducesResponseType(400)]
        [ProducesResponseType(422)]
        public Task<IActionResult> Get()
        {
            var remoteServer = new RemoteServer
            {
                Address = new UriBuilder("https", HttpContext.Connection.LocalIpAddress?.ToString(), 56571).Uri,
                PlatformName = this.osInformation.GetOsPlatform().ToString()
            };

            return Task.FromResult((IActionResult)Ok(remoteServer));
        }
    }
}
