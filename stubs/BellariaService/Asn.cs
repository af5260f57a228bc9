// Заглушка (stand-in) криптосервиса для тестов и примера: разбор ASN.1 (подписанные объекты, атрибутные сертификаты).
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

namespace BellariaService;

/// <summary>
/// Разбор ASN.1: подписанный объект (tbs, алгоритм, подпись), уникальные идентификаторы сертификата,
/// имена GeneralNames, текст значения атрибута, атрибут подписанта с атрибутным сертификатом.
/// </summary>
internal static class Asn
{
    /// <summary>OID атрибута подписи id-aa-ets-signerAttr: в нём атрибутный сертификат ([1] certifiedAttributes).</summary>
    public const string SignerAttrOid = "1.2.840.113549.1.9.16.2.18";

    public static Asn1Tag Ctx(int number) => new(TagClass.ContextSpecific, number);

    /// <summary>Сертификат, CRL или атрибутный сертификат: SEQUENCE { tbs, AlgorithmIdentifier, BIT STRING }.</summary>
    public static (ReadOnlyMemory<byte> Tbs, string Algorithm, byte[] Signature) SplitSigned(ReadOnlyMemory<byte> der)
    {
        var outer = new AsnReader(der, AsnEncodingRules.DER).ReadSequence();
        var tbs = outer.ReadEncodedValue();
        string algorithm = outer.ReadSequence().ReadObjectIdentifier();
        byte[] signature = outer.ReadBitString(out _);
        return (tbs, algorithm, signature);
    }

    /// <summary>issuerUniqueID [1] и subjectUniqueID [2] из tbsCertificate (hex; пусто, если их нет).</summary>
    public static (string Issuer, string Subject) UniqueIds(byte[] certificate)
    {
        string issuer = string.Empty, subject = string.Empty;
        try
        {
            var tbs = new AsnReader(certificate, AsnEncodingRules.DER).ReadSequence().ReadSequence();
            if (tbs.PeekTag().HasSameClassAndValue(Ctx(0)))
                tbs.ReadEncodedValue();
            for (int i = 0; i < 6; i++) // serial, signature, issuer, validity, subject, subjectPublicKeyInfo
                tbs.ReadEncodedValue();
            while (tbs.HasData)
            {
                var tag = tbs.PeekTag();
                if (tag.HasSameClassAndValue(Ctx(1)))
                    issuer = Convert.ToHexString(tbs.ReadBitString(out _, Ctx(1)));
                else if (tag.HasSameClassAndValue(Ctx(2)))
                    subject = Convert.ToHexString(tbs.ReadBitString(out _, Ctx(2)));
                else
                    tbs.ReadEncodedValue();
            }
        }
        catch (AsnContentException)
        {
            // Нестандартная структура: идентификаторов нет.
        }
        return (issuer, subject);
    }

    /// <summary>Есть ли в CMS SignedData вложенное содержимое (eContent); нет — подпись отделённая.</summary>
    public static bool HasEncapsulatedContent(byte[] cms)
    {
        var contentInfo = new AsnReader(cms, AsnEncodingRules.BER).ReadSequence();
        contentInfo.ReadObjectIdentifier();
        var signedData = contentInfo.ReadSequence(Ctx(0)).ReadSequence();
        signedData.ReadEncodedValue(); // version
        signedData.ReadEncodedValue(); // digestAlgorithms
        var encapsulated = signedData.ReadSequence();
        encapsulated.ReadObjectIdentifier();
        return encapsulated.HasData;
    }

    /// <summary>Первое directoryName [4] из GeneralNames.</summary>
    public static X500DistinguishedName? FirstDirectoryName(AsnReader names)
    {
        while (names.HasData)
        {
            var tag = names.PeekTag();
            if (tag.HasSameClassAndValue(Ctx(4)))
                return new X500DistinguishedName(names.ReadSequence(tag).ReadEncodedValue().Span);
            names.ReadEncodedValue();
        }
        return null;
    }

