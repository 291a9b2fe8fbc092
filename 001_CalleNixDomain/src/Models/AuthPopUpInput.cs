/*
 * Holds the input for an authentication pop-up whose kind is passed in by the caller, along with
 * the domain list, a quota-viewer flag and the password-remember option, which defaults to on.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace CalleNix.Domain.Models;

#nullable disable

[ExcludeFromCodeCoverage]
public class AuthPopUpInput : PopUpInputBase
{
    public List<string> Domains {get;set;} = new();
    public bool IsQuotaViewerAuth {get;set;}
    public bool EnablePasswordRemember {get;set;} = true;

    /// <summary>
    /// Only a null value is left out of the JSON, so the empty default is still written.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string Error {get;set;} = string.Empty;

    public AuthPopUpInput(InterfaceType type) : base(type) {}
}
