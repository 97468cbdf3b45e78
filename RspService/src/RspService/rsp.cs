namespace RspService {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/rsp")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AuthData))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(GetRefBookDataForPosd))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(InstructionsResult))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DocumentEnteredCheckFromDebResult))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DocumentEnteredFromDebResult))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CommandsResultWithChanges))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FileContentResult))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FileDebResult))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DocumentDebCommandResult))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CommandsResult))]
    public class ServiceResultData {
        
        private Result requestResultField;
        
        private string requestResultMessagesField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public Result RequestResult {
            get {
                return this.requestResultField;
            }
            set {
                this.requestResultField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string RequestResultMessages {
            get {
                return this.requestResultMessagesField;
            }
            set {
                this.requestResultMessagesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/rsp")]
    public class CommandsDelta {
        
        private System.Guid iDField;
        
        private string commandHeaderField;
        
        private string commanContentField;
        
        private string fileNameField;
        
        private string checkSummField;
        
        private string commandStatusField;
        
        private System.DateTime changedField;
        
        private CommandsDelta[] listOfFilesField;
        
        private CommandsDelta[] listOfDebDocumentsField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public System.Guid ID {
            get {
                return this.iDField;
            }
            set {
                this.iDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string CommandHeader {
            get {
                return this.commandHeaderField;
            }
            set {
                this.commandHeaderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string CommanContent {
            get {
                return this.commanContentField;
            }
            set {
                this.commanContentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string FileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string CheckSumm {
            get {
                return this.checkSummField;
            }
            set {
                this.checkSummField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string CommandStatus {
            get {
                return this.commandStatusField;
            }
            set {
                this.commandStatusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public System.DateTime Changed {
            get {
                return this.changedField;
            }
            set {
                this.changedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=7)]
        public CommandsDelta[] ListOfFiles {
            get {
                return this.listOfFilesField;
            }
            set {
                this.listOfFilesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=8)]
        public CommandsDelta[] ListOfDebDocuments {
            get {
                return this.listOfDebDocumentsField;
            }
            set {
                this.listOfDebDocumentsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/rsp")]
    public class SoapAuthTransportSystemServices {
        
        private string userNameField;
        
        private byte[] userPasswordField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string UserName {
            get {
                return this.userNameField;
            }
            set {
                this.userNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=1)]
        public byte[] UserPassword {
            get {
                return this.userPasswordField;
            }
            set {
                this.userPasswordField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/rsp")]
    public class ListOfRights {
        
        private string controlNameField;
        
        private string clientSideTypeField;
        
        private bool accessGrantedField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string ControlName {
            get {
                return this.controlNameField;
            }
            set {
                this.controlNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string ClientSideType {
            get {
                return this.clientSideTypeField;
            }
            set {
                this.clientSideTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool AccessGranted {
            get {
                return this.accessGrantedField;
            }
            set {
                this.accessGrantedField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/rsp")]
    public class DCElement {
        
        private string dCNameField;
        
        private System.Guid dCIdField;
        
        private System.Nullable<System.Guid> parentCodeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string DCName {
            get {
                return this.dCNameField;
            }
            set {
                this.dCNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public System.Guid DCId {
            get {
                return this.dCIdField;
            }
            set {
                this.dCIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public System.Nullable<System.Guid> ParentCode {
            get {
                return this.parentCodeField;
            }
            set {
                this.parentCodeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/rsp")]
    public class RoleIDAndName {
        
        private System.Guid roleIdField;
        
        private string roleNameField;
        
        private bool selectedField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public System.Guid RoleId {
            get {
                return this.roleIdField;
            }
            set {
                this.roleIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string RoleName {
            get {
                return this.roleNameField;
            }
            set {
                this.roleNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool Selected {
            get {
                return this.selectedField;
            }
            set {
                this.selectedField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/rsp")]
    public class InstructionPte {
        
        private int displayNumberField;
        
        private bool isRemovedField;
        
        private string protocolNumberShowField;
        
        private string parentCodeField;
        
        private System.Guid instuctionIdField;
        
        private System.Nullable<System.DateTime> dateInstuctField;
        
        private string dateInstuctShowField;
        
        private string yearBirthField;
        
        private string userFIOField;
        
        private string userIdField;
        
        private string userDataChangeField;
        
        private string userPostShowField;
        
        private string userPostIdField;
        
        private string userPostDataChangeField;
        
        private string instuctorFIOField;
        
        private string instuctorShowField;
        
        private string instructorIdField;
        
        private string instuctorDataChangeField;
        
        private string instuctorPostShowField;
        
        private string instuctorPostIdField;
        
        private string instuctorPostDataChangeField;
        
        private string instuctionThemeField;
        
        private string dateTimeInstuctorSignedField;
        
        private string dateTimeUserSignedField;
        
        private string instructionTypeShowField;
        
        private string instructionTypeField;
        
        private string empNumberField;
        
        private string fNameField;
        
        private string iNameField;
        
        private string oNameField;
        
        private string instructFNameField;
        
        private string instructINameField;
        
        private string instructONameField;
        
        private System.Guid roleCodeField;
        
        private string roleNameField;
        
        private string dCNameField;
        
        private System.Guid dCCodeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int DisplayNumber {
            get {
                return this.displayNumberField;
            }
            set {
                this.displayNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool IsRemoved {
            get {
                return this.isRemovedField;
            }
            set {
                this.isRemovedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string ProtocolNumberShow {
            get {
                return this.protocolNumberShowField;
            }
            set {
                this.protocolNumberShowField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string ParentCode {
            get {
                return this.parentCodeField;
            }
            set {
                this.parentCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public System.Guid InstuctionId {
            get {
                return this.instuctionIdField;
            }
            set {
                this.instuctionIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public System.Nullable<System.DateTime> DateInstuct {
            get {
                return this.dateInstuctField;
            }
            set {
                this.dateInstuctField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public string DateInstuctShow {
            get {
                return this.dateInstuctShowField;
            }
            set {
                this.dateInstuctShowField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public string YearBirth {
            get {
                return this.yearBirthField;
            }
            set {
                this.yearBirthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public string UserFIO {
            get {
                return this.userFIOField;
            }
            set {
                this.userFIOField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public string UserId {
            get {
                return this.userIdField;
            }
            set {
                this.userIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public string UserDataChange {
            get {
                return this.userDataChangeField;
            }
            set {
                this.userDataChangeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public string UserPostShow {
            get {
                return this.userPostShowField;
            }
            set {
                this.userPostShowField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public string UserPostId {
            get {
                return this.userPostIdField;
            }
            set {
                this.userPostIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public string UserPostDataChange {
            get {
                return this.userPostDataChangeField;
            }
            set {
                this.userPostDataChangeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public string InstuctorFIO {
            get {
                return this.instuctorFIOField;
            }
            set {
                this.instuctorFIOField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=15)]
        public string InstuctorShow {
            get {
                return this.instuctorShowField;
            }
            set {
                this.instuctorShowField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public string InstructorId {
            get {
                return this.instructorIdField;
            }
            set {
                this.instructorIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=17)]
        public string InstuctorDataChange {
            get {
                return this.instuctorDataChangeField;
            }
            set {
                this.instuctorDataChangeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=18)]
        public string InstuctorPostShow {
            get {
                return this.instuctorPostShowField;
            }
            set {
                this.instuctorPostShowField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=19)]
        public string InstuctorPostId {
            get {
                return this.instuctorPostIdField;
            }
            set {
                this.instuctorPostIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=20)]
        public string InstuctorPostDataChange {
            get {
                return this.instuctorPostDataChangeField;
            }
            set {
                this.instuctorPostDataChangeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=21)]
        public string InstuctionTheme {
            get {
                return this.instuctionThemeField;
            }
            set {
                this.instuctionThemeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=22)]
        public string DateTimeInstuctorSigned {
            get {
                return this.dateTimeInstuctorSignedField;
            }
            set {
                this.dateTimeInstuctorSignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=23)]
        public string DateTimeUserSigned {
            get {
                return this.dateTimeUserSignedField;
            }
            set {
                this.dateTimeUserSignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=24)]
        public string InstructionTypeShow {
            get {
                return this.instructionTypeShowField;
            }
            set {
                this.instructionTypeShowField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=25)]
        public string InstructionType {
            get {
                return this.instructionTypeField;
            }
            set {
                this.instructionTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=26)]
        public string EmpNumber {
            get {
                return this.empNumberField;
            }
            set {
                this.empNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=27)]
        public string FName {
            get {
                return this.fNameField;
            }
            set {
                this.fNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=28)]
        public string IName {
            get {
                return this.iNameField;
            }
            set {
                this.iNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=29)]
        public string OName {
            get {
                return this.oNameField;
            }
            set {
                this.oNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=30)]
        public string InstructFName {
            get {
                return this.instructFNameField;
            }
            set {
                this.instructFNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=31)]
        public string InstructIName {
            get {
                return this.instructINameField;
            }
            set {
                this.instructINameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=32)]
        public string InstructOName {
            get {
                return this.instructONameField;
            }
            set {
                this.instructONameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=33)]
        public System.Guid RoleCode {
            get {
                return this.roleCodeField;
            }
            set {
                this.roleCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=34)]
        public string RoleName {
            get {
                return this.roleNameField;
            }
            set {
                this.roleNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=35)]
        public string DCName {
            get {
                return this.dCNameField;
            }
            set {
                this.dCNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=36)]
        public System.Guid DCCode {
            get {
                return this.dCCodeField;
            }
            set {
                this.dCCodeField = value;
            }
        }
    }
}
