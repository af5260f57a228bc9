/*
 * Response type, derived from ResponseBase, carrying optional attribute certificate info.
 */
namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Responses;

internal sealed record AttrCertInfoResponseDto : ResponseBase
{
    public AttrCertInfoDto? AttrCertInfo { get; set; }
}
