/*
 * Describes one signature and its verification outcome: the result text and optional structured
 * result, timing, algorithms, signer and attribute certificates, and extensions. CoSigners holds
 * further SignInfoDto values, so one instance can form a tree whose depth depends on whoever fills
 * it. String and array members default to empty, while the certificate and verify-result members
 * may be null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs;

[SuppressMessage("Major Bug", "S3475:\"ToString\" should be overridden instead of overloaded", Justification = "It is nessesary to preserve the valid behaviour on client")]
[SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility")]
[SuppressMessage("Design", "CA1051:Do not declare visible instance fields", Justification = "It is nessesary to preserve the valid behaviour on client")]
[SuppressMessage("Reliability", "CA2227:Collection properties should be read only", Justification = "It is nessesary to preserve the valid behaviour on client")]
internal record SignInfoDto
{
    #region Свойства

    public string VerifyResult { get; init; } = string.Empty;

    public VerifyResultDto? VerifyResultEx { get; init; }

    public string SignId { get; init; } = string.Empty;

    public string Comment { get; init; } = string.Empty;

    public string Uri { get; init; } = string.Empty;

    /// <summary>
    /// старое время. Использовать <see cref="SignTimeISO"/>
    /// </summary> 
    [Obsolete("старое время. Использовать SignTimeISO")]
    public string? SignTimeUTC { get; init; }

    /// <summary>
    /// Defaults to empty, unlike the obsolete SignTimeUTC, which stays null when unset.
    /// </summary>
    public string SignTimeISO { get; init; } = string.Empty;

    public string SignAlg { get; init; } = string.Empty;

    public string HashAlg { get; init; } = string.Empty;

    public bool IsAttached { get; init; }

    public AttrCertInfoDto? AttrCert { get; init; }

    public CertInfoDto? SignCert { get; init; }

    /// <summary>
    /// Record equality compares these arrays by reference, not by contents, and the empty default
    /// spares callers a null check.
    /// </summary>
    public SignInfoDto[] CoSigners { get; init; } = Array.Empty<SignInfoDto>();

    public SignExtensionDto[] Extensions { get; init; } = Array.Empty<SignExtensionDto>();

    #endregion
}
