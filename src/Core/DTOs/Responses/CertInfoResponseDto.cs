/*
 * Response carrying certificate info: CertInfo must be set at creation, though null is allowed.
 */
namespace Briraria.Bellaria.Crypto.Client.Core.DTOs.Responses;

internal sealed record CertInfoResponseDto : ResponseBase
{
    #region Свойства

    public required CertInfoDto? CertInfo { get; init; }

    #endregion
}
