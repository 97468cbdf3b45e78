// Stand-in for the RSP protocol store, the SOAP service that RspService's client (rspSoapClient)
// calls. It answers the two calls the client makes, the access test and the adding of a protocol
// with its file, reading and writing the SOAP 1.1 envelopes with the client's own contract types
// (System.ServiceModel's TypedMessageConverter). Each received protocol (its fields, the sender's
// header and the file) is kept as <ProtocolId>.json in the folder of the setting Store (default
// rsp-store in the temporary folder); the access test answers with the number kept there.
// Start: dotnet run --project stubs/RspServer -- --urls http://127.0.0.1:5090
// Endpoint (the RSP setting): http://127.0.0.1:5090/rsp.asmx
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text.Json;
using System.Xml;
using RspService;

namespace RspServer;

public static class RspServerApp
{
    private const string Ns = "http://www.tmc-center.ru/rsp";
    private static readonly XmlSerializerFormatAttribute Format = new() { SupportFaults = true };
    private static readonly JsonSerializerOptions Json = new() { IncludeFields = true, WriteIndented = true };

    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var folder = app.Configuration["Store"] ?? Path.Combine(Path.GetTempPath(), "rsp-store");
        app.MapPost("/rsp.asmx", async (HttpContext http) =>
        {
            var body = new MemoryStream();
            await http.Request.Body.CopyToAsync(body);
            body.Position = 0;
            var request = Message.CreateMessage(XmlDictionaryReader.CreateTextReader(body, XmlDictionaryReaderQuotas.Max), int.MaxValue, MessageVersion.Soap11);
            object reply = http.Request.Headers["SOAPAction"].ToString().Trim('"') switch
            {
                Ns + "/AccessMethodTest" => new AccessMethodTestResponse { AccessMethodTestResult = Ok($"Протоколов в хранилище: {(Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json").Length : 0)}") },
                Ns + "/AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLen" => await Keep(folder, (AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenRequest)
                    TypedMessageConverter.Create(typeof(AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenRequest), null, Format).FromMessage(request)),
                _ => null
            };
            if (reply is null)
                return Results.StatusCode(StatusCodes.Status501NotImplemented);
            var answer = new MemoryStream();
            using (var writer = XmlDictionaryWriter.CreateTextWriter(answer))
                TypedMessageConverter.Create(reply.GetType(), "*", Format).ToMessage(reply, MessageVersion.Soap11).WriteMessage(writer);
            return Results.Bytes(answer.ToArray(), "text/xml; charset=utf-8");
        });
        return app;
    }

    private static ServiceResultData Ok(string message) => new() { RequestResult = Result.Ok, RequestResultMessages = message };

    private static async Task<AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenResponse> Keep(string folder, AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenRequest protocol)
    {
        Directory.CreateDirectory(folder);
        await File.WriteAllTextAsync(Path.Combine(folder, $"{protocol.ProtocolId}.json"), JsonSerializer.Serialize(protocol, Json));
        return new(Ok($"Протокол {protocol.ProtocolId} ({protocol.FIO}, {protocol.ProgramName}) принят, файл {protocol.FileBytes?.Length ?? 0} байт"));
    }

    /// <summary>
    /// The reply of the access test, as the client reads an operation without a message contract.
    /// </summary>
    [MessageContract(WrapperName = "AccessMethodTestResponse", WrapperNamespace = Ns, IsWrapped = true)]
    internal class AccessMethodTestResponse
    {
        [MessageBodyMember(Namespace = Ns, Order = 0)]
        public ServiceResultData AccessMethodTestResult;
    }
}
