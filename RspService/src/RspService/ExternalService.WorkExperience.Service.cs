namespace RspService {
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddProtocolAutoExam", WrapperNamespace="http://www.protocols.example/rsp", IsWrapped=true)]
    internal class AddProtocolAutoExamRequest {

        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.protocols.example/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocols.example/rsp", Order=0)]
        public string ProgramName;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocols.example/rsp", Order=1)]
        public System.Guid ProtocolId;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocols.example/rsp", Order=2)]
        public string FIO;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocols.example/rsp", Order=3)]
        public int Year;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocols.example/rsp", Order=4)]
        public string ProtocolType;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocols.example/rsp", Order=5)]
        public double Mark;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocols.example/rsp", Order=6)]
        public System.Guid FilialCode;
        
        public AddProtocolAutoExamRequest() {
        }
        
        public AddProtocolAutoExamRequest(RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices, string ProgramName, System.Guid ProtocolId, string FIO, int Year, string ProtocolType, double Mark, System.Guid FilialCode) {
            this.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            this.ProgramName = ProgramName;
            this.ProtocolId = ProtocolId;
            this.FIO = FIO;
            this.Year = Year;
            this.ProtocolType = ProtocolType;
            this.Mark = Mark;
            this.FilialCode = FilialCode;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddProtocolAutoExamResponse", WrapperNamespace="http://www.protocols.example/rsp", IsWrapped=true)]
    internal class AddProtocolAutoExamResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocols.example/rsp", Order=0)]
        public RspService.ServiceResultData AddProtocolAutoExamResult;
        
        public AddProtocolAutoExamResponse() {
        }
        
        public AddProtocolAutoExamResponse(RspService.ServiceResultData AddProtocolAutoExamResult) {
            this.AddProtocolAutoExamResult = AddProtocolAutoExamResult;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddProtocolAutoExamWithFileResponse", WrapperNamespace="http://www.protocols.example/rsp", IsWrapped=true)]
    internal class AddProtocolAutoExamWithFileResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocols.example/rsp", Order=0)]
        public RspService.ServiceResultData AddProtocolAutoExamWithFileResult;
        
        public AddProtocolAutoExamWithFileResponse() {
        }
        
        public AddProtocolAutoExamWithFileResponse(RspService.ServiceResultData AddProtocolAutoExamWithFileResult) {
            this.AddProtocolAutoExamWithFileResult = AddProtocolAutoExamWithFileResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="MakeRequestToRzpResponse", WrapperNamespace="http://www.protocols.example/rsp", IsWrapped=true)]
    internal class MakeRequestToRzpResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocols.example/rsp", Order=0)]
        public RspService.ServiceResultData MakeRequestToRzpResult;
        
        public MakeRequestToRzpResponse() {
        }
        
        public MakeRequestToRzpResponse(RspService.ServiceResultData MakeRequestToRzpResult) {
            this.MakeRequestToRzpResult = MakeRequestToRzpResult;
        }
    }
    
}
