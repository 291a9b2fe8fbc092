/*
 * Handles an encrypted legacy pop-up exchange. The body is decoded and decrypted into a request, a
 * factory picks a pop-up for it, and the pop-up's answer is serialized, encrypted and
 * Base64-encoded as the reply. Any exception along the way still returns 200, with a plain
 * response whose UserAction is "0".
 */
using Microsoft.AspNetCore.Mvc;
using CalleNix.Domain.Legacy.Crypto;
using CalleNix.Domain.Legacy.Models;
using CalleNix.Domain.Legacy.PopUps.ClientSide;
using System.Text;
using System.Text.Json;

namespace CalleNix.Controllers.V1.Legacy;

[Route("JalvaTec/torrelioPrint/Agent/")]
public class LegacyLiteController : ControllerBase
{
    readonly IKeyringLegacy keyringLegacy;
    readonly ILegacyClientPopUpFactory legacyClientPopUpFactory;

    public LegacyLiteController(
        IKeyringLegacy keyringLegacy,
        ILegacyClientPopUpFactory legacyClientPopUpFactory)
    {
        this.keyringLegacy = keyringLegacy;
        this.legacyClientPopUpFactory = legacyClientPopUpFactory;
    }

    [HttpPost]
    [Route("LiteCommunication")]
    public async Task<IActionResult> ProcessLiteCommunication(
        CancellationToken cToken)
    {
        try
        {
            var request = await GetRequestBody(cToken);
            
            var popUp = legacyClientPopUpFactory.Create(request);
            
            // The request is handed to both Create and Show: first to choose the pop-up, then to
            // display it and await the user's answer.
            var response = await popUp.Show(request, cToken);

            var preparedResponse = PrepareResponse(response);

            return Ok(preparedResponse);
        }
        catch (Exception)
        {
            // This fallback is not passed through PrepareResponse, so it is serialized as plain
            // JSON without encryption.
            return Ok(new LiteCommunicationResponse()
            {
                UserAction = "0"
            });
        }
    }
    /// <summary>
    /// Undoes the request wrapping in layers: Base64 text to bytes, decrypt, parse as a JSON string
    /// array, then parse its first element as the request. Invalid Base64, a failed decryption or
    /// bad JSON throws to the caller's catch.
    /// </summary>
    async Task<LiteCommunicationRequest> GetRequestBody(CancellationToken cToken)
    {
        using var reader = new StreamReader(Request.Body, Encoding.UTF8);

        var encryptedContent = await reader.ReadToEndAsync(cToken);

        var encryptedContentBytes = Convert.FromBase64String(encryptedContent);

        var decryptedContent = keyringLegacy.Decrypt(encryptedContentBytes);

        var keyvaluePairs = JsonSerializer.Deserialize<string[]>(decryptedContent);

        var jsonString = keyvaluePairs[0];


        var test = JsonSerializer.Deserialize<Dictionary<string, string>>(jsonString);

        var request = JsonSerializer.Deserialize<LiteCommunicationRequest>(jsonString);

        return request;
    }

    /// <summary>
    /// Reverses the request encoding without the array layer: serialize to JSON, encrypt, then
    /// Base64-encode.
    /// </summary>
    string PrepareResponse<T>(T request)
    {
        var responseString = JsonSerializer.Serialize(request);
        var encryptedResponse = keyringLegacy.Encrypt(responseString);
        return Convert.ToBase64String(encryptedResponse);
    }


}
