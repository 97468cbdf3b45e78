namespace RspService {
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/")]
    public class CatalogRefbookElementWithDC {
        
        private System.Guid catalogIDField;
        
        private System.Nullable<System.Guid> parentCodeField;
        
        private int catalogNumberField;
        
        private string nameField;
        
        private System.Guid dCCodeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public System.Guid CatalogID {
            get {
                return this.catalogIDField;
            }
            set {
                this.catalogIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public System.Nullable<System.Guid> ParentCode {
            get {
                return this.parentCodeField;
            }
            set {
                this.parentCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int CatalogNumber {
            get {
                return this.catalogNumberField;
            }
            set {
                this.catalogNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public System.Guid DCCode {
            get {
                return this.dCCodeField;
            }
            set {
                this.dCCodeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/")]
    public class CatalogRefbookElement {
        
        private System.Guid catalogIDField;
        
        private System.Nullable<System.Guid> parentCodeField;
        
        private int catalogNumberField;
        
        private string nameField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public System.Guid CatalogID {
            get {
                return this.catalogIDField;
            }
            set {
                this.catalogIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public System.Nullable<System.Guid> ParentCode {
            get {
                return this.parentCodeField;
            }
            set {
                this.parentCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int CatalogNumber {
            get {
                return this.catalogNumberField;
            }
            set {
                this.catalogNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/")]
    public class DCRefbookElement {
        
        private System.Guid dCIDField;
        
        private System.Nullable<System.Guid> parentCodeField;
        
        private string nameField;
        
        private bool currentServerHomeDCField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public System.Guid DCID {
            get {
                return this.dCIDField;
            }
            set {
                this.dCIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public System.Nullable<System.Guid> ParentCode {
            get {
                return this.parentCodeField;
            }
            set {
                this.parentCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool CurrentServerHomeDC {
            get {
                return this.currentServerHomeDCField;
            }
            set {
                this.currentServerHomeDCField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ServiceResultData", Namespace="http://www.tmc-center.ru/")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DocumentCardAndCatalogResult))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CatalogRefbookResult))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DocumentCardResult))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(CurrentDocumentCardResult))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DCRefbookResult))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FileContent))]
    public class ServiceResultData1 {
        
        private Result1 requestResultField;
        
        private string requestResultMessagesField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public Result1 RequestResult {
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.tmc-center.ru/")]
    public class DocumentCardAndCatalogResult : ServiceResultData1 {
        
        private DocumentCard[] resultingDataDocumentsField;
        
        private CatalogRefbookElementWithDC[] resultingDataSectionsField;
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=0)]
        public DocumentCard[] ResultingDataDocuments {
            get {
                return this.resultingDataDocumentsField;
            }
            set {
                this.resultingDataDocumentsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=1)]
        public CatalogRefbookElementWithDC[] ResultingDataSections {
            get {
                return this.resultingDataSectionsField;
            }
            set {
                this.resultingDataSectionsField = value;
            }
        }
    }
}