    /// <summary>Текст значения: первая строка внутри (в глубину), число, OID или время; иначе hex.</summary>
    public static string Text(ReadOnlyMemory<byte> encoded)
    {
        try
        {
            var reader = new AsnReader(encoded, AsnEncodingRules.BER);
            var tag = reader.PeekTag();
            if (tag.TagClass == TagClass.Universal && !tag.IsConstructed)
            {
                var number = (UniversalTagNumber)tag.TagValue;
                switch (number)
                {
                    case UniversalTagNumber.UTF8String or UniversalTagNumber.PrintableString or UniversalTagNumber.IA5String
                        or UniversalTagNumber.NumericString or UniversalTagNumber.BMPString or UniversalTagNumber.VisibleString
                        or UniversalTagNumber.T61String or UniversalTagNumber.UniversalString:
                        return reader.ReadCharacterString(number);
                    case UniversalTagNumber.Integer:
                        return reader.ReadInteger().ToString();
                    case UniversalTagNumber.ObjectIdentifier:
                        return reader.ReadObjectIdentifier();
                    case UniversalTagNumber.Boolean:
                        return reader.ReadBoolean() ? "true" : "false";
                    case UniversalTagNumber.GeneralizedTime:
                        return Dispatcher.Iso(reader.ReadGeneralizedTime().UtcDateTime);
                    case UniversalTagNumber.UtcTime:
                        return Dispatcher.Iso(reader.ReadUtcTime().UtcDateTime);
                }
            }
            else if (tag.IsConstructed)
            {
                var children = tag.HasSameClassAndValue(Asn1Tag.SetOf)
                    ? reader.ReadSetOf(skipSortOrderValidation: true)
                    : reader.ReadSequence(tag);
                while (children.HasData)
                {
                    if (Text(children.ReadEncodedValue()) is { Length: > 0 } text)
                        return text;
                }
                return string.Empty;
            }
            else if (tag.TagClass == TagClass.ContextSpecific)
            {
                byte[] bytes = reader.ReadOctetString(tag);
                if (bytes.All(b => b is >= 0x20 and < 0x7F))
                    return Encoding.ASCII.GetString(bytes);
            }
        }
        catch (Exception e) when (e is AsnContentException or ArgumentException)
        {
            // Не разобрали: ниже hex.
        }
        return Convert.ToHexString(encoded.Span);
    }

    /// <summary>Значение атрибута подписанта: SEQUENCE { [1] AttributeCertificate }.</summary>
    public static byte[] SignerAttrValue(byte[] attributeCertificate)
    {
        var writer = new AsnWriter(AsnEncodingRules.DER);
        using (writer.PushSequence())
        using (writer.PushSequence(Ctx(1)))
            writer.WriteEncodedValue(attributeCertificate);
        return writer.Encode();
    }

    /// <summary>Атрибутный сертификат из значения атрибута подписанта ([1] явный или неявный), иначе null.</summary>
    public static byte[]? AttrCertFromSignerAttr(ReadOnlyMemory<byte> value)
    {
        var items = new AsnReader(value, AsnEncodingRules.BER).ReadSequence();
        while (items.HasData)
        {
            var tag = items.PeekTag();
            byte[] raw = items.ReadEncodedValue().ToArray();
            if (!tag.HasSameClassAndValue(Ctx(1)))
                continue;
            var inner = new AsnReader(raw, AsnEncodingRules.BER).ReadSequence(tag);
            var first = inner.ReadEncodedValue();
            if (!inner.HasData)
                return first.ToArray();
            raw[0] = 0x30;
            return raw;
        }
        return null;
    }
}

/// <summary>
/// Разбор атрибутного сертификата RFC 5755 (держатель, издатель, серийный номер, срок, атрибуты, расширения)
/// в JSON AttrCertInfoDto клиента; статус — флаги срока и подписи (если издатель есть в хранилищах).
/// </summary>
internal sealed class AttrCertReader(CertStore store, CertInfoBuilder info)
{
    public JsonObject Parse(byte[] der)
    {
        try
        {
            return ParseCore(der);
        }
        catch (Exception e) when (e is AsnContentException or CryptographicException or ArgumentException)
        {
            throw new ServiceException(ServiceException.General, $"not an attribute certificate (RFC 5755): {e.Message}");
        }
    }

