using System.Net.Sockets;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using CalleNix.Infra.Commons.Attributes;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Models;
using CalleNix.Domain.Defaults;

namespace CalleNix.Controllers.V1.RemoteServerApi
{
    /// <summary>
    /// This is an anonymous probe. A caller identifies this server by getting a 200 with a
    /// RemoteServer body.
    /// </summary>
    [Route("api/v1/[controller]")]
    [DisableRateLimiting]
    public class IsPrintServerController : ControllerBase
    {
        #region Fields
        private readonly IOSInformation osInformation;
        #endregion

        #region Constructors
        public IsPrintServerController(IOSInformation osInformation)
        {
            this.osInformation = osInformation;
        }
        #endregion

        /// <summary>
        /// Check if a client received a TORRELIO Print Server response or not.
        /// </summary>
        /// <returns>An <see cref="Ok"/> result if status code should be verified to know if it's TORRELIO Print Agent or not.</returns>
        [HttpGet]
        [AllowAnonymous]
        public Task<IActionResult> Get()
        {
            var localAddress = HttpContext.Connection.LocalIpAddress;
            var host = localAddress?.AddressFamily == AddressFamily.InterNetworkV6 ? $"[{localAddress}]" : $"{localAddress}";
            // The address is the local interface that received this request, paired with the fixed
            // HTTPS port. It is not a configured host name.
            var result = new RemoteServer
            {
                Address = new Uri($"https://{host}:{ServiceDefaults.CalleNixPortHttps}"),
                PlatformName = this.osInformation.GetOsPlatform().ToString()
            };
            return Task.FromResult<IActionResult>(this.Ok(result));
        }
    }
}
