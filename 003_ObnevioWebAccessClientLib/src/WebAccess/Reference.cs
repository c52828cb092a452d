namespace Obnevio.WebAccess.ClientLib.WebAccess {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void ApplyTemplateAndFieldChangesCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void CreateDocumentCompletedEventHandler(object sender, CreateDocumentCompletedEventArgs e);

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obnevio.com/webservices/webaccess8/")]
    [System.Flags()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    public enum FeatureRights {
        
        /// <remarks/>
        None = 1,
        
        /// <remarks/>
        Scan = 2,
        
        /// <remarks/>
        Export = 4,
        
        /// <remarks/>
        Print = 8,
        
        /// <remarks/>
        Search = 16,
        
        /// <remarks/>
        Delete = 32,
        
        /// <remarks/>
        Import = 64,
        
        /// <remarks/>
        AddTemplate = 128,
        
        /// <remarks/>
        AddVolume = 256,
        
        /// <remarks/>
        Move = 512,
        
        /// <remarks/>
        Process = 1024,
        
        /// <remarks/>
        Edit = 2048,
        
        /// <remarks/>
        AssignTemplate = 4096,
        
        /// <remarks/>
        Migrate = 8192,
        
        /// <remarks/>
        GetInformation = 16384,
        
        /// <remarks/>
        ApplyWatermarks = 32768,
        
        /// <remarks/>
        AllTagFeatureRights = 65536,
        
        /// <remarks/>
        All = 131072,

        // The names 001 asks for, kept off the wire.
        [System.Xml.Serialization.XmlIgnoreAttribute()] STANDARD_SEARCH_PANE_OPERATIONS = Search,
        [System.Xml.Serialization.XmlIgnoreAttribute()] OPEN_ENTRY_ALL_INFORMATION = GetInformation,
        [System.Xml.Serialization.XmlIgnoreAttribute()] CanAssignTemplate = AssignTemplate,
        [System.Xml.Serialization.XmlIgnoreAttribute()] CanAccessServerLogPanel = All,
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.obnevio.com/webservices/webaccess8/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    public enum FieldFormat {
        
        /// <remarks/>
        None = 0,
        
        /// <remarks/>
        Custom = 1,
        
        /// <remarks/>
        ShortDate = 2,
        
        /// <remarks/>
        LongDate = 3,
        
        /// <remarks/>
        ShortDateTime = 4,
        
        /// <remarks/>
        LongDateTime = 5,
        
        /// <remarks/>
        ShortTime = 6,
        
        /// <remarks/>
        LongTime = 7,
        
        /// <remarks/>
        GeneralNumber = 8,
        
        /// <remarks/>
        Currency = 9,
        
        /// <remarks/>
        Percent = 10,
        
        /// <remarks/>
        Scientific = 11,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GetAllBusinessProcessesCompletedEventHandler(object sender, GetAllBusinessProcessesCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GetAllFieldDefinitionsCompletedEventHandler(object sender, GetAllFieldDefinitionsCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GetAllFieldLocalizedNamesCompletedEventHandler(object sender, GetAllFieldLocalizedNamesCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GetAllTagLocalizedNamesCompletedEventHandler(object sender, GetAllTagLocalizedNamesCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GetAllTemplateLocalizedNamesCompletedEventHandler(object sender, GetAllTemplateLocalizedNamesCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GetAllTemplatesCompletedEventHandler(object sender, GetAllTemplatesCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GetConnectorSearchResultsCompletedEventHandler(object sender, GetConnectorSearchResultsCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GetConnectorSearchResultsExCompletedEventHandler(object sender, GetConnectorSearchResultsExCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GetFieldDefinitionsByNameCompletedEventHandler(object sender, GetFieldDefinitionsByNameCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GetFieldDefinitionsCompletedEventHandler(object sender, GetFieldDefinitionsCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GetLFServerInfoCompletedEventHandler(object sender, GetLFServerInfoCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GetTemplateDefinitionCompletedEventHandler(object sender, GetTemplateDefinitionCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GetVolumesCompletedEventHandler(object sender, GetVolumesCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GetWebAccessVersionCompletedEventHandler(object sender, GetWebAccessVersionCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void ImportEdocCompletedEventHandler(object sender, ImportEdocCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void ImportImagesCompletedEventHandler(object sender, ImportImagesCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void ImportPdfCompletedEventHandler(object sender, ImportPdfCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void ImportTextCompletedEventHandler(object sender, ImportTextCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void ImportUploadedEdocCompletedEventHandler(object sender, ImportUploadedEdocCompletedEventArgs e);
}
