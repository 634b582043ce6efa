// Stand-in for the supplier's online-quote web services: reads a SOAP 1.1 document/literal wrapped
// request and writes the response the clients' SoapHttpClientProtocol expects.
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace OnlineQuotesService;

/// <summary>The wrapper element of one call: its operation name and parameters.</summary>
public sealed class SoapCall
{
    private readonly XElement wrapper;

    public SoapCall(XElement wrapper)
    {
        this.wrapper = wrapper;
    }

    public string Operation => wrapper.Name.LocalName;
    public XNamespace Namespace => wrapper.Name.Namespace;

    public string Text(string name) => Param(name)?.Value ?? "";

    public bool Bool(string name) => Param(name) is { } e && XmlConvert.ToBoolean(e.Value);

    public int Int(string name) => Param(name) is { } e ? XmlConvert.ToInt32(e.Value) : 0;

    public T? Object<T>(string name) where T : class
    {
        var element = Param(name);
        if (element == null) return null;
        var serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(name) { Namespace = Namespace.NamespaceName });
        using var reader = element.CreateReader();
        return (T?)serializer.Deserialize(reader);
    }

    private XElement? Param(string name) => wrapper.Elements().FirstOrDefault(e => e.Name.LocalName == name);
}

public static class Soap
{
    private static readonly XNamespace Env = "http://schemas.xmlsoap.org/soap/envelope/";

    public static SoapCall Read(string body)
    {
        var document = XDocument.Parse(body);
        var wrapper = document.Root?.Element(Env + "Body")?.Elements().FirstOrDefault()
            ?? throw new FormatException("The request holds no SOAP body.");
        return new SoapCall(wrapper);
    }

    /// <summary>The &lt;OpResponse&gt; with &lt;OpResult&gt; (absent when the result is null).</summary>
    public static string Response(SoapCall call, object? result, Type resultType)
    {
        var response = new XElement(call.Namespace + (call.Operation + "Response"));
        if (result != null)
        {
            var serializer = new XmlSerializer(resultType, new XmlRootAttribute(call.Operation + "Result") { Namespace = call.Namespace.NamespaceName });
            var holder = new XDocument();
            using (var writer = holder.CreateWriter())
            {
                serializer.Serialize(writer, result);
            }
            response.Add(holder.Root);
        }
        return Envelope(response);
    }

    public static string Fault(string message) =>
        Envelope(new XElement(Env + "Fault",
            new XElement("faultcode", "soap:Server"),
            new XElement("faultstring", message)));

    private static string Envelope(XElement content)
    {
        var envelope = new XElement(Env + "Envelope",
            new XAttribute(XNamespace.Xmlns + "soap", Env.NamespaceName),
            new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"),
            new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"),
            new XElement(Env + "Body", content));
        return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting);
    }

    public static string Day(DateTime date) => date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
}
