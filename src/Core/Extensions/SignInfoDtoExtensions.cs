/*
 * Turns a signature DTO into a SignInfo, recursing into co-signers and parsing times, algorithm
 * OIDs, certificates and extensions. The timestamp info is then derived from the converted
 * extensions. Any failure surfaces as a FormatException carrying the signature id.
 */
using System.Security.Cryptography;
using Briraria.Bellaria.Crypto.Client.Application.Models;
using Briraria.Bellaria.Crypto.Client.Core.DTOs;
using Briraria.Bellaria.Crypto.Client.Infrastructure.Helpers;

namespace Briraria.Bellaria.Crypto.Client.Core.Extensions;

internal static class SignInfoDtoExtensions
{
    public static SignInfo ToSignInfo(this SignInfoDto dto)
    {
        try
        {
            var result = new SignInfo
            {
                SignId = dto.SignId,
                Comment = dto.Comment,
                Uri = dto.Uri,
                SignTimeUTC = ParserHelper.ParseUtcDateTimeNullable(dto.SignTimeUTC),
                SignTimeISO = ParserHelper.ParseIsoUtc(dto.SignTimeISO),
                SignAlgorithm = new Oid(dto.SignAlg),
                HashAlgorithm = new Oid(dto.HashAlg),
                IsAttached = dto.IsAttached,
                AttrCert = dto.AttrCert?.ToAttrCertInfo(),
                SignCert = dto.SignCert?.ToCertInfo(),
                CoSigners = dto.CoSigners.Select(co => co.ToSignInfo()).OfType<SignInfo>().ToArray(),
                Extensions = dto.Extensions.Select(ex => ex.ToSignExtension()).OfType<SignExtension>().ToArray()
            };
            if (dto.VerifyResultEx != null)
            {
                result.VerifyResult = dto.VerifyResultEx.ToVerifyResult() ?? new VerifyResult();
            }
            // This must follow the initializer because it reads the converted Extensions list. The
            // first matching extension wins, and TstInfo stays null if none matches.
            result.TstInfo = result.Extensions
                .FirstOrDefault(ex => ex.Oid?.Value == "1.2.840.113549.1.9.16.2.14")
               ?.ToTstInfo();
            return result;
        }
        catch (Exception e)
        {
            // A failing co-signer is wrapped again at each level, so the message gives the outer
            // id followed by the inner message.
            throw new FormatException($"Десериализация подписи '{dto.SignId}'. Ошибка: {e.Message}", e);
        }
    }
}
