/*
 * Holds one attribute-certificate attribute as strings, each defaulting to empty rather than null.
 */
namespace Briraria.Bellaria.Crypto.Client.Core.DTOs;

internal record AttrCertAttributeDto
{
    public string OidFriendlyName { get; set; } = string.Empty;
    public string OidValue { get; set; } = string.Empty;
    public string RawData { get; set; } = string.Empty;
    public string FormattedData { get; set; } = string.Empty;
}
