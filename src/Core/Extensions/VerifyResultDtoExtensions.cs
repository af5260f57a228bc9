/*
 * Copies the signature and certificate status codes and messages from the DTO into a VerifyResult
 * one-to-one, with no checks or defaults.
 */
using Briraria.Bellaria.Crypto.Client.Application.Models;
using Briraria.Bellaria.Crypto.Client.Core.DTOs;

namespace Briraria.Bellaria.Crypto.Client.Core.Extensions;

internal static class VerifyResultDtoExtensions
{
    public static VerifyResult ToVerifyResult(this VerifyResultDto dto)
    {
        return new VerifyResult
        {
            SignatureStatusCode = dto.SignatureVerifyResult,
            SignatureStatusMessage = dto.SignatureVerifyResultString,
            CertificateStatusCode = dto.CertificateVerifyResult,
            CertificateStatusMessage = dto.CertificateVerifyResultString,
        };
    }
}
