/*
 * Tests the client's parsing and mapping rules on values built inside each test. Several areas are
 * covered: store-location strings, key-value, date, flag and integer parsing, finding the
 * signature kind from raw content, and turning service DTOs into CertInfo, SignInfo and
 * AttrCertInfo. The DTO tests build their input with record with-expressions. They check which
 * field wins when two fields carry the same value, and when a conversion gives null, drops a
 * nested part or throws. The last class checks how a configured address becomes a protocol and
 * URL, and how ServiceRegInfo reads JSON from a zero-padded buffer.
 */
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Briraria.Bellaria.Crypto.Client.Application.Helpers;
using Briraria.Bellaria.Crypto.Client.Core.DTOs;
using Briraria.Bellaria.Crypto.Client.Core.Enums;
using Briraria.Bellaria.Crypto.Client.Core.Extensions;
using Briraria.Bellaria.Crypto.Client.Infrastructure.Helpers;
using Briraria.Bellaria.Crypto.Client.Infrastructure.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Briraria.Bellaria.Crypto.Client.Tests.RulesTests;

// Правила первого коммита, которые проверяются без сервиса.

public class StoreLocationInfoParserTests
{
    [Theory]
    [InlineData("sscu:My", "sscu", "My", "")]
    [InlineData(@"sslm:\\server\Root", "sslm", "Root", "server")]
    public void TryParseSingle_ReadsLocationAddressName_AndToStringRestoresTheSource(string raw, string location, string name, string address)
    {
        // Local entries get an empty Address, and a \\server\ prefix fills Address with "server".
        var info = StoreLocationInfoParser.TryParseSingle(raw);

        Assert.NotNull(info);
        Assert.Equal((location, name, address), (info.Location, info.Name, info.Address));
        // ToString must rebuild the exact input, so parsing an entry and printing it gives back
        // the original text.
        Assert.Equal(raw, info.ToString());
    }

