#pragma warning disable 1591

namespace Obnevio.WebAccess.ClientLib.WebAccess {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ConnectorIntegrationServiceSoap", Namespace="http://www.obnevio.com/webservices/webaccess8/")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(object[]))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(WAFieldValue[]))]
    public class ConnectorIntegrationService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        private System.Threading.SendOrPostCallback GetWebAccessVersionOperationCompleted;
        
        private System.Threading.SendOrPostCallback LoginOperationCompleted;
        
        private System.Threading.SendOrPostCallback LogoutOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLFServerInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateDocumentOperationCompleted;
        
        private System.Threading.SendOrPostCallback ImportImagesOperationCompleted;
        
        private System.Threading.SendOrPostCallback ImportUploadedImagesOperationCompleted;
        
        private System.Threading.SendOrPostCallback ImportTextOperationCompleted;
        
        private System.Threading.SendOrPostCallback ImportUploadedTextOperationCompleted;
        
        private System.Threading.SendOrPostCallback ImportEdocOperationCompleted;
        
        private System.Threading.SendOrPostCallback ImportUploadedEdocOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadFileChunkOperationCompleted;
        
        private System.Threading.SendOrPostCallback RemoveUploadedFileOperationCompleted;
        
        private System.Threading.SendOrPostCallback ImportUploadedPdfOperationCompleted;

        private System.Threading.SendOrPostCallback ImportPdfOperationCompleted;

        private System.Threading.SendOrPostCallback GetAllTemplatesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetTemplateDefinitionOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAllFieldDefinitionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFieldDefinitionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetFieldDefinitionsByNameOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetVolumesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAllTemplateLocalizedNamesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAllFieldLocalizedNamesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAllTagLocalizedNamesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetConnectorSearchResultsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetConnectorSearchResultsExOperationCompleted;
        
        private System.Threading.SendOrPostCallback ApplyTemplateAndFieldChangesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetAllBusinessProcessesOperationCompleted;
        
        private System.Threading.SendOrPostCallback StartBusinessProcessOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public ConnectorIntegrationService() {
            this.Url = global::Obnevio.WebAccess.ClientLib.Properties.Settings.Default.CALDADOR_WebAccess_ClientLib_WebAccess_ConnectorIntegrationService;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event GetWebAccessVersionCompletedEventHandler GetWebAccessVersionCompleted;
        
        public event LoginCompletedEventHandler LoginCompleted;
        
        public event LogoutCompletedEventHandler LogoutCompleted;
        
        public event GetLFServerInfoCompletedEventHandler GetLFServerInfoCompleted;
        
        public event CreateDocumentCompletedEventHandler CreateDocumentCompleted;
        
        public event ImportImagesCompletedEventHandler ImportImagesCompleted;
        
        public event ImportUploadedImagesCompletedEventHandler ImportUploadedImagesCompleted;
        
        public event ImportTextCompletedEventHandler ImportTextCompleted;
        
        public event ImportUploadedTextCompletedEventHandler ImportUploadedTextCompleted;
        
        public event ImportEdocCompletedEventHandler ImportEdocCompleted;
        
        public event ImportUploadedEdocCompletedEventHandler ImportUploadedEdocCompleted;
        
        public event UploadFileCompletedEventHandler UploadFileCompleted;
        
        public event UploadFileChunkCompletedEventHandler UploadFileChunkCompleted;
        
        public event RemoveUploadedFileCompletedEventHandler RemoveUploadedFileCompleted;
        
        public event ImportUploadedPdfCompletedEventHandler ImportUploadedPdfCompleted;

        public event ImportPdfCompletedEventHandler ImportPdfCompleted;

        public event GetAllTemplatesCompletedEventHandler GetAllTemplatesCompleted;
        
        public event GetTemplateDefinitionCompletedEventHandler GetTemplateDefinitionCompleted;
        
        public event GetAllFieldDefinitionsCompletedEventHandler GetAllFieldDefinitionsCompleted;
        
        public event GetFieldDefinitionsCompletedEventHandler GetFieldDefinitionsCompleted;
        
        public event GetFieldDefinitionsByNameCompletedEventHandler GetFieldDefinitionsByNameCompleted;
        
        public event GetVolumesCompletedEventHandler GetVolumesCompleted;
        
        public event GetAllTemplateLocalizedNamesCompletedEventHandler GetAllTemplateLocalizedNamesCompleted;
        
        public event GetAllFieldLocalizedNamesCompletedEventHandler GetAllFieldLocalizedNamesCompleted;
        
        public event GetAllTagLocalizedNamesCompletedEventHandler GetAllTagLocalizedNamesCompleted;
        
        public event GetConnectorSearchResultsCompletedEventHandler GetConnectorSearchResultsCompleted;
        
        public event GetConnectorSearchResultsExCompletedEventHandler GetConnectorSearchResultsExCompleted;
        
        public event ApplyTemplateAndFieldChangesCompletedEventHandler ApplyTemplateAndFieldChangesCompleted;
        
        public event GetAllBusinessProcessesCompletedEventHandler GetAllBusinessProcessesCompleted;
        
        public event StartBusinessProcessCompletedEventHandler StartBusinessProcessCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/GetWebAccessVersion", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetWebAccessVersion() {
            object[] results = this.Invoke("GetWebAccessVersion", new object[0]);
            return ((string)(results[0]));
        }
        
