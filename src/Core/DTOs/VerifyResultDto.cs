/*
 * Pairs numeric signature and certificate verification results with their string forms.
 */
using System.Diagnostics.CodeAnalysis;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs;

[SuppressMessage("Major Bug", "S3475:\"ToString\" should be overridden instead of overloaded", Justification = "It is nessesary to preserve the valid behaviour on client")]
internal class VerifyResultDto
{
    #region Свойства

    /// <summary>
    /// Declared as a class, not a record, so equality is by reference, even inside records that
    /// embed it.
    /// </summary>
    public long SignatureVerifyResult { get; init; }

    public long CertificateVerifyResult { get; init; }

    public string SignatureVerifyResultString { get; init; } = string.Empty;

    public string CertificateVerifyResultString { get; init; } = string.Empty;

    #endregion
}