    [Theory]
    [InlineData("")]
    [InlineData("My")]              // нет ':'
    [InlineData(":My")]             // нет location
    [InlineData("sscu:")]           // пустое имя
    [InlineData(@"sslm:\\server")]  // \\ без имени хранилища
    [InlineData(@"sslm:\\server\")]
    [InlineData(@"sslm:\\a\b\c")]   // лишний уровень
    public void TryParseSingle_RejectsInvalidEntries(string raw)
    {
        // Each malformed form gives null rather than throwing, which lets callers filter entries
        // one at a time.
        Assert.Null(StoreLocationInfoParser.TryParseSingle(raw));
    }

    [Fact]
    public void ParseMany_SplitsOnTabSpaceSemicolon_AndDropsInvalidEntries()
    {
        // Tabs, spaces and semicolons all separate entries, and runs of separators give no empty
        // entries. "bad", "sscu:" and the \\onlyaddr entry are dropped, which leaves three entries
        // in input order.
        var raw = "sscu:My\tsslm:Root;;  bad  " + @"sslm:\\srv\Root;sscu:;sslm:\\onlyaddr";

        var parsed = StoreLocationInfoParser.ParseMany(raw).Select(s => (s.Location, s.Name, s.Address)).ToArray();

        Assert.Equal(new[] { ("sscu", "My", ""), ("sslm", "Root", ""), ("sslm", "Root", "srv") }, parsed);
        // A null string gives an empty sequence, not an exception.
        Assert.Empty(StoreLocationInfoParser.ParseMany(null));
    }
}

public class ParserHelperTests
{
    [Fact]
    public void ParseCommaSeparatedKeyValue_TrimsKeys_UnquotesValues_IgnoresKeyCase()
    {
        // The quoted O value keeps its inner comma and loses its quotes, and the spaces around '='
        // and ',' are trimmed.
        var map = ParserHelper.ParseCommaSeparatedKeyValue("CN=Ivanov, O=\"Romashka, LLC\" , 2.5.4.6 = RU");

        Assert.Equal(3, map.Count);
        // Looking up "cn" finds the key written as "CN", so keys compare without regard to case.
        Assert.Equal("Ivanov", map["cn"]);
        Assert.Equal("Romashka, LLC", map["O"]);
        Assert.Equal("RU", map["2.5.4.6"]);
        Assert.Empty(ParserHelper.ParseCommaSeparatedKeyValue(""));
    }

    [Fact]
    public void ParseLineSeparatedKeyValue_ReadsOneCrLfSeparatedPairPerLine()
    {
        // In this form only CRLF separates pairs. A line without '=' becomes a key with an empty
        // value.
        var map = ParserHelper.ParseLineSeparatedKeyValue("2.5.4.3=Ivanov I.I.\r\n1.2.643.100.3=12345678901\r\n2.5.4.10=\"A=B\"\r\n2.5.4.11");

        Assert.Equal(4, map.Count);
        Assert.Equal("Ivanov I.I.", map["2.5.4.3"]);
        Assert.Equal("12345678901", map["1.2.643.100.3"]);
        // The value is split at the first '=' only, and quotes are kept here, unlike in the
        // comma-separated form.
        Assert.Equal("\"A=B\"", map["2.5.4.10"]);
        Assert.Equal("", map["2.5.4.11"]);
        Assert.Empty(ParserHelper.ParseLineSeparatedKeyValue(""));
    }

    /// <summary>
    /// 12:07:45+03:00 minus three hours gives 09:07:45 UTC. The two local-style inputs have no
    /// offset and keep their clock time 12:34 as UTC, with no local-time conversion.
    /// </summary>
    [Theory]
    [InlineData("2025-06-10T09:07:45Z", 9, 7, 45)]       // ISO, UTC
    [InlineData("2025-06-10T12:07:45+03:00", 9, 7, 45)]  // смещение переводится в UTC
    [InlineData("12:34 10.06.2025", 12, 34, 0)]          // ru-RU: dd.MM.yyyy
    [InlineData("06/10/2025 12:34", 12, 34, 0)]          // en-US: MM/dd/yyyy
    public void ParseUtcDateTime_GuessesTheFormat_AndReturnsUtc(string value, int hour, int minute, int second)
    {
        var dt = ParserHelper.ParseUtcDateTime(value);

        Assert.Equal(new DateTime(2025, 6, 10, hour, minute, second, DateTimeKind.Utc), dt);
        Assert.Equal(DateTimeKind.Utc, dt.Kind);
    }

    [Fact]
    public void ParseUtcDateTime_UnreadableOrEmpty_IsNullOrFormatException()
    {
        // The nullable and ISO variants give null for empty or unreadable input, while
        // ParseUtcDateTime throws FormatException instead.
        Assert.Null(ParserHelper.ParseUtcDateTimeNullable(""));
        Assert.Null(ParserHelper.ParseUtcDateTimeNullable("not a date"));
        Assert.Throws<FormatException>(() => ParserHelper.ParseUtcDateTime("not a date"));
        Assert.Null(ParserHelper.ParseIsoUtc(""));
    }

    /// <summary>
    /// 33 = 1 + 32, the NotTimeValid and UntrustedRoot bits of X509ChainStatusFlags, so other codes
    /// are taken as that flag set bit for bit.
    /// </summary>
    [Theory]
    [InlineData(16199UL, X509ChainStatusFlags.NoError)] // CERT_TRUST_IS_PEER_TRUSTED не считается ошибкой
    [InlineData(33UL, X509ChainStatusFlags.NotTimeValid | X509ChainStatusFlags.UntrustedRoot)]
    public void ParseX509Flags_MapsTheCode_ExceptPeerTrusted(ulong code, X509ChainStatusFlags expected)
    {
        Assert.Equal(expected, ParserHelper.ParseX509Flags(code));
    }

    [Theory]
    [InlineData("3", 3)]
    [InlineData("V3", 3)]           // нецифровые символы отбрасываются
    [InlineData("", 0)]
    [InlineData("none", 0)]
    [InlineData("99999999999", 0)]  // переполнение int
    public void ParseIntOrDefault_KeepsDigitsOnly_ZeroOtherwise(string value, int expected)
    {
        // Every failing case gives 0 rather than throwing, including eleven nines, which exceed
        // int.MaxValue of 2147483647.
        Assert.Equal(expected, ParserHelper.ParseIntOrDefault(value));
    }

    [Fact]
    public void SplitTopLevelBySemicolon_IgnoresQuotedSemicolons_AndUnquoteStripsOuterQuotes()
    {
        // The quoted Tsa value keeps both its semicolons and its quotes, and spaces around parts
        // are trimmed.
        var parts = ParserHelper.SplitTopLevelBySemicolon("a=1; Tsa=\"CN=T;O=X\" ;;b=2;");

        // ";;" gives one empty part in the middle, but the trailing ";" adds no empty part at the
        // end.
        Assert.Equal(new[] { "a=1", "Tsa=\"CN=T;O=X\"", "", "b=2" }, parts);
        // Unquote trims the spaces first, then strips the one pair of outer quotes.
        Assert.Equal("CN=T;O=X", ParserHelper.Unquote(" \"CN=T;O=X\" "));
        // A lone opening quote with no closing quote is kept as it is.
        Assert.Equal("\"open", ParserHelper.Unquote("\"open"));
    }
}

public class SignatureHelperTests
{
    [Theory]
    [InlineData("<SES><Doc/></SES>", false, "SES")]
    [InlineData("<ses>abc", true, "SES")]
    [InlineData("<?xml version=\"1.0\"?><root a=\"1\"><b/></root>", false, "Xml")]
    [InlineData("<root a=\"1\"><b/></root>", true, "Xml")]
    [InlineData("hex:308203A106092A864886F70D010702A0", false, "Unified")]  // DER CMS
    [InlineData("hex:308203A106092A864886F70D010702A0", true, "Unified")]
    [InlineData("<root><b></root>", false, "Unified")]                      // не XML
    [InlineData(null, false, "Attached")]
    [InlineData("", false, "Attached")]
    [InlineData("hex:3001", false, "Attached")]                             // короче 4 байт
    public void GetTypeSignature_DetectsTheKindFromContent_EvenInBase64(string? content, bool asBase64, string expected)
    {
        // The input is UTF-8 text, or hex bytes after the "hex:" prefix.
        byte[]? data = content == null ? null
            : content.StartsWith("hex:") ? Convert.FromHexString(content[4..])
            : Encoding.UTF8.GetBytes(content);
        // Base64 text of the same bytes must be detected as the same kind. The lowercase "<ses>"
        // case shows the tag match ignores case. Malformed XML falls back to Unified like the CMS
        // bytes, and null, empty or very short input counts as Attached.
        if (asBase64)
        {
            data = Encoding.ASCII.GetBytes(Convert.ToBase64String(data!));
        }

        Assert.Equal(Enum.Parse<SignatureTypeEnum>(expected), SignatureHelper.GetTypeSignature(data!, CancellationToken.None));
    }
}

public class CertInfoDtoExtensionsTests
{
    /// <summary>
    /// Gives the From date in ISO form and the To date in day-first local form, so a single
    /// conversion reads both date formats.
    /// </summary>
    internal static CertInfoDto Cert(string serial, string id = "") => new()
    {
        Id = id,
        Serial = serial,
        Issuer = "CN=Test CA",
        ValidFromUTC = "2025-01-01T00:00:00Z",
        ValidToUTC = "12:00 31.12.2026",
    };

    [Fact]
    public void ToCertInfo_MapsDatesTagsAlgorithmsExtensionsAndIssuer()
    {
        // The DTO fills both the current and the older field for the same value, so the test can
        // show which one wins.
        var dto = Cert("01AB") with
        {
            Version = "V3",
            ValidityStatus = 32,
            ValidityNumber = 1,
            Subject = "CN=Leaf",
            Description = "old subject",
            OIDIssuer = "2.5.4.3=Test CA, 2.5.4.10=\"Org, LLC\"",
            SubjectTags = "2.5.4.3=Leaf\r\n1.2.643.100.3=12345678901",
            PublicKey = "0440AB",
            PublicKeyParams = "0500",
            PublicKeyAlg = "ГОСТ Р 34.10-2012 для ключей подписи (1.2.643.7.1.1.1.1)",
            PublicKeyHashAlgs = "ГОСТ Р 34.11-2012 256 бит (1.2.643.7.1.1.2.2)\r\nГОСТ Р 34.11-2012 512 бит (1.2.643.7.1.1.2.3)",
            SignatureAlg = "1.2.840.113549.1.1.11",
            RawData = Convert.ToBase64String(new byte[] { 1, 2, 3 }),
            Extensions =
            [
                new CertExtensionDto
                {
                    OidValue = "2.5.29.15", OidFriendlyName = "Key Usage", Critical = true,
                    RawData = Convert.ToBase64String(new byte[] { 3, 2, 5, 160 }), FormattedData = "Digital Signature"
                }
            ],
            IssuerCert = Cert("02", "ca-id") with { Subject = null!, Description = "CN=Test CA", ValidityNumber = 1 },
        };

        var cert = dto.ToCertInfo();

        Assert.NotNull(cert);
        Assert.Equal("01ABCN=Test CA", cert.CertId);   // без Id: Serial + Issuer
        // Version "V3" becomes 3.
        Assert.Equal(3, cert.Version);
        Assert.Equal(X509ChainStatusFlags.UntrustedRoot, cert.ValidityStatus); // ValidityStatus важнее ValidityNumber
        Assert.Equal("CN=Leaf", cert.Subject);         // Subject важнее устаревшего Description
        Assert.Equal(new DateTime(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc), cert.ValidFromUTC);
        Assert.Equal(new DateTime(2026, 12, 31, 12, 0, 0, DateTimeKind.Utc), cert.ValidToUTC);
        Assert.Equal("Org, LLC", cert.OIDIssuer["2.5.4.10"]);
        Assert.Equal("12345678901", cert.SubjectTags["1.2.643.100.3"]);
        // IssuerTags is empty, not null, when the DTO does not set it.
        Assert.Empty(cert.IssuerTags);
        // The OID comes from the parentheses at the end of the algorithm's display name.
        Assert.Equal("1.2.643.7.1.1.1.1", cert.PublicKeyInfo.AlgorithmOid.Value);
        Assert.Equal(("0440AB", "0500"), (cert.PublicKeyInfo.Key, cert.PublicKeyInfo.Parameters));
        // PublicKeyHashAlgs holds one display name per CRLF line and gives one OID per line.
        Assert.Equal(new[] { "1.2.643.7.1.1.2.2", "1.2.643.7.1.1.2.3" }, cert.HashAlgorithms.Select(o => o.Value));
        // A bare OID in SignatureAlg is used as it is.
        Assert.Equal("1.2.840.113549.1.1.11", cert.SignAlgorithm.Value);
        // RawData is decoded from Base64.
        Assert.Equal(new byte[] { 1, 2, 3 }, cert.RawData);

        var ext = Assert.Single(cert.Extensions);
        Assert.Equal(("2.5.29.15", "Key Usage", true), (ext.Oid.Value, ext.Oid.FriendlyName, ext.Critical));
        Assert.Equal(new byte[] { 3, 2, 5, 160 }, ext.RawData);
        Assert.Equal("Digital Signature", ext.FormattedData);

        Assert.NotNull(cert.IssuerCert);
        Assert.Equal("ca-id", cert.IssuerCert.CertId);
        Assert.Equal("CN=Test CA", cert.IssuerCert.Subject); // Subject == null -> Description
        // The issuer has no ValidityStatus, so its ValidityNumber of 1 is mapped and gives
        // NotTimeValid. The leaf's ValidityStatus of 32 gives UntrustedRoot.
        Assert.Equal(X509ChainStatusFlags.NotTimeValid, cert.IssuerCert.ValidityStatus);
        Assert.Null(cert.IssuerCert.PublicKeyInfo);           // нет ключа/алгоритма/параметров
    }

    [Theory]
    [InlineData("01", "NEED")]  // нет закрытого ключа в CSP
    [InlineData("", "")]        // нет серийного номера
    public void ToCertInfo_SkipsCertificatesThatFailValidation(string serial, string error)
    {
        // Either condition alone makes ToCertInfo return null. In the second row Error is empty,
        // so the empty serial is enough.
        Assert.Null((Cert(serial) with { Error = error }).ToCertInfo());
    }

    [Fact]
    public void ToCertInfo_UnreadableDate_IsFormatException_ButBadIssuerIsDropped()
    {
        // An unreadable ValidToUTC on the certificate itself throws FormatException.
        Assert.Throws<FormatException>(() => (Cert("01") with { ValidToUTC = "soon" }).ToCertInfo());

        // The same fault inside IssuerCert only drops the issuer, and the leaf certificate is
        // still returned.
        var cert = (Cert("01") with { IssuerCert = Cert("02") with { ValidToUTC = "soon" } }).ToCertInfo();
        Assert.NotNull(cert);
        Assert.Null(cert.IssuerCert);
    }
}

public class SignInfoDtoExtensionsTests
{
    /// <summary>
    /// Only an extension with this OID is decoded as a timestamp token.
    /// </summary>
    private const string TstOid = "1.2.840.113549.1.9.16.2.14";

    [Fact]
    public void ToSignInfo_TimeStampExtension_BecomesTstInfo_OtherOidsDoNot()
    {
        // The token uses the ';'-separated format with quoted values that SplitTopLevelBySemicolon
        // splits, so the quoted Tsa keeps its own semicolons. It starts with a U+FEFF character.
        var tstText = "\uFEFFVersion=1;Serial=0A1B;Policy=1.2.3.4;HashAlg=1.2.643.7.1.1.2.2;HashValue=AB01;"
                      + "Accuracy=\"1s\";Ordering=false;Nonce=7;Tsa=\"CN=TSA;O=Org\";UtcTime=\"2025-06-10T09:07:45Z\"";
        // The text is encoded as UTF-16 through Encoding.Unicode and then as Base64, and the
        // conversion must decode it in that order.
        var tstData = Convert.ToBase64String(Encoding.Unicode.GetBytes(tstText));
        var dto = new SignInfoDto
        {
            SignId = "s1",
            SignAlg = "1.2.643.7.1.1.3.2",
            HashAlg = "1.2.643.7.1.1.2.2",
            SignTimeISO = "2025-06-10T09:07:40Z",
            Extensions =
            [
                new SignExtensionDto { Oid = "1.2.840.113549.1.9.5", Name = "signingTime", InterpretedString = "t" },
                new SignExtensionDto { ExtensionOID = TstOid, ExtensionName = "timeStampToken", ExtensionInterpretedData = tstData },
            ],
            CoSigners = [new SignInfoDto { SignId = "s2", Extensions = [new SignExtensionDto { Oid = "1.2.3", Data = tstData }] }],
        };

        var sign = dto.ToSignInfo();

        Assert.Equal(new DateTime(2025, 6, 10, 9, 7, 40, DateTimeKind.Utc), sign.SignTimeISO);
        Assert.Equal("1.2.643.7.1.1.3.2", sign.SignAlgorithm.Value);
        // The two extensions fill different field sets of SignExtensionDto, yet both must give a
        // Name.
        Assert.Equal(new[] { "signingTime", "timeStampToken" }, sign.Extensions.Select(e => e.Name));
        Assert.Equal(TstOid, sign.Extensions[1].Oid.Value);  // UTC-поля используются, если основные пусты

        var tst = sign.TstInfo;
        Assert.NotNull(tst);
        Assert.Equal(("1", "0A1B", "1.2.3.4"), (tst.Version, tst.Serial, tst.Policy));
        Assert.Equal(("1.2.643.7.1.1.2.2", "AB01"), (tst.HashAlgorithm, tst.HashValue));
        // Accuracy, Ordering and Nonce come back as unquoted strings, not as parsed values.
        Assert.Equal(("1s", "false", "7"), (tst.Accuracy, tst.Ordering, tst.Nonce));
        Assert.Equal("CN=TSA;O=Org", tst.Tsa);
        // The unquoted UtcTime is parsed as 09:07:45 UTC.
        Assert.Equal(new DateTime(2025, 6, 10, 9, 7, 45, DateTimeKind.Utc), tst.TimeStampUTC);

        // Co-signers are converted with the same rules as the top-level signature.
        var co = Assert.Single(sign.CoSigners);
        Assert.Equal("s2", co.SignId);
        Assert.Null(co.TstInfo);   // те же данные под другим OID — не штамп времени
    }
}

public class AttrCertInfoDtoExtensionsTests
{
    /// <summary>
    /// AttributesTags holds one OID=value pair per CRLF line. The title value has spaces around it.
    /// </summary>
    private static AttrCertInfoDto Dto() => new()
    {
        Id = "ac1",
        Serial = "77",
        Version = "2",
        SignatureAlg = "1.2.643.7.1.1.3.2",
        HashAlg = "1.2.643.7.1.1.2.2",
        ValidFrom = "10.06.2025",
        ValidFromUTC = "2025-06-10T00:00:00Z",
        ValidTo = "10.06.2026",
        ValidToUTC = "2026-06-10T00:00:00Z",
        ValidityNumber = 1,
        AttributesTags = "2.5.4.12= Chief accountant \r\n2.5.4.10=Romashka\r\n1.2.643.100.3=11223344595\r\n1.2.643.3.131.1.1=770123456789",
        Attributes = [new AttrCertAttributeDto { OidValue = "2.5.4.12", OidFriendlyName = "title", RawData = "AQI=", FormattedData = "Chief accountant" }],
    };

    [Fact]
    public void ToAttrCertInfo_MapsAttributes_AndSummaryTakesSnilsInnTitle()
    {
        var info = Dto().ToAttrCertInfo();

        Assert.NotNull(info);
        Assert.Equal(("ac1", "77", 2), (info.CertId, info.Serial, info.Version));
        // ValidityNumber 1 gives NotTimeValid here as well, the same as for CertInfo.
        Assert.Equal(X509ChainStatusFlags.NotTimeValid, info.ValidityStatus);
        Assert.Equal(1, info.ValidityNumber);
        Assert.Equal(new DateTime(2026, 6, 10, 0, 0, 0, DateTimeKind.Utc), info.ValidToUTC);
        var attr = Assert.Single(info.Attributes);
        Assert.Equal(("2.5.4.12", "title", "Chief accountant"), (attr.OidValue, attr.OidFriendlyName, attr.FormattedData));
        // "AQI=" is Base64 for the bytes 1 and 2.
        Assert.Equal(new byte[] { 1, 2 }, attr.RawData);

        var summary = info.ToAttrCertSummary();
        Assert.NotNull(summary);
        Assert.Equal("77", summary.Serial);
        Assert.Equal(info.ValidFrom, summary.ValidFrom);
        var tags = summary.AttributesTagsInfo!;
        // The job title comes back trimmed. Department is empty because the DTO has no department
        // tag.
        Assert.Equal(("Chief accountant", "Romashka", ""), (tags.JobTitle, tags.Organization, tags.Department));
        Assert.Equal(("11223344595", "770123456789"), (tags.Snils, tags.Inn));
        // A null AttrCertInfo gives a null summary.
        Assert.Null(AttrCertInfoDtoExtensions.ToAttrCertSummary(null));
    }

    [Theory]
    [InlineData(nameof(AttrCertInfoDto.ValidFrom))]
    [InlineData(nameof(AttrCertInfoDto.ValidFromUTC))]
    [InlineData(nameof(AttrCertInfoDto.ValidTo))]
    [InlineData(nameof(AttrCertInfoDto.ValidToUTC))]
    public void ToAttrCertInfo_WithoutAnyValidityDate_IsNull(string missing)
    {
        var dto = missing switch
        {
            nameof(AttrCertInfoDto.ValidFrom) => Dto() with { ValidFrom = "" },
            nameof(AttrCertInfoDto.ValidFromUTC) => Dto() with { ValidFromUTC = "" },
            nameof(AttrCertInfoDto.ValidTo) => Dto() with { ValidTo = "" },
            _ => Dto() with { ValidToUTC = "" },
        };

        // Blanking any one of the four date fields, local or UTC, makes ToAttrCertInfo return
        // null, so all four are required.
        Assert.Null(dto.ToAttrCertInfo());
    }
}

public class ConnectionPointLoaderServiceTests
{
    /// <summary>
    /// NullLogger throws away any log output from the loader.
    /// </summary>
    private static ConnectionPointLoaderService Loader() => new(NullLogger<ConnectionPointLoaderService>.Instance);

    [Theory]
    [InlineData("http://127.0.0.1:5080", "http", "http://127.0.0.1:5080")]           // локальный, но явный порт
    [InlineData("https://crypto.example:8443/api", "https", "https://crypto.example:8443/api")]
    [InlineData("MyPipe", "pipe", "pipe://MyPipe")]                                  // имя канала без схемы
    [InlineData(" pipe://MyPipe ", "pipe", "pipe://MyPipe")]                         // регистр имени сохраняется
    public void GetConnectionPointInfo_KeepsTheGivenAddress(string url, string protocol, string expectedUrl)
    {
        var point = Loader().GetConnectionPointInfo(url);

        Assert.Equal((protocol, expectedUrl), (point.Protocol, point.Url));
        // None of these addresses gets an access token.
        Assert.Null(point.AccessToken);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("  ")]
    [InlineData("http://")]
    public void GetConnectionPointInfo_InvalidUrl_IsArgumentException(string? url)
    {
        // Null, blank input, and a scheme with no host each throw ArgumentException.
        Assert.Throws<ArgumentException>(() => Loader().GetConnectionPointInfo(url!));
    }

    [Fact]
    public void ServiceRegInfo_Deserialize_ReadsTheJson_NotTheZeroFilledRestOfTheRegion()
    {
        // The JSON fills only the start of a 64 KiB buffer of zeros.
        var region = new byte[65536];
        Encoding.UTF8.GetBytes("{\"connectionPoints\":[{\"Protocol\":\"pipe\",\"Url\":\"pipe://bellaria\"}],\"version\":1}").CopyTo(region, 0);

        // Deserialize must stop at the end of the JSON and ignore the trailing zero bytes.
        var point = Assert.Single(ServiceRegInfo.Deserialize(region)!.connectionPoints!);

        Assert.Equal(("pipe", "pipe://bellaria"), (point.Protocol, point.Url));
    }
}
