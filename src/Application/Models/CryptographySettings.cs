/*
 * Holds the init string and certificate store list as an ICryptographySettings, the type
 * CryptoClientFactory.Create accepts; both default to empty strings.
 */
using Briraria.Bellaria.Crypto.Client.Application.Interfaces;

namespace Briraria.Bellaria.Crypto.Client.Application.Models
{
  public class CryptographySettings : ICryptographySettings
  {
    /// <inheritdoc />
    public string InitString { get; init; } = string.Empty;
    /// <inheritdoc />
    public string CertStores { get; init; } = string.Empty;

    /// <summary>
    ///  ctor
    /// </summary>
    public CryptographySettings()
    {
    }

    /// <summary>
    ///  ctor
    /// </summary>
    public CryptographySettings(string initString, string certStores)
    {
      // Values are stored as given, so passing null here overrides the empty-string default.
      InitString = initString;
      CertStores = certStores;
    }
  }
}
