/*
 * Holds one signature extension as plain strings, each defaulting to empty rather than null.
 * SignInfoDto collects these in its Extensions array.
 */
using System.Diagnostics.CodeAnalysis;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs;

[SuppressMessage("Major Bug", "S3475:\"ToString\" should be overridden instead of overloaded", Justification = "It is nessesary to preserve the valid behaviour on client")]
internal record SignExtensionDto
{
    #region Свойства

    public string Oid { get; init; } = string.Empty;

    public string Data { get; init; } = string.Empty;

    public string InterpretedString { get; init; } = string.Empty;

    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// The Extension-prefixed properties are independent of Name, Oid, Data and InterpretedString;
    /// nothing here copies one set into the other.
    /// </summary>
    public string ExtensionName { get; init; } = string.Empty;

    public string ExtensionOID { get; init; } = string.Empty;

    public string ExtensionInterpretedString { get; init; } = string.Empty;

    public string ExtensionInterpretedData { get; init; } = string.Empty;

    #endregion
}
