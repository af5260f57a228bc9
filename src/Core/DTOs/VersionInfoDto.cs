/*
 * Reports application name, version, default module, system time and system info, all as strings.
 */
using System.Diagnostics.CodeAnalysis;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs;

[SuppressMessage("Major Bug", "S3475:\"ToString\" should be overridden instead of overloaded", Justification = "It is nessesary to preserve the valid behaviour on client")]
internal sealed record VersionInfoDto
{
    #region Свойства

    public string AppName { get; init; } = string.Empty;

    public string BellariaVersion { get; init; } = string.Empty;

    public string DefaultModule { get; init; } = string.Empty;

    /// <summary>
    /// Kept as a string, not a DateTime, so no parsing or time-zone handling happens here.
    /// </summary>
    public string SystemTime { get; init; } = string.Empty;

    public string SystemInfo { get; init; } = string.Empty;

    #endregion
}
