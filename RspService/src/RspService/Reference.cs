namespace RspService {
    using System;


    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="LoadCommandsCatalogWithParams", WrapperNamespace="http://www.docregistry.example/rsp", IsWrapped=true)]
    internal class LoadCommandsCatalogWithParamsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> RegDateStart;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> RegDateEnd;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> Number;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=3)]
        public string Header;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=4)]
        public string Content;
        
        public LoadCommandsCatalogWithParamsRequest() {
        }
        
        public LoadCommandsCatalogWithParamsRequest(System.Nullable<System.DateTime> RegDateStart, System.Nullable<System.DateTime> RegDateEnd, System.Nullable<int> Number, string Header, string Content) {
            this.RegDateStart = RegDateStart;
            this.RegDateEnd = RegDateEnd;
            this.Number = Number;
            this.Header = Header;
            this.Content = Content;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="LoadCommandsCatalogWithParamsResponse", WrapperNamespace="http://www.docregistry.example/rsp", IsWrapped=true)]
    internal class LoadCommandsCatalogWithParamsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=0)]
        public RspService.CommandsResult LoadCommandsCatalogWithParamsResult;
        
        public LoadCommandsCatalogWithParamsResponse() {
        }
        
        public LoadCommandsCatalogWithParamsResponse(RspService.CommandsResult LoadCommandsCatalogWithParamsResult) {
            this.LoadCommandsCatalogWithParamsResult = LoadCommandsCatalogWithParamsResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DetachDocumentVersionToCommand", WrapperNamespace="http://www.docregistry.example/rsp", IsWrapped=true)]
    internal class DetachDocumentVersionToCommandRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.docregistry.example/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=0)]
        public System.Guid IdCommand;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=1)]
        public System.Guid DocCode;
        
        public DetachDocumentVersionToCommandRequest() {
        }
        
        public DetachDocumentVersionToCommandRequest(RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices, System.Guid IdCommand, System.Guid DocCode) {
            this.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            this.IdCommand = IdCommand;
            this.DocCode = DocCode;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DetachDocumentVersionToCommandResponse", WrapperNamespace="http://www.docregistry.example/rsp", IsWrapped=true)]
    internal class DetachDocumentVersionToCommandResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=0)]
        public RspService.ServiceResultData DetachDocumentVersionToCommandResult;
        
        public DetachDocumentVersionToCommandResponse() {
        }
        
        public DetachDocumentVersionToCommandResponse(RspService.ServiceResultData DetachDocumentVersionToCommandResult) {
            this.DetachDocumentVersionToCommandResult = DetachDocumentVersionToCommandResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AttachNewArchiveDocumentVersionToCommand", WrapperNamespace="http://www.docregistry.example/rsp", IsWrapped=true)]
    internal class AttachNewArchiveDocumentVersionToCommandRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.docregistry.example/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=0)]
        public System.Guid IdCommand;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=1)]
        public System.Guid DocCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=2)]
        public System.Guid ArchiveCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=3)]
        public string DocumentName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=4)]
        public string LinkToDoc;
        
        public AttachNewArchiveDocumentVersionToCommandRequest() {
        }
        
        public AttachNewArchiveDocumentVersionToCommandRequest(RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices, System.Guid IdCommand, System.Guid DocCode, System.Guid ArchiveCode, string DocumentName, string LinkToDoc) {
            this.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            this.IdCommand = IdCommand;
            this.DocCode = DocCode;
            this.ArchiveCode = ArchiveCode;
            this.DocumentName = DocumentName;
            this.LinkToDoc = LinkToDoc;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AttachNewArchiveDocumentVersionToCommandResponse", WrapperNamespace="http://www.docregistry.example/rsp", IsWrapped=true)]
    internal class AttachNewArchiveDocumentVersionToCommandResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=0)]
        public RspService.ServiceResultData AttachNewArchiveDocumentVersionToCommandResult;
        
        public AttachNewArchiveDocumentVersionToCommandResponse() {
        }
        
        public AttachNewArchiveDocumentVersionToCommandResponse(RspService.ServiceResultData AttachNewArchiveDocumentVersionToCommandResult) {
            this.AttachNewArchiveDocumentVersionToCommandResult = AttachNewArchiveDocumentVersionToCommandResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddNewArchiveDocumentToCommand", WrapperNamespace="http://www.docregistry.example/rsp", IsWrapped=true)]
    internal class AddNewArchiveDocumentToCommandRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.docregistry.example/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=0)]
        public System.Guid IdCommand;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=1)]
        public System.Guid DocCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=2)]
        public System.Guid ArchiveCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=3)]
        public string DocumentName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=4)]
        public string LinkToDoc;
        
        public AddNewArchiveDocumentToCommandRequest() {
        }
        
        public AddNewArchiveDocumentToCommandRequest(RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices, System.Guid IdCommand, System.Guid DocCode, System.Guid ArchiveCode, string DocumentName, string LinkToDoc) {
            this.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            this.IdCommand = IdCommand;
            this.DocCode = DocCode;
            this.ArchiveCode = ArchiveCode;
            this.DocumentName = DocumentName;
            this.LinkToDoc = LinkToDoc;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddNewArchiveDocumentToCommandResponse", WrapperNamespace="http://www.docregistry.example/rsp", IsWrapped=true)]
    internal class AddNewArchiveDocumentToCommandResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=0)]
        public RspService.ServiceResultData AddNewArchiveDocumentToCommandResult;
        
        public AddNewArchiveDocumentToCommandResponse() {
        }
        
        public AddNewArchiveDocumentToCommandResponse(RspService.ServiceResultData AddNewArchiveDocumentToCommandResult) {
            this.AddNewArchiveDocumentToCommandResult = AddNewArchiveDocumentToCommandResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RemoveArchiveDocumentFromCommand", WrapperNamespace="http://www.docregistry.example/rsp", IsWrapped=true)]
    internal class RemoveArchiveDocumentFromCommandRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.docregistry.example/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=0)]
        public System.Guid IdCommand;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=1)]
        public System.Guid DocCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=2)]
        public System.Guid ArchiveCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=3)]
        public string DocumentName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=4)]
        public string LinkToDoc;
        
        public RemoveArchiveDocumentFromCommandRequest() {
        }
        
        public RemoveArchiveDocumentFromCommandRequest(RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices, System.Guid IdCommand, System.Guid DocCode, System.Guid ArchiveCode, string DocumentName, string LinkToDoc) {
            this.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            this.IdCommand = IdCommand;
            this.DocCode = DocCode;
            this.ArchiveCode = ArchiveCode;
            this.DocumentName = DocumentName;
            this.LinkToDoc = LinkToDoc;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RemoveArchiveDocumentFromCommandResponse", WrapperNamespace="http://www.docregistry.example/rsp", IsWrapped=true)]
    internal class RemoveArchiveDocumentFromCommandResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=0)]
        public RspService.ServiceResultData RemoveArchiveDocumentFromCommandResult;
        
        public RemoveArchiveDocumentFromCommandResponse() {
        }
        
        public RemoveArchiveDocumentFromCommandResponse(RspService.ServiceResultData RemoveArchiveDocumentFromCommandResult) {
            this.RemoveArchiveDocumentFromCommandResult = RemoveArchiveDocumentFromCommandResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RemoveDocumentFromCommand", WrapperNamespace="http://www.docregistry.example/rsp", IsWrapped=true)]
    internal class RemoveDocumentFromCommandRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.docregistry.example/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=0)]
        public System.Guid IdCommand;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=1)]
        public System.Guid DocCode;
        
        public RemoveDocumentFromCommandRequest() {
        }
        
        public RemoveDocumentFromCommandRequest(RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices, System.Guid IdCommand, System.Guid DocCode) {
            this.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            this.IdCommand = IdCommand;
            this.DocCode = DocCode;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="RemoveDocumentFromCommandResponse", WrapperNamespace="http://www.docregistry.example/rsp", IsWrapped=true)]
    internal class RemoveDocumentFromCommandResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=0)]
        public RspService.ServiceResultData RemoveDocumentFromCommandResult;
        
        public RemoveDocumentFromCommandResponse() {
        }
        
        public RemoveDocumentFromCommandResponse(RspService.ServiceResultData RemoveDocumentFromCommandResult) {
            this.RemoveDocumentFromCommandResult = RemoveDocumentFromCommandResult;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="NotifyCommandAboutEnterDocument", WrapperNamespace="http://www.docregistry.example/rsp", IsWrapped=true)]
    internal class NotifyCommandAboutEnterDocumentRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.docregistry.example/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=0)]
        public System.Guid IdCommand;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=1)]
        public System.Guid DocCode;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.docregistry.example/rsp", Order = 2)]
        public System.Guid ArchiveCode;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.docregistry.example/rsp", Order = 3)]
        public string DocumentName;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.docregistry.example/rsp", Order = 4)]
        public string LinkToDoc;

        public NotifyCommandAboutEnterDocumentRequest() {
        }
        
        public NotifyCommandAboutEnterDocumentRequest(RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices, System.Guid IdCommand, System.Guid DocCode, System.Guid ArchiveCode, string DocumentName, string LinkToDoc) {
            this.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            this.IdCommand = IdCommand;
            this.DocCode = DocCode;
            this.ArchiveCode = ArchiveCode;
            this.DocumentName = DocumentName;
            this.LinkToDoc = LinkToDoc;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="NotifyCommandAboutEnterDocumentResponse", WrapperNamespace="http://www.docregistry.example/rsp", IsWrapped=true)]
    internal class NotifyCommandAboutEnterDocumentResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=0)]
        public RspService.ServiceResultData NotifyCommandAboutEnterDocumentResult;
        
        public NotifyCommandAboutEnterDocumentResponse() {
        }
        
        public NotifyCommandAboutEnterDocumentResponse(RspService.ServiceResultData NotifyCommandAboutEnterDocumentResult) {
            this.NotifyCommandAboutEnterDocumentResult = NotifyCommandAboutEnterDocumentResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="NotifyCommandAboutEnterDocumentAndGetActualCommandId", WrapperNamespace="http://www.docregistry.example/rsp", IsWrapped=true)]
    internal class NotifyCommandAboutEnterDocumentAndGetActualCommandIdRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.docregistry.example/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=0)]
        public System.Guid IdCommand;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=1)]
        public System.Guid DocCode;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.docregistry.example/rsp", Order = 2)]
        public System.Guid ArchiveCode;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.docregistry.example/rsp", Order = 3)]
        public string DocumentName;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.docregistry.example/rsp", Order = 4)]
        public string LinkToDoc;

        public NotifyCommandAboutEnterDocumentAndGetActualCommandIdRequest() {
        }
        
        public NotifyCommandAboutEnterDocumentAndGetActualCommandIdRequest(RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices, System.Guid IdCommand, System.Guid DocCode, System.Guid ArchiveCode, string DocumentName, string LinkToDoc) {
            this.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            this.IdCommand = IdCommand;
            this.DocCode = DocCode;
            this.ArchiveCode = ArchiveCode;
            this.DocumentName = DocumentName;
            this.LinkToDoc = LinkToDoc;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="NotifyCommandAboutEnterDocumentAndGetActualCommandIdResponse", WrapperNamespace="http://www.docregistry.example/rsp", IsWrapped=true)]
    internal class NotifyCommandAboutEnterDocumentAndGetActualCommandIdResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=0)]
        public RspService.DocumentEnteredFromDebResult NotifyCommandAboutEnterDocumentAndGetActualCommandIdResult;
        
        public NotifyCommandAboutEnterDocumentAndGetActualCommandIdResponse() {
        }
        
        public NotifyCommandAboutEnterDocumentAndGetActualCommandIdResponse(RspService.DocumentEnteredFromDebResult NotifyCommandAboutEnterDocumentAndGetActualCommandIdResult) {
            this.NotifyCommandAboutEnterDocumentAndGetActualCommandIdResult = NotifyCommandAboutEnterDocumentAndGetActualCommandIdResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CheckCommandApprovedForLateEnterDocument", WrapperNamespace="http://www.docregistry.example/rsp", IsWrapped=true)]
    internal class CheckCommandApprovedForLateEnterDocumentRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.docregistry.example/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=0)]
        public System.Guid IdCommand;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=1)]
        public System.Guid DocCode;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.docregistry.example/rsp", Order = 2)]
        public System.Guid ArchiveCode;

        public CheckCommandApprovedForLateEnterDocumentRequest() {
        }
        
        public CheckCommandApprovedForLateEnterDocumentRequest(RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices, System.Guid IdCommand, System.Guid DocCode, System.Guid ArchiveCode) {
            this.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            this.IdCommand = IdCommand;
            this.DocCode = DocCode;
            this.ArchiveCode = ArchiveCode;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CheckCommandApprovedForLateEnterDocumentResponse", WrapperNamespace="http://www.docregistry.example/rsp", IsWrapped=true)]
    internal class CheckCommandApprovedForLateEnterDocumentResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.docregistry.example/rsp", Order=0)]
        public RspService.DocumentEnteredCheckFromDebResult CheckCommandApprovedForLateEnterDocumentResult;
        
        public CheckCommandApprovedForLateEnterDocumentResponse() {
        }
        
        public CheckCommandApprovedForLateEnterDocumentResponse(RspService.DocumentEnteredCheckFromDebResult CheckCommandApprovedForLateEnterDocumentResult) {
            this.CheckCommandApprovedForLateEnterDocumentResult = CheckCommandApprovedForLateEnterDocumentResult;
        }
    }
}
