/*
 * Holds a certificate subject's name parts, job, organization and identifier fields as a record
 * with value equality. Every property is required, so an object initializer must set all nine, and
 * only Department can change afterwards.
 */
using System.Diagnostics;

namespace Briraria.Bellaria.Crypto.Client.Application.Models
{
  [DebuggerDisplay("{LastName} {FirstName} {MiddleName}|{Description}|{JobTitle}|{Organization}|{Department}|{Snils}|{Inn}")]
  public record CertSubjectInfo
  {
    public required string LastName { get; init; }
    public required string FirstName { get; init; }
    public required string MiddleName { get; init; }
    public required string Description { get; init; }
    public required string JobTitle { get; init; }
    public required string Organization { get; init; }
    public required string Department { get; set; }
    public required string Snils { get; init; }
    public required string Inn { get; init; }
  }
}
