// The service contract of the RSP protocol store and the data types the generated client beside
// it names, written from their use in that client (the service description is not at hand). One
// XML namespace serves the contract and these types; the stand-in server (stubs/RspServer) uses
// the same contract.
namespace RspService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.tmc-center.ru/rsp", ConfigurationName="RspService.rspSoap")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    internal interface rspSoap {

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/AccessMethodTest", ReplyAction="*")]
        System.Threading.Tasks.Task<ServiceResultData> AccessMethodTestAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/AccessInnerSystemTest", ReplyAction="*")]
        System.Threading.Tasks.Task<AccessInnerSystemTestResponse> AccessInnerSystemTestAsync(AccessInnerSystemTestRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/GetCommandsLinkedWithDebDocument", ReplyAction="*")]
        System.Threading.Tasks.Task<CommandsResult> GetCommandsLinkedWithDebDocumentAsync(System.Guid DocumentId);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/GetDebDocumentLinkedWithCommand", ReplyAction="*")]
        System.Threading.Tasks.Task<DocumentDebCommandResult> GetDebDocumentLinkedWithCommandAsync(System.Guid CommandId, System.Guid DocumentCode);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/GetActualDebFileLinkedWithCommand", ReplyAction="*")]
        System.Threading.Tasks.Task<FileDebResult> GetActualDebFileLinkedWithCommandAsync(System.Guid CommandId, System.Guid FileId);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/GetFile", ReplyAction="*")]
        System.Threading.Tasks.Task<FileContentResult> GetFileAsync(System.Guid FileId);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/GetFileByPart", ReplyAction="*")]
        System.Threading.Tasks.Task<FileContentResult> GetFileByPartAsync(System.Guid FileId, int Skip, int Take);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/GetArchiveDebFileLinkedWithCommand", ReplyAction="*")]
        System.Threading.Tasks.Task<FileDebResult> GetArchiveDebFileLinkedWithCommandAsync(System.Guid CommandId, System.Guid FileId);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/LoadCommandsCatalogForCurrentUser", ReplyAction="*")]
        System.Threading.Tasks.Task<CommandsResultWithChanges> LoadCommandsCatalogForCurrentUserAsync(string UserNameForCommands, CommandsDelta[] CommandsDelta);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/LoadCommandsCatalog", ReplyAction="*")]
        System.Threading.Tasks.Task<CommandsResult> LoadCommandsCatalogAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/LoadCommandsCatalogWithParams", ReplyAction="*")]
        System.Threading.Tasks.Task<LoadCommandsCatalogWithParamsResponse> LoadCommandsCatalogWithParamsAsync(LoadCommandsCatalogWithParamsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/DetachDocumentVersionToCommand", ReplyAction="*")]
        System.Threading.Tasks.Task<DetachDocumentVersionToCommandResponse> DetachDocumentVersionToCommandAsync(DetachDocumentVersionToCommandRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/CheckTestApiMethod", ReplyAction="*")]
        System.Threading.Tasks.Task<ServiceResultData> CheckTestApiMethodAsync(string Test);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/AttachNewArchiveDocumentVersionToCommand", ReplyAction="*")]
        System.Threading.Tasks.Task<AttachNewArchiveDocumentVersionToCommandResponse> AttachNewArchiveDocumentVersionToCommandAsync(AttachNewArchiveDocumentVersionToCommandRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/AddNewArchiveDocumentToCommand", ReplyAction="*")]
        System.Threading.Tasks.Task<AddNewArchiveDocumentToCommandResponse> AddNewArchiveDocumentToCommandAsync(AddNewArchiveDocumentToCommandRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/RemoveArchiveDocumentFromCommand", ReplyAction="*")]
        System.Threading.Tasks.Task<RemoveArchiveDocumentFromCommandResponse> RemoveArchiveDocumentFromCommandAsync(RemoveArchiveDocumentFromCommandRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/RemoveDocumentFromCommand", ReplyAction="*")]
        System.Threading.Tasks.Task<RemoveDocumentFromCommandResponse> RemoveDocumentFromCommandAsync(RemoveDocumentFromCommandRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/NotifyCommandAboutEnterDocument", ReplyAction="*")]
        System.Threading.Tasks.Task<NotifyCommandAboutEnterDocumentResponse> NotifyCommandAboutEnterDocumentAsync(NotifyCommandAboutEnterDocumentRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/NotifyCommandAboutEnterDocumentAndGetActualCommandId", ReplyAction="*")]
        System.Threading.Tasks.Task<NotifyCommandAboutEnterDocumentAndGetActualCommandIdResponse> NotifyCommandAboutEnterDocumentAndGetActualCommandIdAsync(NotifyCommandAboutEnterDocumentAndGetActualCommandIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/CheckCommandApprovedForLateEnterDocument", ReplyAction="*")]
        System.Threading.Tasks.Task<CheckCommandApprovedForLateEnterDocumentResponse> CheckCommandApprovedForLateEnterDocumentAsync(CheckCommandApprovedForLateEnterDocumentRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/GetInstructionsWorkPlace", ReplyAction="*")]
        System.Threading.Tasks.Task<GetInstructionsWorkPlaceResponse> GetInstructionsWorkPlaceAsync(GetInstructionsWorkPlaceRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/GetRefBookDataRspToPosd", ReplyAction="*")]
        System.Threading.Tasks.Task<GetRefBookDataRspToPosdResponse> GetRefBookDataRspToPosdAsync(GetRefBookDataRspToPosdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/AuthUserFromPosd", ReplyAction="*")]
        System.Threading.Tasks.Task<AuthUserFromPosdResponse> AuthUserFromPosdAsync(AuthUserFromPosdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/AddProtocolAutoExamWithFileAndDCStringDateAndMarkType", ReplyAction="*")]
        System.Threading.Tasks.Task<AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeResponse> AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAsync(AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLen", ReplyAction="*")]
        System.Threading.Tasks.Task<AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenResponse> AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenAsync(AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/AddProtocolAutoExamWithFileAndDCStringDate", ReplyAction="*")]
        System.Threading.Tasks.Task<AddProtocolAutoExamWithFileAndDCStringDateResponse> AddProtocolAutoExamWithFileAndDCStringDateAsync(AddProtocolAutoExamWithFileAndDCStringDateRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/AddProtocolAutoExamWithFileAndDC", ReplyAction="*")]
        System.Threading.Tasks.Task<AddProtocolAutoExamWithFileAndDCResponse> AddProtocolAutoExamWithFileAndDCAsync(AddProtocolAutoExamWithFileAndDCRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/AddProtocolAutoExamWithFile", ReplyAction="*")]
        System.Threading.Tasks.Task<AddProtocolAutoExamWithFileResponse> AddProtocolAutoExamWithFileAsync(AddProtocolAutoExamWithFileRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/AddProtocolAutoExam", ReplyAction="*")]
        System.Threading.Tasks.Task<AddProtocolAutoExamResponse> AddProtocolAutoExamAsync(AddProtocolAutoExamRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.tmc-center.ru/rsp/MakeRequestToRzp", ReplyAction="*")]
        System.Threading.Tasks.Task<MakeRequestToRzpResponse> MakeRequestToRzpAsync(MakeRequestToRzpRequest request);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/rsp")]
    public enum Result {

        Error,

        Ok,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/rsp")]
    public class AuthData : ServiceResultData {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/rsp")]
    public class GetRefBookDataForPosd : ServiceResultData {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/rsp")]
    public class InstructionsResult : ServiceResultData {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/rsp")]
    public class DocumentEnteredCheckFromDebResult : ServiceResultData {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/rsp")]
    public class DocumentEnteredFromDebResult : ServiceResultData {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/rsp")]
    public class CommandsResultWithChanges : ServiceResultData {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/rsp")]
    public class FileContentResult : ServiceResultData {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/rsp")]
    public class FileDebResult : ServiceResultData {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/rsp")]
    public class DocumentDebCommandResult : ServiceResultData {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/rsp")]
    public class CommandsResult : ServiceResultData {
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AccessInnerSystemTest", WrapperNamespace="http://www.tmc-center.ru/rsp", IsWrapped=true)]
    internal class AccessInnerSystemTestRequest {

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.tmc-center.ru/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AccessInnerSystemTestResponse", WrapperNamespace="http://www.tmc-center.ru/rsp", IsWrapped=true)]
    internal class AccessInnerSystemTestResponse {
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="MakeRequestToRzp", WrapperNamespace="http://www.tmc-center.ru/rsp", IsWrapped=true)]
    internal class MakeRequestToRzpRequest {

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.tmc-center.ru/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;
    }
}