    private JsonObject ParseCore(byte[] der)
    {
        var (tbs, signatureAlg, signature) = Asn.SplitSigned(der);
        var acinfo = new AsnReader(tbs, AsnEncodingRules.DER).ReadSequence();
        int version = acinfo.PeekTag().HasSameClassAndValue(Asn1Tag.Integer) ? (int)acinfo.ReadInteger() + 1 : 1;

        X500DistinguishedName? holderIssuer = null;
        string holderSerial = string.Empty;
        var holder = acinfo.ReadSequence();
        while (holder.HasData)
        {
            if (holder.PeekTag().HasSameClassAndValue(Asn.Ctx(0)))
            {
                var baseId = holder.ReadSequence(Asn.Ctx(0));
                holderIssuer = Asn.FirstDirectoryName(baseId.ReadSequence());
                holderSerial = Convert.ToHexString(baseId.ReadIntegerBytes().Span);
            }
            else
            {
                holder.ReadEncodedValue();
            }
        }

        X500DistinguishedName? issuer = null;
        if (acinfo.PeekTag().HasSameClassAndValue(Asn.Ctx(0)))
        {
            var v2Form = acinfo.ReadSequence(Asn.Ctx(0));
            if (v2Form.HasData && v2Form.PeekTag().HasSameClassAndValue(Asn1Tag.Sequence))
                issuer = Asn.FirstDirectoryName(v2Form.ReadSequence());
        }
        else
        {
            issuer = Asn.FirstDirectoryName(acinfo.ReadSequence());
        }

        acinfo.ReadSequence(); // signature AlgorithmIdentifier
        string serial = Convert.ToHexString(acinfo.ReadIntegerBytes().Span);
        var period = acinfo.ReadSequence();
        var notBefore = period.ReadGeneralizedTime().UtcDateTime;
        var notAfter = period.ReadGeneralizedTime().UtcDateTime;

        var attributes = new JsonArray();
        var tags = new List<(string Oid, string Value)>();
        var attrs = acinfo.ReadSequence();
        while (attrs.HasData)
        {
            var attr = attrs.ReadSequence();
            string oid = attr.ReadObjectIdentifier();
            var values = attr.ReadSetOf(skipSortOrderValidation: true);
            while (values.HasData)
            {
                var value = values.ReadEncodedValue();
                string text = Asn.Text(value).Replace("\r", " ").Replace("\n", " ");
                tags.Add((oid, text));
                attributes.Add(new JsonObject
                {
                    ["OidFriendlyName"] = new Oid(oid).FriendlyName ?? string.Empty,
                    ["OidValue"] = oid,
                    ["RawData"] = Convert.ToBase64String(value.Span),
                    ["FormattedData"] = text
                });
            }
        }

        string issuerUid = string.Empty;
        var extensions = new List<X509Extension>();
        while (acinfo.HasData)
        {
            var tag = acinfo.PeekTag();
            if (tag.HasSameClassAndValue(Asn1Tag.PrimitiveBitString))
            {
                issuerUid = Convert.ToHexString(acinfo.ReadBitString(out _));
            }
            else if (tag.HasSameClassAndValue(Asn1Tag.Sequence))
            {
                var list = acinfo.ReadSequence();
                while (list.HasData)
                {
                    var ext = list.ReadSequence();
                    string oid = ext.ReadObjectIdentifier();
                    bool critical = ext.PeekTag().HasSameClassAndValue(Asn1Tag.Boolean) && ext.ReadBoolean();
                    extensions.Add(new X509Extension(oid, ext.ReadOctetString(), critical));
                }
            }
            else
            {
                acinfo.ReadEncodedValue();
            }
        }

        var hash = KeyOps.HashOfSignatureOid(signatureAlg);
        bool SignedBy(X509Certificate2 c) => hash != null && KeyOps.VerifyData(c, tbs.Span, signature, hash.Value);
        var byName = issuer == null ? [] : store.All().Reverse().Where(c =>
            c.SubjectName.RawData.AsSpan().SequenceEqual(issuer.RawData) || c.SubjectName.Name == issuer.Name).ToList();
        var issuerCert = byName.FirstOrDefault(SignedBy) ?? byName.FirstOrDefault();
        long status = 0;
        if (DateTime.UtcNow < notBefore || DateTime.UtcNow > notAfter)
            status |= (long)X509ChainStatusFlags.NotTimeValid;
        if (issuerCert != null && hash != null && !SignedBy(issuerCert))
            status |= (long)X509ChainStatusFlags.NotSignatureValid;

        string from = Dispatcher.Iso(notBefore), to = Dispatcher.Iso(notAfter);
        return new JsonObject
        {
            ["Id"] = Convert.ToHexString(SHA1.HashData(der)),
            ["ValidityNumber"] = status,
            ["ValidityStatus"] = status,
            ["Version"] = version.ToString(),
            ["Serial"] = serial,
            ["SignatureAlg"] = signatureAlg,
            ["HashAlg"] = hash is { } h ? KeyOps.HashOid(h) : signatureAlg,
            ["Issuer"] = issuer?.Name ?? string.Empty,
            ["OIDIssuer"] = issuer == null ? string.Empty : CertInfoBuilder.OidPairs(issuer),
            ["X500NameIssuer"] = issuer?.Name ?? string.Empty,
            ["HolderSerial"] = holderSerial,
            ["HolderIssuer"] = holderIssuer?.Name ?? string.Empty,
            ["HolderOIDIssuer"] = holderIssuer == null ? string.Empty : CertInfoBuilder.OidPairs(holderIssuer),
            ["HolderX500NameIssuer"] = holderIssuer?.Name ?? string.Empty,
            ["ValidFrom"] = from,
            ["ValidFromUTC"] = from,
            ["ValidTo"] = to,
            ["ValidToUTC"] = to,
            ["IssuerUniqueId"] = issuerUid,
            ["IssuerTags"] = issuer == null ? string.Empty : CertInfoBuilder.Tags(issuer),
            ["HolderIssuerTags"] = holderIssuer == null ? string.Empty : CertInfoBuilder.Tags(holderIssuer),
            ["AttributesTags"] = string.Join("\r\n", tags.GroupBy(t => t.Oid)
                .Select(g => $"{g.Key}={string.Join(", ", g.Select(t => t.Value))}")),
            ["RawData"] = Convert.ToBase64String(der),
            ["Error"] = string.Empty,
            ["Attributes"] = attributes,
            ["Extensions"] = CertInfoBuilder.Extensions(extensions),
            ["IssuerCert"] = issuerCert == null ? null : info.Build(issuerCert)
        };
    }
}
