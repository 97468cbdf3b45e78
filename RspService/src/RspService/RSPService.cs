namespace RspService
{
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetInstructionsWorkPlace", WrapperNamespace="http://www.protocol-registry.example/rsp", IsWrapped=true)]
    internal class GetInstructionsWorkPlaceRequest
    {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.protocol-registry.example/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=0)]
        public string UserName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.Guid> RoleCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=2)]
        public string DelShowParam;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> date_start;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=4)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> date_end;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=5)]
        public string SearchFIO;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=6)]
        public string SearchInstructorFIO;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=7)]
        public string[] ListInstuctTypeSearch;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=8)]
        public string ThemeInstructSearch;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=9)]
        public string ListInstructingSign;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=10)]
        public string ListInstructorSign;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=11)]
        public string sidx;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=12)]
        public string sord;
        
        public GetInstructionsWorkPlaceRequest()
        {
        }
        
        public GetInstructionsWorkPlaceRequest(RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices, string UserName, System.Nullable<System.Guid> RoleCode, string DelShowParam, System.Nullable<System.DateTime> date_start, System.Nullable<System.DateTime> date_end, string SearchFIO, string SearchInstructorFIO, string[] ListInstuctTypeSearch, string ThemeInstructSearch, string ListInstructingSign, string ListInstructorSign, string sidx, string sord)
        {
            this.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            this.UserName = UserName;
            this.RoleCode = RoleCode;
            this.DelShowParam = DelShowParam;
            this.date_start = date_start;
            this.date_end = date_end;
            this.SearchFIO = SearchFIO;
            this.SearchInstructorFIO = SearchInstructorFIO;
            this.ListInstuctTypeSearch = ListInstuctTypeSearch;
            this.ThemeInstructSearch = ThemeInstructSearch;
            this.ListInstructingSign = ListInstructingSign;
            this.ListInstructorSign = ListInstructorSign;
            this.sidx = sidx;
            this.sord = sord;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetInstructionsWorkPlaceResponse", WrapperNamespace="http://www.protocol-registry.example/rsp", IsWrapped=true)]
    internal class GetInstructionsWorkPlaceResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=0)]
        public RspService.InstructionsResult GetInstructionsWorkPlaceResult;
        
        public GetInstructionsWorkPlaceResponse()
        {
        }
        
        public GetInstructionsWorkPlaceResponse(RspService.InstructionsResult GetInstructionsWorkPlaceResult)
        {
            this.GetInstructionsWorkPlaceResult = GetInstructionsWorkPlaceResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRefBookDataRspToPosd", WrapperNamespace="http://www.protocol-registry.example/rsp", IsWrapped=true)]
    internal class GetRefBookDataRspToPosdRequest
    {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.protocol-registry.example/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=0)]
        public string UserName;
        
        public GetRefBookDataRspToPosdRequest()
        {
        }
        
        public GetRefBookDataRspToPosdRequest(RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices, string UserName)
        {
            this.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            this.UserName = UserName;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRefBookDataRspToPosdResponse", WrapperNamespace="http://www.protocol-registry.example/rsp", IsWrapped=true)]
    internal class GetRefBookDataRspToPosdResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=0)]
        public RspService.GetRefBookDataForPosd GetRefBookDataRspToPosdResult;
        
        public GetRefBookDataRspToPosdResponse()
        {
        }
        
        public GetRefBookDataRspToPosdResponse(RspService.GetRefBookDataForPosd GetRefBookDataRspToPosdResult)
        {
            this.GetRefBookDataRspToPosdResult = GetRefBookDataRspToPosdResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AuthUserFromPosd", WrapperNamespace="http://www.protocol-registry.example/rsp", IsWrapped=true)]
    internal class AuthUserFromPosdRequest
    {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.protocol-registry.example/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=0)]
        public string UserName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.Guid> RoleCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=2)]
        public string PageType;
        
        public AuthUserFromPosdRequest()
        {
        }
        
        public AuthUserFromPosdRequest(RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices, string UserName, System.Nullable<System.Guid> RoleCode, string PageType)
        {
            this.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            this.UserName = UserName;
            this.RoleCode = RoleCode;
            this.PageType = PageType;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AuthUserFromPosdResponse", WrapperNamespace="http://www.protocol-registry.example/rsp", IsWrapped=true)]
    internal class AuthUserFromPosdResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=0)]
        public RspService.AuthData AuthUserFromPosdResult;
        
        public AuthUserFromPosdResponse()
        {
        }
        
        public AuthUserFromPosdResponse(RspService.AuthData AuthUserFromPosdResult)
        {
            this.AuthUserFromPosdResult = AuthUserFromPosdResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddProtocolAutoExamWithFileAndDCStringDateAndMarkType", WrapperNamespace="http://www.protocol-registry.example/rsp", IsWrapped=true)]
    internal class AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeRequest
    {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.protocol-registry.example/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=0)]
        public string ProgramName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=1)]
        public System.Guid ProtocolId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=2)]
        public string FIO;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=3)]
        public string DateTest;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=4)]
        public string ProtocolType;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=5)]
        public double Mark;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=6)]
        public System.Guid FilialCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=7)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] FileBytes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=8)]
        public string DCName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=9)]
        public int MarkType;
        
        public AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeRequest()
        {
        }
        
        public AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeRequest(RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices, string ProgramName, System.Guid ProtocolId, string FIO, string DateTest, string ProtocolType, double Mark, System.Guid FilialCode, byte[] FileBytes, string DCName, int MarkType)
        {
            this.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            this.ProgramName = ProgramName;
            this.ProtocolId = ProtocolId;
            this.FIO = FIO;
            this.DateTest = DateTest;
            this.ProtocolType = ProtocolType;
            this.Mark = Mark;
            this.FilialCode = FilialCode;
            this.FileBytes = FileBytes;
            this.DCName = DCName;
            this.MarkType = MarkType;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeResponse", WrapperNamespace="http://www.protocol-registry.example/rsp", IsWrapped=true)]
    internal class AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=0)]
        public RspService.ServiceResultData AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeResult;
        
        public AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeResponse()
        {
        }
        
        public AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeResponse(RspService.ServiceResultData AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeResult)
        {
            this.AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeResult = AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLen", WrapperNamespace="http://www.protocol-registry.example/rsp", IsWrapped=true)]
    internal class AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenRequest
    {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.protocol-registry.example/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=0)]
        public string ProgramName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=1)]
        public System.Guid ProtocolId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=2)]
        public string FIO;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=3)]
        public string DateTest;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=4)]
        public string ProtocolType;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=5)]
        public double Mark;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=6)]
        public System.Guid FilialCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=7)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] FileBytes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=8)]
        public string DCName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=9)]
        public int MarkType;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=10)]
        public int ThemeLength;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=11)]
        public string SpecStudyDate;
        
        public AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenRequest()
        {
        }
        
        public AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenRequest(RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices, string ProgramName, System.Guid ProtocolId, string FIO, string DateTest, string ProtocolType, double Mark, System.Guid FilialCode, byte[] FileBytes, string DCName, int MarkType, int ThemeLength, string SpecStudyDate)
        {
            this.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            this.ProgramName = ProgramName;
            this.ProtocolId = ProtocolId;
            this.FIO = FIO;
            this.DateTest = DateTest;
            this.ProtocolType = ProtocolType;
            this.Mark = Mark;
            this.FilialCode = FilialCode;
            this.FileBytes = FileBytes;
            this.DCName = DCName;
            this.MarkType = MarkType;
            this.ThemeLength = ThemeLength;
            this.SpecStudyDate = SpecStudyDate;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenResponse", WrapperNamespace="http://www.protocol-registry.example/rsp", IsWrapped=true)]
    internal class AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=0)]
        public RspService.ServiceResultData AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenResult;
        
        public AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenResponse()
        {
        }
        
        public AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenResponse(RspService.ServiceResultData AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenResult)
        {
            this.AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenResult = AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddProtocolAutoExamWithFileAndDCStringDate", WrapperNamespace="http://www.protocol-registry.example/rsp", IsWrapped=true)]
    internal class AddProtocolAutoExamWithFileAndDCStringDateRequest
    {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.protocol-registry.example/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=0)]
        public string ProgramName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=1)]
        public System.Guid ProtocolId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=2)]
        public string FIO;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=3)]
        public string DateTest;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=4)]
        public string ProtocolType;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=5)]
        public double Mark;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=6)]
        public System.Guid FilialCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=7)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] FileBytes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=8)]
        public string DCName;
        
        public AddProtocolAutoExamWithFileAndDCStringDateRequest()
        {
        }
        
        public AddProtocolAutoExamWithFileAndDCStringDateRequest(RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices, string ProgramName, System.Guid ProtocolId, string FIO, string DateTest, string ProtocolType, double Mark, System.Guid FilialCode, byte[] FileBytes, string DCName)
        {
            this.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            this.ProgramName = ProgramName;
            this.ProtocolId = ProtocolId;
            this.FIO = FIO;
            this.DateTest = DateTest;
            this.ProtocolType = ProtocolType;
            this.Mark = Mark;
            this.FilialCode = FilialCode;
            this.FileBytes = FileBytes;
            this.DCName = DCName;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddProtocolAutoExamWithFileAndDCStringDateResponse", WrapperNamespace="http://www.protocol-registry.example/rsp", IsWrapped=true)]
    internal class AddProtocolAutoExamWithFileAndDCStringDateResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=0)]
        public RspService.ServiceResultData AddProtocolAutoExamWithFileAndDCStringDateResult;
        
        public AddProtocolAutoExamWithFileAndDCStringDateResponse()
        {
        }
        
        public AddProtocolAutoExamWithFileAndDCStringDateResponse(RspService.ServiceResultData AddProtocolAutoExamWithFileAndDCStringDateResult)
        {
            this.AddProtocolAutoExamWithFileAndDCStringDateResult = AddProtocolAutoExamWithFileAndDCStringDateResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddProtocolAutoExamWithFileAndDC", WrapperNamespace="http://www.protocol-registry.example/rsp", IsWrapped=true)]
    internal class AddProtocolAutoExamWithFileAndDCRequest
    {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.protocol-registry.example/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=0)]
        public string ProgramName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=1)]
        public System.Guid ProtocolId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=2)]
        public string FIO;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=3)]
        public System.DateTime DateTest;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=4)]
        public string ProtocolType;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=5)]
        public double Mark;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=6)]
        public System.Guid FilialCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=7)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] FileBytes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=8)]
        public string DCName;
        
        public AddProtocolAutoExamWithFileAndDCRequest()
        {
        }
        
        public AddProtocolAutoExamWithFileAndDCRequest(RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices, string ProgramName, System.Guid ProtocolId, string FIO, System.DateTime DateTest, string ProtocolType, double Mark, System.Guid FilialCode, byte[] FileBytes, string DCName)
        {
            this.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            this.ProgramName = ProgramName;
            this.ProtocolId = ProtocolId;
            this.FIO = FIO;
            this.DateTest = DateTest;
            this.ProtocolType = ProtocolType;
            this.Mark = Mark;
            this.FilialCode = FilialCode;
            this.FileBytes = FileBytes;
            this.DCName = DCName;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddProtocolAutoExamWithFileAndDCResponse", WrapperNamespace="http://www.protocol-registry.example/rsp", IsWrapped=true)]
    internal class AddProtocolAutoExamWithFileAndDCResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=0)]
        public RspService.ServiceResultData AddProtocolAutoExamWithFileAndDCResult;
        
        public AddProtocolAutoExamWithFileAndDCResponse()
        {
        }
        
        public AddProtocolAutoExamWithFileAndDCResponse(RspService.ServiceResultData AddProtocolAutoExamWithFileAndDCResult)
        {
            this.AddProtocolAutoExamWithFileAndDCResult = AddProtocolAutoExamWithFileAndDCResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AddProtocolAutoExamWithFile", WrapperNamespace="http://www.protocol-registry.example/rsp", IsWrapped=true)]
    internal class AddProtocolAutoExamWithFileRequest
    {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.protocol-registry.example/rsp")]
        public RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=0)]
        public string ProgramName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=1)]
        public System.Guid ProtocolId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=2)]
        public string FIO;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=3)]
        public System.DateTime DateTest;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=4)]
        public string ProtocolType;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=5)]
        public double Mark;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=6)]
        public System.Guid FilialCode;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.protocol-registry.example/rsp", Order=7)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] FileBytes;
        
        public AddProtocolAutoExamWithFileRequest()
        {
        }
        
        public AddProtocolAutoExamWithFileRequest(RspService.SoapAuthTransportSystemServices SoapAuthTransportSystemServices, string ProgramName, System.Guid ProtocolId, string FIO, System.DateTime DateTest, string ProtocolType, double Mark, System.Guid FilialCode, byte[] FileBytes)
        {
            this.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            this.ProgramName = ProgramName;
            this.ProtocolId = ProtocolId;
            this.FIO = FIO;
            this.DateTest = DateTest;
            this.ProtocolType = ProtocolType;
            this.Mark = Mark;
            this.FilialCode = FilialCode;
            this.FileBytes = FileBytes;
        }
    }
}
