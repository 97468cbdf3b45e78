namespace RspService
{
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    internal class rspSoapClient : System.ServiceModel.ClientBase<rspSoap>, rspSoap {
        
        public rspSoapClient(EndpointConfiguration endpointConfiguration) : 
                base(rspSoapClient.GetBindingForEndpoint(endpointConfiguration), rspSoapClient.GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public rspSoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(rspSoapClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public rspSoapClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(rspSoapClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public rspSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }


        public System.Threading.Tasks.Task<ServiceResultData> AccessMethodTestAsync() {
            return base.Channel.AccessMethodTestAsync();
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AccessInnerSystemTestResponse> rspSoap.AccessInnerSystemTestAsync(AccessInnerSystemTestRequest request) {
            return base.Channel.AccessInnerSystemTestAsync(request);
        }
        
        public System.Threading.Tasks.Task<AccessInnerSystemTestResponse> AccessInnerSystemTestAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices) {
            AccessInnerSystemTestRequest inValue = new AccessInnerSystemTestRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            return ((rspSoap)(this)).AccessInnerSystemTestAsync(inValue);
        }
        
        public System.Threading.Tasks.Task<CommandsResult> GetCommandsLinkedWithDebDocumentAsync(System.Guid DocumentId) {
            return base.Channel.GetCommandsLinkedWithDebDocumentAsync(DocumentId);
        }
        
        public System.Threading.Tasks.Task<DocumentDebCommandResult> GetDebDocumentLinkedWithCommandAsync(System.Guid CommandId, System.Guid DocumentCode) {
            return base.Channel.GetDebDocumentLinkedWithCommandAsync(CommandId, DocumentCode);
        }
        
        public System.Threading.Tasks.Task<FileDebResult> GetActualDebFileLinkedWithCommandAsync(System.Guid CommandId, System.Guid FileId) {
            return base.Channel.GetActualDebFileLinkedWithCommandAsync(CommandId, FileId);
        }
        
        public System.Threading.Tasks.Task<FileContentResult> GetFileAsync(System.Guid FileId) {
            return base.Channel.GetFileAsync(FileId);
        }
        
        public System.Threading.Tasks.Task<FileContentResult> GetFileByPartAsync(System.Guid FileId, int Skip, int Take) {
            return base.Channel.GetFileByPartAsync(FileId, Skip, Take);
        }
        
        public System.Threading.Tasks.Task<FileDebResult> GetArchiveDebFileLinkedWithCommandAsync(System.Guid CommandId, System.Guid FileId) {
            return base.Channel.GetArchiveDebFileLinkedWithCommandAsync(CommandId, FileId);
        }
        
        public System.Threading.Tasks.Task<CommandsResultWithChanges> LoadCommandsCatalogForCurrentUserAsync(string UserNameForCommands, CommandsDelta[] CommandsDelta) {
            return base.Channel.LoadCommandsCatalogForCurrentUserAsync(UserNameForCommands, CommandsDelta);
        }
        
        public System.Threading.Tasks.Task<CommandsResult> LoadCommandsCatalogAsync() {
            return base.Channel.LoadCommandsCatalogAsync();
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LoadCommandsCatalogWithParamsResponse> rspSoap.LoadCommandsCatalogWithParamsAsync(LoadCommandsCatalogWithParamsRequest request) {
            return base.Channel.LoadCommandsCatalogWithParamsAsync(request);
        }
        
        public System.Threading.Tasks.Task<LoadCommandsCatalogWithParamsResponse> LoadCommandsCatalogWithParamsAsync(System.Nullable<System.DateTime> RegDateStart, System.Nullable<System.DateTime> RegDateEnd, System.Nullable<int> Number, string Header, string Content) {
            LoadCommandsCatalogWithParamsRequest inValue = new LoadCommandsCatalogWithParamsRequest();
            inValue.RegDateStart = RegDateStart;
            inValue.RegDateEnd = RegDateEnd;
            inValue.Number = Number;
            inValue.Header = Header;
            inValue.Content = Content;
            return ((rspSoap)(this)).LoadCommandsCatalogWithParamsAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DetachDocumentVersionToCommandResponse> rspSoap.DetachDocumentVersionToCommandAsync(DetachDocumentVersionToCommandRequest request) {
            return base.Channel.DetachDocumentVersionToCommandAsync(request);
        }
        
        public System.Threading.Tasks.Task<DetachDocumentVersionToCommandResponse> DetachDocumentVersionToCommandAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices, System.Guid IdCommand, System.Guid DocCode) {
            DetachDocumentVersionToCommandRequest inValue = new DetachDocumentVersionToCommandRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            inValue.IdCommand = IdCommand;
            inValue.DocCode = DocCode;
            return ((rspSoap)(this)).DetachDocumentVersionToCommandAsync(inValue);
        }
        
        public System.Threading.Tasks.Task<ServiceResultData> CheckTestApiMethodAsync(string Test) {
            return base.Channel.CheckTestApiMethodAsync(Test);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AttachNewArchiveDocumentVersionToCommandResponse> rspSoap.AttachNewArchiveDocumentVersionToCommandAsync(AttachNewArchiveDocumentVersionToCommandRequest request) {
            return base.Channel.AttachNewArchiveDocumentVersionToCommandAsync(request);
        }
        
        public System.Threading.Tasks.Task<AttachNewArchiveDocumentVersionToCommandResponse> AttachNewArchiveDocumentVersionToCommandAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices, System.Guid IdCommand, System.Guid DocCode, System.Guid ArchiveCode, string DocumentName, string LinkToDoc) {
            AttachNewArchiveDocumentVersionToCommandRequest inValue = new AttachNewArchiveDocumentVersionToCommandRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            inValue.IdCommand = IdCommand;
            inValue.DocCode = DocCode;
            inValue.ArchiveCode = ArchiveCode;
            inValue.DocumentName = DocumentName;
            inValue.LinkToDoc = LinkToDoc;
            return ((rspSoap)(this)).AttachNewArchiveDocumentVersionToCommandAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddNewArchiveDocumentToCommandResponse> rspSoap.AddNewArchiveDocumentToCommandAsync(AddNewArchiveDocumentToCommandRequest request) {
            return base.Channel.AddNewArchiveDocumentToCommandAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddNewArchiveDocumentToCommandResponse> AddNewArchiveDocumentToCommandAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices, System.Guid IdCommand, System.Guid DocCode, System.Guid ArchiveCode, string DocumentName, string LinkToDoc) {
            AddNewArchiveDocumentToCommandRequest inValue = new AddNewArchiveDocumentToCommandRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            inValue.IdCommand = IdCommand;
            inValue.DocCode = DocCode;
            inValue.ArchiveCode = ArchiveCode;
            inValue.DocumentName = DocumentName;
            inValue.LinkToDoc = LinkToDoc;
            return ((rspSoap)(this)).AddNewArchiveDocumentToCommandAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<RemoveArchiveDocumentFromCommandResponse> rspSoap.RemoveArchiveDocumentFromCommandAsync(RemoveArchiveDocumentFromCommandRequest request) {
            return base.Channel.RemoveArchiveDocumentFromCommandAsync(request);
        }
        
        public System.Threading.Tasks.Task<RemoveArchiveDocumentFromCommandResponse> RemoveArchiveDocumentFromCommandAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices, System.Guid IdCommand, System.Guid DocCode, System.Guid ArchiveCode, string DocumentName, string LinkToDoc) {
            RemoveArchiveDocumentFromCommandRequest inValue = new RemoveArchiveDocumentFromCommandRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            inValue.IdCommand = IdCommand;
            inValue.DocCode = DocCode;
            inValue.ArchiveCode = ArchiveCode;
            inValue.DocumentName = DocumentName;
            inValue.LinkToDoc = LinkToDoc;
            return ((rspSoap)(this)).RemoveArchiveDocumentFromCommandAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<RemoveDocumentFromCommandResponse> rspSoap.RemoveDocumentFromCommandAsync(RemoveDocumentFromCommandRequest request) {
            return base.Channel.RemoveDocumentFromCommandAsync(request);
        }
        
        public System.Threading.Tasks.Task<RemoveDocumentFromCommandResponse> RemoveDocumentFromCommandAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices, System.Guid IdCommand, System.Guid DocCode) {
            RemoveDocumentFromCommandRequest inValue = new RemoveDocumentFromCommandRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            inValue.IdCommand = IdCommand;
            inValue.DocCode = DocCode;
            return ((rspSoap)(this)).RemoveDocumentFromCommandAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<NotifyCommandAboutEnterDocumentResponse> rspSoap.NotifyCommandAboutEnterDocumentAsync(NotifyCommandAboutEnterDocumentRequest request) {
            return base.Channel.NotifyCommandAboutEnterDocumentAsync(request);
        }
        
        public System.Threading.Tasks.Task<NotifyCommandAboutEnterDocumentResponse> NotifyCommandAboutEnterDocumentAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices, System.Guid IdCommand, System.Guid DocCode, System.Guid ArchiveCode, string DocumentName, string LinkToDoc) {
            NotifyCommandAboutEnterDocumentRequest inValue = new NotifyCommandAboutEnterDocumentRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            inValue.IdCommand = IdCommand;
            inValue.DocCode = DocCode;
            inValue.ArchiveCode = ArchiveCode;
            inValue.DocumentName = DocumentName;
            inValue.LinkToDoc = LinkToDoc;
            return ((rspSoap)(this)).NotifyCommandAboutEnterDocumentAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<NotifyCommandAboutEnterDocumentAndGetActualCommandIdResponse> rspSoap.NotifyCommandAboutEnterDocumentAndGetActualCommandIdAsync(NotifyCommandAboutEnterDocumentAndGetActualCommandIdRequest request) {
            return base.Channel.NotifyCommandAboutEnterDocumentAndGetActualCommandIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<NotifyCommandAboutEnterDocumentAndGetActualCommandIdResponse> NotifyCommandAboutEnterDocumentAndGetActualCommandIdAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices, System.Guid IdCommand, System.Guid DocCode, System.Guid ArchiveCode, string DocumentName, string LinkToDoc) {
            NotifyCommandAboutEnterDocumentAndGetActualCommandIdRequest inValue = new NotifyCommandAboutEnterDocumentAndGetActualCommandIdRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            inValue.IdCommand = IdCommand;
            inValue.DocCode = DocCode;
            inValue.ArchiveCode = ArchiveCode;
            inValue.DocumentName = DocumentName;
            inValue.LinkToDoc = LinkToDoc;
            return ((rspSoap)(this)).NotifyCommandAboutEnterDocumentAndGetActualCommandIdAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CheckCommandApprovedForLateEnterDocumentResponse> rspSoap.CheckCommandApprovedForLateEnterDocumentAsync(CheckCommandApprovedForLateEnterDocumentRequest request) {
            return base.Channel.CheckCommandApprovedForLateEnterDocumentAsync(request);
        }
        
        public System.Threading.Tasks.Task<CheckCommandApprovedForLateEnterDocumentResponse> CheckCommandApprovedForLateEnterDocumentAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices, System.Guid IdCommand, System.Guid DocCode, System.Guid ArchiveCode) {
            CheckCommandApprovedForLateEnterDocumentRequest inValue = new CheckCommandApprovedForLateEnterDocumentRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            inValue.IdCommand = IdCommand;
            inValue.DocCode = DocCode;
            inValue.ArchiveCode = ArchiveCode;
            return ((rspSoap)(this)).CheckCommandApprovedForLateEnterDocumentAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetInstructionsWorkPlaceResponse> rspSoap.GetInstructionsWorkPlaceAsync(GetInstructionsWorkPlaceRequest request) {
            return base.Channel.GetInstructionsWorkPlaceAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetInstructionsWorkPlaceResponse> GetInstructionsWorkPlaceAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices, string UserName, System.Nullable<System.Guid> RoleCode, string DelShowParam, System.Nullable<System.DateTime> date_start, System.Nullable<System.DateTime> date_end, string SearchFIO, string SearchInstructorFIO, string[] ListInstuctTypeSearch, string ThemeInstructSearch, string ListInstructingSign, string ListInstructorSign, string sidx, string sord) {
            GetInstructionsWorkPlaceRequest inValue = new GetInstructionsWorkPlaceRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            inValue.UserName = UserName;
            inValue.RoleCode = RoleCode;
            inValue.DelShowParam = DelShowParam;
            inValue.date_start = date_start;
            inValue.date_end = date_end;
            inValue.SearchFIO = SearchFIO;
            inValue.SearchInstructorFIO = SearchInstructorFIO;
            inValue.ListInstuctTypeSearch = ListInstuctTypeSearch;
            inValue.ThemeInstructSearch = ThemeInstructSearch;
            inValue.ListInstructingSign = ListInstructingSign;
            inValue.ListInstructorSign = ListInstructorSign;
            inValue.sidx = sidx;
            inValue.sord = sord;
            return ((rspSoap)(this)).GetInstructionsWorkPlaceAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetRefBookDataRspToPosdResponse> rspSoap.GetRefBookDataRspToPosdAsync(GetRefBookDataRspToPosdRequest request) {
            return base.Channel.GetRefBookDataRspToPosdAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetRefBookDataRspToPosdResponse> GetRefBookDataRspToPosdAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices, string UserName) {
            GetRefBookDataRspToPosdRequest inValue = new GetRefBookDataRspToPosdRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            inValue.UserName = UserName;
            return ((rspSoap)(this)).GetRefBookDataRspToPosdAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AuthUserFromPosdResponse> rspSoap.AuthUserFromPosdAsync(AuthUserFromPosdRequest request) {
            return base.Channel.AuthUserFromPosdAsync(request);
        }
        
        public System.Threading.Tasks.Task<AuthUserFromPosdResponse> AuthUserFromPosdAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices, string UserName, System.Nullable<System.Guid> RoleCode, string PageType) {
            AuthUserFromPosdRequest inValue = new AuthUserFromPosdRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            inValue.UserName = UserName;
            inValue.RoleCode = RoleCode;
            inValue.PageType = PageType;
            return ((rspSoap)(this)).AuthUserFromPosdAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeResponse> rspSoap.AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAsync(AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeRequest request) {
            return base.Channel.AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeResponse> AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices, string ProgramName, System.Guid ProtocolId, string FIO, string DateTest, string ProtocolType, double Mark, System.Guid FilialCode, byte[] FileBytes, string DCName, int MarkType) {
            AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeRequest inValue = new AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            inValue.ProgramName = ProgramName;
            inValue.ProtocolId = ProtocolId;
            inValue.FIO = FIO;
            inValue.DateTest = DateTest;
            inValue.ProtocolType = ProtocolType;
            inValue.Mark = Mark;
            inValue.FilialCode = FilialCode;
            inValue.FileBytes = FileBytes;
            inValue.DCName = DCName;
            inValue.MarkType = MarkType;
            return ((rspSoap)(this)).AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenResponse> rspSoap.AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenAsync(AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenRequest request) {
            return base.Channel.AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenResponse> AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices, string ProgramName, System.Guid ProtocolId, string FIO, string DateTest, string ProtocolType, double Mark, System.Guid FilialCode, byte[] FileBytes, string DCName, int MarkType, int ThemeLength, string SpecStudyDate) {
            AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenRequest inValue = new AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            inValue.ProgramName = ProgramName;
            inValue.ProtocolId = ProtocolId;
            inValue.FIO = FIO;
            inValue.DateTest = DateTest;
            inValue.ProtocolType = ProtocolType;
            inValue.Mark = Mark;
            inValue.FilialCode = FilialCode;
            inValue.FileBytes = FileBytes;
            inValue.DCName = DCName;
            inValue.MarkType = MarkType;
            inValue.ThemeLength = ThemeLength;
            inValue.SpecStudyDate = SpecStudyDate;
            return ((rspSoap)(this)).AddProtocolAutoExamWithFileAndDCStringDateAndMarkTypeAndLenAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddProtocolAutoExamWithFileAndDCStringDateResponse> rspSoap.AddProtocolAutoExamWithFileAndDCStringDateAsync(AddProtocolAutoExamWithFileAndDCStringDateRequest request) {
            return base.Channel.AddProtocolAutoExamWithFileAndDCStringDateAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddProtocolAutoExamWithFileAndDCStringDateResponse> AddProtocolAutoExamWithFileAndDCStringDateAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices, string ProgramName, System.Guid ProtocolId, string FIO, string DateTest, string ProtocolType, double Mark, System.Guid FilialCode, byte[] FileBytes, string DCName) {
            AddProtocolAutoExamWithFileAndDCStringDateRequest inValue = new AddProtocolAutoExamWithFileAndDCStringDateRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            inValue.ProgramName = ProgramName;
            inValue.ProtocolId = ProtocolId;
            inValue.FIO = FIO;
            inValue.DateTest = DateTest;
            inValue.ProtocolType = ProtocolType;
            inValue.Mark = Mark;
            inValue.FilialCode = FilialCode;
            inValue.FileBytes = FileBytes;
            inValue.DCName = DCName;
            return ((rspSoap)(this)).AddProtocolAutoExamWithFileAndDCStringDateAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddProtocolAutoExamWithFileAndDCResponse> rspSoap.AddProtocolAutoExamWithFileAndDCAsync(AddProtocolAutoExamWithFileAndDCRequest request) {
            return base.Channel.AddProtocolAutoExamWithFileAndDCAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddProtocolAutoExamWithFileAndDCResponse> AddProtocolAutoExamWithFileAndDCAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices, string ProgramName, System.Guid ProtocolId, string FIO, System.DateTime DateTest, string ProtocolType, double Mark, System.Guid FilialCode, byte[] FileBytes, string DCName) {
            AddProtocolAutoExamWithFileAndDCRequest inValue = new AddProtocolAutoExamWithFileAndDCRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            inValue.ProgramName = ProgramName;
            inValue.ProtocolId = ProtocolId;
            inValue.FIO = FIO;
            inValue.DateTest = DateTest;
            inValue.ProtocolType = ProtocolType;
            inValue.Mark = Mark;
            inValue.FilialCode = FilialCode;
            inValue.FileBytes = FileBytes;
            inValue.DCName = DCName;
            return ((rspSoap)(this)).AddProtocolAutoExamWithFileAndDCAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddProtocolAutoExamWithFileResponse> rspSoap.AddProtocolAutoExamWithFileAsync(AddProtocolAutoExamWithFileRequest request) {
            return base.Channel.AddProtocolAutoExamWithFileAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddProtocolAutoExamWithFileResponse> AddProtocolAutoExamWithFileAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices, string ProgramName, System.Guid ProtocolId, string FIO, System.DateTime DateTest, string ProtocolType, double Mark, System.Guid FilialCode, byte[] FileBytes) {
            AddProtocolAutoExamWithFileRequest inValue = new AddProtocolAutoExamWithFileRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            inValue.ProgramName = ProgramName;
            inValue.ProtocolId = ProtocolId;
            inValue.FIO = FIO;
            inValue.DateTest = DateTest;
            inValue.ProtocolType = ProtocolType;
            inValue.Mark = Mark;
            inValue.FilialCode = FilialCode;
            inValue.FileBytes = FileBytes;
            return ((rspSoap)(this)).AddProtocolAutoExamWithFileAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddProtocolAutoExamResponse> rspSoap.AddProtocolAutoExamAsync(AddProtocolAutoExamRequest request) {
            return base.Channel.AddProtocolAutoExamAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddProtocolAutoExamResponse> AddProtocolAutoExamAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices, string ProgramName, System.Guid ProtocolId, string FIO, int Year, string ProtocolType, double Mark, System.Guid FilialCode) {
            AddProtocolAutoExamRequest inValue = new AddProtocolAutoExamRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            inValue.ProgramName = ProgramName;
            inValue.ProtocolId = ProtocolId;
            inValue.FIO = FIO;
            inValue.Year = Year;
            inValue.ProtocolType = ProtocolType;
            inValue.Mark = Mark;
            inValue.FilialCode = FilialCode;
            return ((rspSoap)(this)).AddProtocolAutoExamAsync(inValue);
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<MakeRequestToRzpResponse> rspSoap.MakeRequestToRzpAsync(MakeRequestToRzpRequest request) {
            return base.Channel.MakeRequestToRzpAsync(request);
        }
        
        public System.Threading.Tasks.Task<MakeRequestToRzpResponse> MakeRequestToRzpAsync(SoapAuthTransportSystemServices SoapAuthTransportSystemServices) {
            MakeRequestToRzpRequest inValue = new MakeRequestToRzpRequest();
            inValue.SoapAuthTransportSystemServices = SoapAuthTransportSystemServices;
            return ((rspSoap)(this)).MakeRequestToRzpAsync(inValue);
        }

        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.rspSoap)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.rspSoap12)) {
                System.ServiceModel.Channels.CustomBinding result = new System.ServiceModel.Channels.CustomBinding();
                System.ServiceModel.Channels.TextMessageEncodingBindingElement textBindingElement = new System.ServiceModel.Channels.TextMessageEncodingBindingElement();
                textBindingElement.MessageVersion = System.ServiceModel.Channels.MessageVersion.CreateVersion(System.ServiceModel.EnvelopeVersion.Soap12, System.ServiceModel.Channels.AddressingVersion.None);
                result.Elements.Add(textBindingElement);
                System.ServiceModel.Channels.HttpTransportBindingElement httpBindingElement = new System.ServiceModel.Channels.HttpTransportBindingElement();
                httpBindingElement.AllowCookies = true;
                httpBindingElement.MaxBufferSize = int.MaxValue;
                httpBindingElement.MaxReceivedMessageSize = 2147483647;
                result.Elements.Add(httpBindingElement);
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Не удалось найти конечную точку с именем \"{0}\".", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.rspSoap)) {
                return new System.ServiceModel.EndpointAddress("http://records-host.example:8099/personal/services/rsp.asmx");
            }
            if ((endpointConfiguration == EndpointConfiguration.rspSoap12)) {
                return new System.ServiceModel.EndpointAddress("http://records-host.example:8099/personal/services/rsp.asmx");
            }
            throw new System.InvalidOperationException(string.Format("Не удалось найти конечную точку с именем \"{0}\".", endpointConfiguration));
        }
        
        public enum EndpointConfiguration {
        
            rspSoap,
            
            rspSoap12,
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.records-center.example/rsp")]
    public enum ChangesState {
        
        actual,
        
        changed,
        
        add,
        
        removed,
    }
}
