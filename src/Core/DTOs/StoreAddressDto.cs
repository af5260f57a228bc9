/*
 * Names a store by location, name and address, all strings defaulting to empty.
 */
using System.Diagnostics.CodeAnalysis;

namespace Briraria.Bellaria.Crypto.Client.Core.DTOs;

[SuppressMessage("Major Bug", "S3475:\"ToString\" should be overridden instead of overloaded", Justification = "It is nessesary to preserve the valid behaviour on client")]
internal record StoreAddressDto
{
    #region Свойства

    /// <summary>
    /// Because this is a record, two instances with equal strings compare equal.
    /// </summary>
    public string Location { get; init; } = string.Empty;

    public string Name { get; init; } = string.Empty;

    public string Address { get; init; } = string.Empty;

    #endregion
}
