/*
 * Holds the descriptive fields of one certificate as an immutable record, set only through object
 * initializers or with-expressions. Unset text fields read as empty strings, so callers can
 * display them without null checks, while a few fields start as null.
 */
namespace Briraria.Bellaria.Crypto.Client.Core.DTOs;

internal record CertInfoDto
{
    public string Id { get; init; } = string.Empty;
    public string Type { get; init; } = string.Empty;
    public string Validity { get; init; } = string.Empty;
    /// <summary>
    /// ValidityNumber and ValidityStatus stay null unless set, so callers can tell an absent value
    /// from zero.
    /// </summary>
    public ulong? ValidityNumber { get; init; } = null;
    public ulong? ValidityStatus { get; init; } = null;
    public string Version { get; init; } = string.Empty;
    public string Serial { get; init; } = string.Empty;
    public string SignatureAlg { get; init; } = string.Empty;
    public string HashAlg { get; init; } = string.Empty;
    public string Thumbprint { get; init; } = string.Empty;
    public string Issuer { get; init; } = string.Empty;
    public string OIDIssuer { get; init; } = string.Empty;
    public string X500NameIssuer { get; init; } = string.Empty;
    public string ValidFrom { get; init; } = string.Empty;
    public string ValidFromUTC { get; init; } = string.Empty;
    public string ValidTo { get; init; } = string.Empty;
    public string ValidToUTC { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string Subject { get; init; } = string.Empty;
    public string OIDDescription { get; init; } = string.Empty;
    public string X500Subject { get; init; } = string.Empty;
    public string X500Description { get; init; } = string.Empty;
    public string X500NameDescription { get; init; } = string.Empty;
    public string SubjectTags { get; init; } = string.Empty;
    public string IssuerTags { get; init; } = string.Empty;
    public string PublicKeyAlg { get; init; } = string.Empty;
    public string PublicKey { get; init; } = string.Empty;
    public string PublicKeyParams { get; init; } = string.Empty;
    public bool HasPrivateKey { get; init; } = false;
    public string IssuerUniqueId { get; init; } = string.Empty;
    public string SubjectUniqueId { get; init; } = string.Empty;
    public string PublicKeyHashAlgs { get; init; } = string.Empty;
    public string RawData { get; init; } = string.Empty;
    /// <summary>
    /// KeyUsage, KeyUsageStr and KeyUsageArray are set independently, and nothing here keeps them
    /// in agreement.
    /// </summary>
    public int KeyUsage { get; init; } = 0;
    public string KeyUsageStr { get; init; } = string.Empty;
    /// <summary>
    /// Although its type is non-nullable, KeyUsageArray is null when unset, so readers must check
    /// it.
    /// </summary>
    public string[] KeyUsageArray { get; init; } = null!;
    public string Error { get; init; } = string.Empty;
    /// <summary>
    /// Record equality compares arrays by reference, so two records whose arrays hold equal items
    /// still compare unequal.
    /// </summary>
    public CertExtensionDto[] Extensions { get; init; } = [];
    /// <summary>
    /// IssuerCert nests another record of this type to form an issuer chain, and it is null where
    /// the chain ends.
    /// </summary>
    public CertInfoDto IssuerCert { get; init; } = null!;
}