        public void GetWebAccessVersionAsync() {
            this.GetWebAccessVersionAsync(null);
        }
        
        public void GetWebAccessVersionAsync(object userState) {
            if ((this.GetWebAccessVersionOperationCompleted == null)) {
                this.GetWebAccessVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetWebAccessVersionOperationCompleted);
            }
            this.InvokeAsync("GetWebAccessVersion", new object[0], this.GetWebAccessVersionOperationCompleted, userState);
        }
        
        private void OnGetWebAccessVersionOperationCompleted(object arg) {
            if ((this.GetWebAccessVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetWebAccessVersionCompleted(this, new GetWebAccessVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/Login", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public LoginInfo Login(string repositoryName, string userName, string password, string connectorVersion) {
            object[] results = this.Invoke("Login", new object[] {
                        repositoryName,
                        userName,
                        password,
                        connectorVersion});
            return ((LoginInfo)(results[0]));
        }
        
        public void LoginAsync(string repositoryName, string userName, string password, string connectorVersion) {
            this.LoginAsync(repositoryName, userName, password, connectorVersion, null);
        }
        
        public void LoginAsync(string repositoryName, string userName, string password, string connectorVersion, object userState) {
            if ((this.LoginOperationCompleted == null)) {
                this.LoginOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLoginOperationCompleted);
            }
            this.InvokeAsync("Login", new object[] {
                        repositoryName,
                        userName,
                        password,
                        connectorVersion}, this.LoginOperationCompleted, userState);
        }
        
        private void OnLoginOperationCompleted(object arg) {
            if ((this.LoginCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LoginCompleted(this, new LoginCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/Logout", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void Logout() {
            this.Invoke("Logout", new object[0]);
        }
        
        public void LogoutAsync() {
            this.LogoutAsync(null);
        }
        
        public void LogoutAsync(object userState) {
            if ((this.LogoutOperationCompleted == null)) {
                this.LogoutOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLogoutOperationCompleted);
            }
            this.InvokeAsync("Logout", new object[0], this.LogoutOperationCompleted, userState);
        }
        
        private void OnLogoutOperationCompleted(object arg) {
            if ((this.LogoutCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LogoutCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/GetLFServerInfo", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public LFServerInfo GetLFServerInfo(string repositoryName) {
            object[] results = this.Invoke("GetLFServerInfo", new object[] {
                        repositoryName});
            return ((LFServerInfo)(results[0]));
        }
        
        public void GetLFServerInfoAsync(string repositoryName) {
            this.GetLFServerInfoAsync(repositoryName, null);
        }
        
        public void GetLFServerInfoAsync(string repositoryName, object userState) {
            if ((this.GetLFServerInfoOperationCompleted == null)) {
                this.GetLFServerInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLFServerInfoOperationCompleted);
            }
            this.InvokeAsync("GetLFServerInfo", new object[] {
                        repositoryName}, this.GetLFServerInfoOperationCompleted, userState);
        }
        
        private void OnGetLFServerInfoOperationCompleted(object arg) {
            if ((this.GetLFServerInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLFServerInfoCompleted(this, new GetLFServerInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/CreateDocument", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int CreateDocument(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues) {
            object[] results = this.Invoke("CreateDocument", new object[] {
                        repositoryName,
                        name,
                        path,
                        createPath,
                        volumeId,
                        templateId,
                        fieldValues});
            return ((int)(results[0]));
        }
        
        public void CreateDocumentAsync(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues) {
            this.CreateDocumentAsync(repositoryName, name, path, createPath, volumeId, templateId, fieldValues, null);
        }
        
        public void CreateDocumentAsync(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, object userState) {
            if ((this.CreateDocumentOperationCompleted == null)) {
                this.CreateDocumentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateDocumentOperationCompleted);
            }
            this.InvokeAsync("CreateDocument", new object[] {
                        repositoryName,
                        name,
                        path,
                        createPath,
                        volumeId,
                        templateId,
                        fieldValues}, this.CreateDocumentOperationCompleted, userState);
        }
        
        private void OnCreateDocumentOperationCompleted(object arg) {
            if ((this.CreateDocumentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CreateDocumentCompleted(this, new CreateDocumentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/ImportImages", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ImportImages(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] pageData) {
            object[] results = this.Invoke("ImportImages", new object[] {
                        repositoryName,
                        name,
                        path,
                        createPath,
                        volumeId,
                        templateId,
                        fieldValues,
                        pageData});
            return ((int)(results[0]));
        }
        
        public void ImportImagesAsync(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, byte[] pageData) {
            this.ImportImagesAsync(repositoryName, name, path, createPath, volumeId, templateId, fieldValues, pageData, null);
        }
        
        public void ImportImagesAsync(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, byte[] pageData, object userState) {
            if ((this.ImportImagesOperationCompleted == null)) {
                this.ImportImagesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnImportImagesOperationCompleted);
            }
            this.InvokeAsync("ImportImages", new object[] {
                        repositoryName,
                        name,
                        path,
                        createPath,
                        volumeId,
                        templateId,
                        fieldValues,
                        pageData}, this.ImportImagesOperationCompleted, userState);
        }
        
        private void OnImportImagesOperationCompleted(object arg) {
            if ((this.ImportImagesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ImportImagesCompleted(this, new ImportImagesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/ImportUploadedImages", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ImportUploadedImages(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string fileToken) {
            object[] results = this.Invoke("ImportUploadedImages", new object[] {
                        repositoryName,
                        name,
                        path,
                        createPath,
                        volumeId,
                        templateId,
                        fieldValues,
                        fileToken});
            return ((int)(results[0]));
        }
        
        public void ImportUploadedImagesAsync(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string fileToken) {
            this.ImportUploadedImagesAsync(repositoryName, name, path, createPath, volumeId, templateId, fieldValues, fileToken, null);
        }
        
        public void ImportUploadedImagesAsync(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string fileToken, object userState) {
            if ((this.ImportUploadedImagesOperationCompleted == null)) {
                this.ImportUploadedImagesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnImportUploadedImagesOperationCompleted);
            }
            this.InvokeAsync("ImportUploadedImages", new object[] {
                        repositoryName,
                        name,
                        path,
                        createPath,
                        volumeId,
                        templateId,
                        fieldValues,
                        fileToken}, this.ImportUploadedImagesOperationCompleted, userState);
        }
        
        private void OnImportUploadedImagesOperationCompleted(object arg) {
            if ((this.ImportUploadedImagesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ImportUploadedImagesCompleted(this, new ImportUploadedImagesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/ImportText", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ImportText(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] pageData) {
            object[] results = this.Invoke("ImportText", new object[] {
                        repositoryName,
                        name,
                        path,
                        createPath,
                        volumeId,
                        templateId,
                        fieldValues,
                        pageData});
            return ((int)(results[0]));
        }
        
        public void ImportTextAsync(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, byte[] pageData) {
            this.ImportTextAsync(repositoryName, name, path, createPath, volumeId, templateId, fieldValues, pageData, null);
        }
        
        public void ImportTextAsync(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, byte[] pageData, object userState) {
            if ((this.ImportTextOperationCompleted == null)) {
                this.ImportTextOperationCompleted = new System.Threading.SendOrPostCallback(this.OnImportTextOperationCompleted);
            }
            this.InvokeAsync("ImportText", new object[] {
                        repositoryName,
                        name,
                        path,
                        createPath,
                        volumeId,
                        templateId,
                        fieldValues,
                        pageData}, this.ImportTextOperationCompleted, userState);
        }
        
        private void OnImportTextOperationCompleted(object arg) {
            if ((this.ImportTextCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ImportTextCompleted(this, new ImportTextCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/ImportUploadedText", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ImportUploadedText(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string fileToken) {
            object[] results = this.Invoke("ImportUploadedText", new object[] {
                        repositoryName,
                        name,
                        path,
                        createPath,
                        volumeId,
                        templateId,
                        fieldValues,
                        fileToken});
            return ((int)(results[0]));
        }
        
        public void ImportUploadedTextAsync(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string fileToken) {
            this.ImportUploadedTextAsync(repositoryName, name, path, createPath, volumeId, templateId, fieldValues, fileToken, null);
        }
        
        public void ImportUploadedTextAsync(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string fileToken, object userState) {
            if ((this.ImportUploadedTextOperationCompleted == null)) {
                this.ImportUploadedTextOperationCompleted = new System.Threading.SendOrPostCallback(this.OnImportUploadedTextOperationCompleted);
            }
            this.InvokeAsync("ImportUploadedText", new object[] {
                        repositoryName,
                        name,
                        path,
                        createPath,
                        volumeId,
                        templateId,
                        fieldValues,
                        fileToken}, this.ImportUploadedTextOperationCompleted, userState);
        }
        
        private void OnImportUploadedTextOperationCompleted(object arg) {
            if ((this.ImportUploadedTextCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ImportUploadedTextCompleted(this, new ImportUploadedTextCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/ImportEdoc", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ImportEdoc(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string mimeType, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] edocData) {
            object[] results = this.Invoke("ImportEdoc", new object[] {
                        repositoryName,
                        name,
                        path,
                        createPath,
                        volumeId,
                        templateId,
                        fieldValues,
                        mimeType,
                        edocData});
            return ((int)(results[0]));
        }
        
        public void ImportEdocAsync(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string mimeType, byte[] edocData) {
            this.ImportEdocAsync(repositoryName, name, path, createPath, volumeId, templateId, fieldValues, mimeType, edocData, null);
        }
        
        public void ImportEdocAsync(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string mimeType, byte[] edocData, object userState) {
            if ((this.ImportEdocOperationCompleted == null)) {
                this.ImportEdocOperationCompleted = new System.Threading.SendOrPostCallback(this.OnImportEdocOperationCompleted);
            }
            this.InvokeAsync("ImportEdoc", new object[] {
                        repositoryName,
                        name,
                        path,
                        createPath,
                        volumeId,
                        templateId,
                        fieldValues,
                        mimeType,
                        edocData}, this.ImportEdocOperationCompleted, userState);
        }
        
        private void OnImportEdocOperationCompleted(object arg) {
            if ((this.ImportEdocCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ImportEdocCompleted(this, new ImportEdocCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/ImportUploadedEdoc", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ImportUploadedEdoc(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string mimeType, string fileToken) {
            object[] results = this.Invoke("ImportUploadedEdoc", new object[] {
                        repositoryName,
                        name,
                        path,
                        createPath,
                        volumeId,
                        templateId,
                        fieldValues,
                        mimeType,
                        fileToken});
            return ((int)(results[0]));
        }
        
        public void ImportUploadedEdocAsync(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string mimeType, string fileToken) {
            this.ImportUploadedEdocAsync(repositoryName, name, path, createPath, volumeId, templateId, fieldValues, mimeType, fileToken, null);
        }
        
        public void ImportUploadedEdocAsync(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string mimeType, string fileToken, object userState) {
            if ((this.ImportUploadedEdocOperationCompleted == null)) {
                this.ImportUploadedEdocOperationCompleted = new System.Threading.SendOrPostCallback(this.OnImportUploadedEdocOperationCompleted);
            }
            this.InvokeAsync("ImportUploadedEdoc", new object[] {
                        repositoryName,
                        name,
                        path,
                        createPath,
                        volumeId,
                        templateId,
                        fieldValues,
                        mimeType,
                        fileToken}, this.ImportUploadedEdocOperationCompleted, userState);
        }
        
        private void OnImportUploadedEdocOperationCompleted(object arg) {
            if ((this.ImportUploadedEdocCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ImportUploadedEdocCompleted(this, new ImportUploadedEdocCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/UploadFile", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UploadFile(string repositoryName, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] fileData) {
            object[] results = this.Invoke("UploadFile", new object[] {
                        repositoryName,
                        fileData});
            return ((string)(results[0]));
        }
        
        public void UploadFileAsync(string repositoryName, byte[] fileData) {
            this.UploadFileAsync(repositoryName, fileData, null);
        }
        
        public void UploadFileAsync(string repositoryName, byte[] fileData, object userState) {
            if ((this.UploadFileOperationCompleted == null)) {
                this.UploadFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUploadFileOperationCompleted);
            }
            this.InvokeAsync("UploadFile", new object[] {
                        repositoryName,
                        fileData}, this.UploadFileOperationCompleted, userState);
        }
        
        private void OnUploadFileOperationCompleted(object arg) {
            if ((this.UploadFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UploadFileCompleted(this, new UploadFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/UploadFileChunk", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UploadFileChunk(string repositoryName, string fileToken, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] fileData) {
            object[] results = this.Invoke("UploadFileChunk", new object[] {
                        repositoryName,
                        fileToken,
                        fileData});
            return ((string)(results[0]));
        }
        
        public void UploadFileChunkAsync(string repositoryName, string fileToken, byte[] fileData) {
            this.UploadFileChunkAsync(repositoryName, fileToken, fileData, null);
        }
        
        public void UploadFileChunkAsync(string repositoryName, string fileToken, byte[] fileData, object userState) {
            if ((this.UploadFileChunkOperationCompleted == null)) {
                this.UploadFileChunkOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUploadFileChunkOperationCompleted);
            }
            this.InvokeAsync("UploadFileChunk", new object[] {
                        repositoryName,
                        fileToken,
                        fileData}, this.UploadFileChunkOperationCompleted, userState);
        }
        
        private void OnUploadFileChunkOperationCompleted(object arg) {
            if ((this.UploadFileChunkCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UploadFileChunkCompleted(this, new UploadFileChunkCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/RemoveUploadedFile", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool RemoveUploadedFile(string repositoryName, string fileToken) {
            object[] results = this.Invoke("RemoveUploadedFile", new object[] {
                        repositoryName,
                        fileToken});
            return ((bool)(results[0]));
        }
        
        public void RemoveUploadedFileAsync(string repositoryName, string fileToken) {
            this.RemoveUploadedFileAsync(repositoryName, fileToken, null);
        }
        
        public void RemoveUploadedFileAsync(string repositoryName, string fileToken, object userState) {
            if ((this.RemoveUploadedFileOperationCompleted == null)) {
                this.RemoveUploadedFileOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRemoveUploadedFileOperationCompleted);
            }
            this.InvokeAsync("RemoveUploadedFile", new object[] {
                        repositoryName,
                        fileToken}, this.RemoveUploadedFileOperationCompleted, userState);
        }
        
        private void OnRemoveUploadedFileOperationCompleted(object arg) {
            if ((this.RemoveUploadedFileCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RemoveUploadedFileCompleted(this, new RemoveUploadedFileCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/ImportUploadedPdf", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ImportUploadedPdf(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string uploadedFile, string pdfPassword) {
            object[] results = this.Invoke("ImportUploadedPdf", new object[] {
                        repositoryName,
                        name,
                        path,
                        createPath,
                        volumeId,
                        templateId,
                        fieldValues,
                        uploadedFile,
                        pdfPassword});
            return ((int)(results[0]));
        }
        
        public void ImportUploadedPdfAsync(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string uploadedFile, string pdfPassword) {
            this.ImportUploadedPdfAsync(repositoryName, name, path, createPath, volumeId, templateId, fieldValues, uploadedFile, pdfPassword, null);
        }
        
        public void ImportUploadedPdfAsync(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, string uploadedFile, string pdfPassword, object userState) {
            if ((this.ImportUploadedPdfOperationCompleted == null)) {
                this.ImportUploadedPdfOperationCompleted = new System.Threading.SendOrPostCallback(this.OnImportUploadedPdfOperationCompleted);
            }
            this.InvokeAsync("ImportUploadedPdf", new object[] {
                        repositoryName,
                        name,
                        path,
                        createPath,
                        volumeId,
                        templateId,
                        fieldValues,
                        uploadedFile,
                        pdfPassword}, this.ImportUploadedPdfOperationCompleted, userState);
        }
        
        private void OnImportUploadedPdfOperationCompleted(object arg) {
            if ((this.ImportUploadedPdfCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ImportUploadedPdfCompleted(this, new ImportUploadedPdfCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/ImportPdf", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ImportPdf(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] edocData, string pdfPassword) {
            object[] results = this.Invoke("ImportPdf", new object[] {
                        repositoryName,
                        name,
                        path,
                        createPath,
                        volumeId,
                        templateId,
                        fieldValues,
                        edocData,
                        pdfPassword});
            return ((int)(results[0]));
        }
        
        public void ImportPdfAsync(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, byte[] edocData, string pdfPassword) {
            this.ImportPdfAsync(repositoryName, name, path, createPath, volumeId, templateId, fieldValues, edocData, pdfPassword, null);
        }
        
        public void ImportPdfAsync(string repositoryName, string name, string path, bool createPath, int volumeId, int templateId, WAFieldValue[] fieldValues, byte[] edocData, string pdfPassword, object userState) {
            if ((this.ImportPdfOperationCompleted == null)) {
                this.ImportPdfOperationCompleted = new System.Threading.SendOrPostCallback(this.OnImportPdfOperationCompleted);
            }
            this.InvokeAsync("ImportPdf", new object[] {
                        repositoryName,
                        name,
                        path,
                        createPath,
                        volumeId,
                        templateId,
                        fieldValues,
                        edocData,
                        pdfPassword}, this.ImportPdfOperationCompleted, userState);
        }
        
        private void OnImportPdfOperationCompleted(object arg) {
            if ((this.ImportPdfCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ImportPdfCompleted(this, new ImportPdfCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/GetAllTemplates", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public WATemplateInfo[] GetAllTemplates(string repositoryName) {
            object[] results = this.Invoke("GetAllTemplates", new object[] {
                        repositoryName});
            return ((WATemplateInfo[])(results[0]));
        }
        
        public void GetAllTemplatesAsync(string repositoryName) {
            this.GetAllTemplatesAsync(repositoryName, null);
        }
        
        public void GetAllTemplatesAsync(string repositoryName, object userState) {
            if ((this.GetAllTemplatesOperationCompleted == null)) {
                this.GetAllTemplatesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAllTemplatesOperationCompleted);
            }
            this.InvokeAsync("GetAllTemplates", new object[] {
                        repositoryName}, this.GetAllTemplatesOperationCompleted, userState);
        }
        
        private void OnGetAllTemplatesOperationCompleted(object arg) {
            if ((this.GetAllTemplatesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAllTemplatesCompleted(this, new GetAllTemplatesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/GetTemplateDefinition", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public TemplateDefinition GetTemplateDefinition(string repositoryName, int templateId) {
            object[] results = this.Invoke("GetTemplateDefinition", new object[] {
                        repositoryName,
                        templateId});
            return ((TemplateDefinition)(results[0]));
        }
        
        public void GetTemplateDefinitionAsync(string repositoryName, int templateId) {
            this.GetTemplateDefinitionAsync(repositoryName, templateId, null);
        }
        
        public void GetTemplateDefinitionAsync(string repositoryName, int templateId, object userState) {
            if ((this.GetTemplateDefinitionOperationCompleted == null)) {
                this.GetTemplateDefinitionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetTemplateDefinitionOperationCompleted);
            }
            this.InvokeAsync("GetTemplateDefinition", new object[] {
                        repositoryName,
                        templateId}, this.GetTemplateDefinitionOperationCompleted, userState);
        }
        
        private void OnGetTemplateDefinitionOperationCompleted(object arg) {
            if ((this.GetTemplateDefinitionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetTemplateDefinitionCompleted(this, new GetTemplateDefinitionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/GetAllFieldDefinitions", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public FieldDefinition[] GetAllFieldDefinitions(string repositoryName) {
            object[] results = this.Invoke("GetAllFieldDefinitions", new object[] {
                        repositoryName});
            return ((FieldDefinition[])(results[0]));
        }
        
        public void GetAllFieldDefinitionsAsync(string repositoryName) {
            this.GetAllFieldDefinitionsAsync(repositoryName, null);
        }
        
        public void GetAllFieldDefinitionsAsync(string repositoryName, object userState) {
            if ((this.GetAllFieldDefinitionsOperationCompleted == null)) {
                this.GetAllFieldDefinitionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAllFieldDefinitionsOperationCompleted);
            }
            this.InvokeAsync("GetAllFieldDefinitions", new object[] {
                        repositoryName}, this.GetAllFieldDefinitionsOperationCompleted, userState);
        }
        
        private void OnGetAllFieldDefinitionsOperationCompleted(object arg) {
            if ((this.GetAllFieldDefinitionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAllFieldDefinitionsCompleted(this, new GetAllFieldDefinitionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/GetFieldDefinitions", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public FieldDefinition[] GetFieldDefinitions(string repositoryName, int[] fieldIds) {
            object[] results = this.Invoke("GetFieldDefinitions", new object[] {
                        repositoryName,
                        fieldIds});
            return ((FieldDefinition[])(results[0]));
        }
        
        public void GetFieldDefinitionsAsync(string repositoryName, int[] fieldIds) {
            this.GetFieldDefinitionsAsync(repositoryName, fieldIds, null);
        }
        
        public void GetFieldDefinitionsAsync(string repositoryName, int[] fieldIds, object userState) {
            if ((this.GetFieldDefinitionsOperationCompleted == null)) {
                this.GetFieldDefinitionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetFieldDefinitionsOperationCompleted);
            }
            this.InvokeAsync("GetFieldDefinitions", new object[] {
                        repositoryName,
                        fieldIds}, this.GetFieldDefinitionsOperationCompleted, userState);
        }
        
        private void OnGetFieldDefinitionsOperationCompleted(object arg) {
            if ((this.GetFieldDefinitionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetFieldDefinitionsCompleted(this, new GetFieldDefinitionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/GetFieldDefinitionsByName", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public FieldDefinition[] GetFieldDefinitionsByName(string repositoryName, string[] fieldNames) {
            object[] results = this.Invoke("GetFieldDefinitionsByName", new object[] {
                        repositoryName,
                        fieldNames});
            return ((FieldDefinition[])(results[0]));
        }
        
        public void GetFieldDefinitionsByNameAsync(string repositoryName, string[] fieldNames) {
            this.GetFieldDefinitionsByNameAsync(repositoryName, fieldNames, null);
        }
        
        public void GetFieldDefinitionsByNameAsync(string repositoryName, string[] fieldNames, object userState) {
            if ((this.GetFieldDefinitionsByNameOperationCompleted == null)) {
                this.GetFieldDefinitionsByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetFieldDefinitionsByNameOperationCompleted);
            }
            this.InvokeAsync("GetFieldDefinitionsByName", new object[] {
                        repositoryName,
                        fieldNames}, this.GetFieldDefinitionsByNameOperationCompleted, userState);
        }
        
        private void OnGetFieldDefinitionsByNameOperationCompleted(object arg) {
            if ((this.GetFieldDefinitionsByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetFieldDefinitionsByNameCompleted(this, new GetFieldDefinitionsByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/GetVolumes", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public WAVolumeInfo[] GetVolumes(string repositoryName) {
            object[] results = this.Invoke("GetVolumes", new object[] {
                        repositoryName});
            return ((WAVolumeInfo[])(results[0]));
        }
        
        public void GetVolumesAsync(string repositoryName) {
            this.GetVolumesAsync(repositoryName, null);
        }
        
        public void GetVolumesAsync(string repositoryName, object userState) {
            if ((this.GetVolumesOperationCompleted == null)) {
                this.GetVolumesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetVolumesOperationCompleted);
            }
            this.InvokeAsync("GetVolumes", new object[] {
                        repositoryName}, this.GetVolumesOperationCompleted, userState);
        }
        
        private void OnGetVolumesOperationCompleted(object arg) {
            if ((this.GetVolumesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetVolumesCompleted(this, new GetVolumesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/GetAllTemplateLocalizedNames", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ConnectorLocalizedName[] GetAllTemplateLocalizedNames(string repositoryName) {
            object[] results = this.Invoke("GetAllTemplateLocalizedNames", new object[] {
                        repositoryName});
            return ((ConnectorLocalizedName[])(results[0]));
        }
        
        public void GetAllTemplateLocalizedNamesAsync(string repositoryName) {
            this.GetAllTemplateLocalizedNamesAsync(repositoryName, null);
        }
        
        public void GetAllTemplateLocalizedNamesAsync(string repositoryName, object userState) {
            if ((this.GetAllTemplateLocalizedNamesOperationCompleted == null)) {
                this.GetAllTemplateLocalizedNamesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAllTemplateLocalizedNamesOperationCompleted);
            }
            this.InvokeAsync("GetAllTemplateLocalizedNames", new object[] {
                        repositoryName}, this.GetAllTemplateLocalizedNamesOperationCompleted, userState);
        }
        
        private void OnGetAllTemplateLocalizedNamesOperationCompleted(object arg) {
            if ((this.GetAllTemplateLocalizedNamesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAllTemplateLocalizedNamesCompleted(this, new GetAllTemplateLocalizedNamesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/GetAllFieldLocalizedNames", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ConnectorLocalizedName[] GetAllFieldLocalizedNames(string repositoryName) {
            object[] results = this.Invoke("GetAllFieldLocalizedNames", new object[] {
                        repositoryName});
            return ((ConnectorLocalizedName[])(results[0]));
        }
        
        public void GetAllFieldLocalizedNamesAsync(string repositoryName) {
            this.GetAllFieldLocalizedNamesAsync(repositoryName, null);
        }
        
        public void GetAllFieldLocalizedNamesAsync(string repositoryName, object userState) {
            if ((this.GetAllFieldLocalizedNamesOperationCompleted == null)) {
                this.GetAllFieldLocalizedNamesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAllFieldLocalizedNamesOperationCompleted);
            }
            this.InvokeAsync("GetAllFieldLocalizedNames", new object[] {
                        repositoryName}, this.GetAllFieldLocalizedNamesOperationCompleted, userState);
        }
        
        private void OnGetAllFieldLocalizedNamesOperationCompleted(object arg) {
            if ((this.GetAllFieldLocalizedNamesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAllFieldLocalizedNamesCompleted(this, new GetAllFieldLocalizedNamesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/GetAllTagLocalizedNames", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ConnectorLocalizedName[] GetAllTagLocalizedNames(string repositoryName) {
            object[] results = this.Invoke("GetAllTagLocalizedNames", new object[] {
                        repositoryName});
            return ((ConnectorLocalizedName[])(results[0]));
        }
        
        public void GetAllTagLocalizedNamesAsync(string repositoryName) {
            this.GetAllTagLocalizedNamesAsync(repositoryName, null);
        }
        
        public void GetAllTagLocalizedNamesAsync(string repositoryName, object userState) {
            if ((this.GetAllTagLocalizedNamesOperationCompleted == null)) {
                this.GetAllTagLocalizedNamesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAllTagLocalizedNamesOperationCompleted);
            }
            this.InvokeAsync("GetAllTagLocalizedNames", new object[] {
                        repositoryName}, this.GetAllTagLocalizedNamesOperationCompleted, userState);
        }
        
        private void OnGetAllTagLocalizedNamesOperationCompleted(object arg) {
            if ((this.GetAllTagLocalizedNamesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAllTagLocalizedNamesCompleted(this, new GetAllTagLocalizedNamesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/GetConnectorSearchResults", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ConnectorSearchResult[] GetConnectorSearchResults(string repositoryName, string searchCommand) {
            object[] results = this.Invoke("GetConnectorSearchResults", new object[] {
                        repositoryName,
                        searchCommand});
            return ((ConnectorSearchResult[])(results[0]));
        }
        
        public void GetConnectorSearchResultsAsync(string repositoryName, string searchCommand) {
            this.GetConnectorSearchResultsAsync(repositoryName, searchCommand, null);
        }
        
        public void GetConnectorSearchResultsAsync(string repositoryName, string searchCommand, object userState) {
            if ((this.GetConnectorSearchResultsOperationCompleted == null)) {
                this.GetConnectorSearchResultsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetConnectorSearchResultsOperationCompleted);
            }
            this.InvokeAsync("GetConnectorSearchResults", new object[] {
                        repositoryName,
                        searchCommand}, this.GetConnectorSearchResultsOperationCompleted, userState);
        }
        
        private void OnGetConnectorSearchResultsOperationCompleted(object arg) {
            if ((this.GetConnectorSearchResultsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetConnectorSearchResultsCompleted(this, new GetConnectorSearchResultsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/GetConnectorSearchResultsEx", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ConnectorSearchResultEx GetConnectorSearchResultsEx(string repositoryName, ConnectorSearchParams searchParams) {
            object[] results = this.Invoke("GetConnectorSearchResultsEx", new object[] {
                        repositoryName,
                        searchParams});
            return ((ConnectorSearchResultEx)(results[0]));
        }
        
        public void GetConnectorSearchResultsExAsync(string repositoryName, ConnectorSearchParams searchParams) {
            this.GetConnectorSearchResultsExAsync(repositoryName, searchParams, null);
        }
        
        public void GetConnectorSearchResultsExAsync(string repositoryName, ConnectorSearchParams searchParams, object userState) {
            if ((this.GetConnectorSearchResultsExOperationCompleted == null)) {
                this.GetConnectorSearchResultsExOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetConnectorSearchResultsExOperationCompleted);
            }
            this.InvokeAsync("GetConnectorSearchResultsEx", new object[] {
                        repositoryName,
                        searchParams}, this.GetConnectorSearchResultsExOperationCompleted, userState);
        }
        
        private void OnGetConnectorSearchResultsExOperationCompleted(object arg) {
            if ((this.GetConnectorSearchResultsExCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetConnectorSearchResultsExCompleted(this, new GetConnectorSearchResultsExCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/ApplyTemplateAndFieldChanges", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ApplyTemplateAndFieldChanges(string repositoryName, int[] entryIds, TemplateOperation templateOp, int templateId, WAFieldValueUpdate[] fieldUpdates) {
            this.Invoke("ApplyTemplateAndFieldChanges", new object[] {
                        repositoryName,
                        entryIds,
                        templateOp,
                        templateId,
                        fieldUpdates});
        }
        
        public void ApplyTemplateAndFieldChangesAsync(string repositoryName, int[] entryIds, TemplateOperation templateOp, int templateId, WAFieldValueUpdate[] fieldUpdates) {
            this.ApplyTemplateAndFieldChangesAsync(repositoryName, entryIds, templateOp, templateId, fieldUpdates, null);
        }
        
        public void ApplyTemplateAndFieldChangesAsync(string repositoryName, int[] entryIds, TemplateOperation templateOp, int templateId, WAFieldValueUpdate[] fieldUpdates, object userState) {
            if ((this.ApplyTemplateAndFieldChangesOperationCompleted == null)) {
                this.ApplyTemplateAndFieldChangesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnApplyTemplateAndFieldChangesOperationCompleted);
            }
            this.InvokeAsync("ApplyTemplateAndFieldChanges", new object[] {
                        repositoryName,
                        entryIds,
                        templateOp,
                        templateId,
                        fieldUpdates}, this.ApplyTemplateAndFieldChangesOperationCompleted, userState);
        }
        
        private void OnApplyTemplateAndFieldChangesOperationCompleted(object arg) {
            if ((this.ApplyTemplateAndFieldChangesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ApplyTemplateAndFieldChangesCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/GetAllBusinessProcesses", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public BPInfo[] GetAllBusinessProcesses(string repositoryName) {
            object[] results = this.Invoke("GetAllBusinessProcesses", new object[] {
                        repositoryName});
            return ((BPInfo[])(results[0]));
        }
        
        public void GetAllBusinessProcessesAsync(string repositoryName) {
            this.GetAllBusinessProcessesAsync(repositoryName, null);
        }
        
        public void GetAllBusinessProcessesAsync(string repositoryName, object userState) {
            if ((this.GetAllBusinessProcessesOperationCompleted == null)) {
                this.GetAllBusinessProcessesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetAllBusinessProcessesOperationCompleted);
            }
            this.InvokeAsync("GetAllBusinessProcesses", new object[] {
                        repositoryName}, this.GetAllBusinessProcessesOperationCompleted, userState);
        }
        
        private void OnGetAllBusinessProcessesOperationCompleted(object arg) {
            if ((this.GetAllBusinessProcessesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetAllBusinessProcessesCompleted(this, new GetAllBusinessProcessesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.obnevio.com/webservices/webaccess8/StartBusinessProcess", RequestNamespace="http://www.obnevio.com/webservices/webaccess8/", ResponseNamespace="http://www.obnevio.com/webservices/webaccess8/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public StartBusinessProcessResult[] StartBusinessProcess(string repositoryName, int[] entryIds, int businessProcessId) {
            object[] results = this.Invoke("StartBusinessProcess", new object[] {
                        repositoryName,
                        entryIds,
                        businessProcessId});
            return ((StartBusinessProcessResult[])(results[0]));
        }
        
        public void StartBusinessProcessAsync(string repositoryName, int[] entryIds, int businessProcessId) {
            this.StartBusinessProcessAsync(repositoryName, entryIds, businessProcessId, null);
        }
        
        public void StartBusinessProcessAsync(string repositoryName, int[] entryIds, int businessProcessId, object userState) {
            if ((this.StartBusinessProcessOperationCompleted == null)) {
                this.StartBusinessProcessOperationCompleted = new System.Threading.SendOrPostCallback(this.OnStartBusinessProcessOperationCompleted);
            }
            this.InvokeAsync("StartBusinessProcess", new object[] {
                        repositoryName,
                        entryIds,
                        businessProcessId}, this.StartBusinessProcessOperationCompleted, userState);
        }
        
        private void OnStartBusinessProcessOperationCompleted(object arg) {
            if ((this.StartBusinessProcessCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.StartBusinessProcessCompleted(this, new StartBusinessProcessCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }

}

#pragma warning restore 1591
