/*
 * Holds an attribute certificate as the service returns it, using strings, nullable numbers and
 * nested DTO arrays rather than parsed types. Every string property defaults to empty and each
 * array to an empty array. As a result, an unset field reads as empty except RawData, the two
 * ulong values and IssuerCert, which stay null. Being a record with init-only setters, an instance
 * is fixed once built and compares by value.
 */
namespace Briraria.Bellaria.Crypto.Client.Core.DTOs;

/// <summary>
/// DTO атрибутивного сертификата, полученного от сервиса КАРМА.
/// </summary>
internal record AttrCertInfoDto
{
    #region Свойства

    public string Id { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to null rather than 0, so an unset value stays distinct from zero; the same holds
    /// for ValidityStatus.
    /// </summary>
    public ulong? ValidityNumber { get; init; } = null;

    public ulong? ValidityStatus { get; init; } = null;

    public string Version { get; init; } = string.Empty;

    public string Serial { get; init; } = string.Empty;

    public string SignatureAlg { get; init; } = string.Empty;

    public string HashAlg { get; init; } = string.Empty;

    public string Issuer { get; init; } = string.Empty;

    public string OIDIssuer { get; init; } = string.Empty;

    public string X500NameIssuer { get; init; } = string.Empty;

    public string HolderSerial { get; init; } = string.Empty;

    public string HolderIssuer { get; init; } = string.Empty;

    public string HolderOIDIssuer { get; init; } = string.Empty;

    public string HolderX500NameIssuer { get; init; } = string.Empty;

    public string ValidFrom { get; init; } = string.Empty;

    public string ValidFromUTC { get; init; } = string.Empty;

    public string ValidTo { get; init; } = string.Empty;

    public string ValidToUTC { get; init; } = string.Empty;

    public string IssuerUniqueId { get; init; } = string.Empty;

    public string IssuerTags { get; init; } = string.Empty;

    public string HolderIssuerTags { get; init; } = string.Empty;

    public string AttributesTags { get; init; } = string.Empty;

    /// <summary>
    /// Unlike the other strings this one has no initializer, so it is null when unset.
    /// </summary>
    public string? RawData { get; init; }

    public string Error { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to an empty array, so code can enumerate it without a null check unless null is set
    /// explicitly; the same applies to Extensions.
    /// </summary>
    public AttrCertAttributeDto[] Attributes { get; init; } = [];

    public CertExtensionDto[] Extensions { get; init; } = [];

    public CertInfoDto? IssuerCert { get; init; }

    #endregion
}
