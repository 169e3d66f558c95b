namespace Zallevia.LMS.Services {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="IntegrationServiceServiceSoapBinding", Namespace="http://ws.mycrowdwisdom.com/integration/")]
    public class IntegrationServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        private System.Threading.SendOrPostCallback enrollInstitutionOperationCompleted;
        
        private System.Threading.SendOrPostCallback setCompletionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback unsubscribeNotificationOperationCompleted;
        
        private System.Threading.SendOrPostCallback publishProductOperationCompleted;
        
        private System.Threading.SendOrPostCallback publishProductsOperationCompleted;
        
        private System.Threading.SendOrPostCallback subscribeNotificationOperationCompleted;
        
        private System.Threading.SendOrPostCallback diConnectOperationCompleted;
        
        private System.Threading.SendOrPostCallback resetExamsOperationCompleted;
        
        private System.Threading.SendOrPostCallback enrollInstitutionBulkOperationCompleted;
        
        private System.Threading.SendOrPostCallback setCompletionOperationCompleted;
        
        private System.Threading.SendOrPostCallback createInstitutionOperationCompleted;
        
        private System.Threading.SendOrPostCallback resetExamOperationCompleted;
        
        private System.Threading.SendOrPostCallback createInstitutionsOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public IntegrationServiceService() {
            this.Url = global::Zallevia.LMS.Properties.Settings.Default.Zallevia_CrowdWisdom_Services_IntegrationServiceService;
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
        
        public event enrollInstitutionCompletedEventHandler enrollInstitutionCompleted;
        
        public event setCompletionsCompletedEventHandler setCompletionsCompleted;
        
        public event unsubscribeNotificationCompletedEventHandler unsubscribeNotificationCompleted;
        
        public event publishProductCompletedEventHandler publishProductCompleted;
        
        public event publishProductsCompletedEventHandler publishProductsCompleted;
        
        public event subscribeNotificationCompletedEventHandler subscribeNotificationCompleted;
        
        public event diConnectCompletedEventHandler diConnectCompleted;
        
        public event resetExamsCompletedEventHandler resetExamsCompleted;
        
        public event enrollInstitutionBulkCompletedEventHandler enrollInstitutionBulkCompleted;
        
        public event setCompletionCompletedEventHandler setCompletionCompleted;
        
        public event createInstitutionCompletedEventHandler createInstitutionCompleted;
        
        public event resetExamCompletedEventHandler resetExamCompleted;
        
        public event createInstitutionsCompletedEventHandler createInstitutionsCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://ws.mycrowdwisdom.com/integration/", ResponseNamespace="http://ws.mycrowdwisdom.com/integration/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public institutionResult enrollInstitution([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string systemId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionToken, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] institutionIdentifier institution, [System.Xml.Serialization.XmlElementAttribute("enrollments", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] institutionEnrollment[] enrollments) {
            object[] results = this.Invoke("enrollInstitution", new object[] {
                        systemId,
                        sessionToken,
                        institution,
                        enrollments});
            return ((institutionResult)(results[0]));
        }
        
        public void enrollInstitutionAsync(string systemId, string sessionToken, institutionIdentifier institution, institutionEnrollment[] enrollments) {
            this.enrollInstitutionAsync(systemId, sessionToken, institution, enrollments, null);
        }
        
        public void enrollInstitutionAsync(string systemId, string sessionToken, institutionIdentifier institution, institutionEnrollment[] enrollments, object userState) {
            if ((this.enrollInstitutionOperationCompleted == null)) {
                this.enrollInstitutionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnenrollInstitutionOperationCompleted);
            }
            this.InvokeAsync("enrollInstitution", new object[] {
                        systemId,
                        sessionToken,
                        institution,
                        enrollments}, this.enrollInstitutionOperationCompleted, userState);
        }
        
        private void OnenrollInstitutionOperationCompleted(object arg) {
            if ((this.enrollInstitutionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.enrollInstitutionCompleted(this, new enrollInstitutionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://ws.mycrowdwisdom.com/integration/", ResponseNamespace="http://ws.mycrowdwisdom.com/integration/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string setCompletions([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string systemId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionToken, [System.Xml.Serialization.XmlElementAttribute("records", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] completionRecord[] records) {
            object[] results = this.Invoke("setCompletions", new object[] {
                        systemId,
                        sessionToken,
                        records});
            return ((string)(results[0]));
        }
        
        public void setCompletionsAsync(string systemId, string sessionToken, completionRecord[] records) {
            this.setCompletionsAsync(systemId, sessionToken, records, null);
        }
        
        public void setCompletionsAsync(string systemId, string sessionToken, completionRecord[] records, object userState) {
            if ((this.setCompletionsOperationCompleted == null)) {
                this.setCompletionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetCompletionsOperationCompleted);
            }
            this.InvokeAsync("setCompletions", new object[] {
                        systemId,
                        sessionToken,
                        records}, this.setCompletionsOperationCompleted, userState);
        }
        
        private void OnsetCompletionsOperationCompleted(object arg) {
            if ((this.setCompletionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setCompletionsCompleted(this, new setCompletionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://ws.mycrowdwisdom.com/integration/", ResponseNamespace="http://ws.mycrowdwisdom.com/integration/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("unSubscribeNotificationResult", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string unsubscribeNotification([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string systemID, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string vendorToken, [System.Xml.Serialization.XmlElementAttribute("records", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] checkoutRecord[] records) {
            object[] results = this.Invoke("unsubscribeNotification", new object[] {
                        systemID,
                        vendorToken,
                        records});
            return ((string)(results[0]));
        }
        
        public void unsubscribeNotificationAsync(string systemID, string vendorToken, checkoutRecord[] records) {
            this.unsubscribeNotificationAsync(systemID, vendorToken, records, null);
        }
        
        public void unsubscribeNotificationAsync(string systemID, string vendorToken, checkoutRecord[] records, object userState) {
            if ((this.unsubscribeNotificationOperationCompleted == null)) {
                this.unsubscribeNotificationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnunsubscribeNotificationOperationCompleted);
            }
            this.InvokeAsync("unsubscribeNotification", new object[] {
                        systemID,
                        vendorToken,
                        records}, this.unsubscribeNotificationOperationCompleted, userState);
        }
        
        private void OnunsubscribeNotificationOperationCompleted(object arg) {
            if ((this.unsubscribeNotificationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.unsubscribeNotificationCompleted(this, new unsubscribeNotificationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://ws.mycrowdwisdom.com/integration/", ResponseNamespace="http://ws.mycrowdwisdom.com/integration/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string publishProduct([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string systemId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionToken, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] productRecord record) {
            object[] results = this.Invoke("publishProduct", new object[] {
                        systemId,
                        sessionToken,
                        record});
            return ((string)(results[0]));
        }
        
        public void publishProductAsync(string systemId, string sessionToken, productRecord record) {
            this.publishProductAsync(systemId, sessionToken, record, null);
        }
        
        public void publishProductAsync(string systemId, string sessionToken, productRecord record, object userState) {
            if ((this.publishProductOperationCompleted == null)) {
                this.publishProductOperationCompleted = new System.Threading.SendOrPostCallback(this.OnpublishProductOperationCompleted);
            }
            this.InvokeAsync("publishProduct", new object[] {
                        systemId,
                        sessionToken,
                        record}, this.publishProductOperationCompleted, userState);
        }
        
        private void OnpublishProductOperationCompleted(object arg) {
            if ((this.publishProductCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.publishProductCompleted(this, new publishProductCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://ws.mycrowdwisdom.com/integration/", ResponseNamespace="http://ws.mycrowdwisdom.com/integration/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string publishProducts([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string systemId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionToken, [System.Xml.Serialization.XmlElementAttribute("records", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] productRecord[] records) {
            object[] results = this.Invoke("publishProducts", new object[] {
                        systemId,
                        sessionToken,
                        records});
            return ((string)(results[0]));
        }
        
        public void publishProductsAsync(string systemId, string sessionToken, productRecord[] records) {
            this.publishProductsAsync(systemId, sessionToken, records, null);
        }
        
        public void publishProductsAsync(string systemId, string sessionToken, productRecord[] records, object userState) {
            if ((this.publishProductsOperationCompleted == null)) {
                this.publishProductsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnpublishProductsOperationCompleted);
            }
            this.InvokeAsync("publishProducts", new object[] {
                        systemId,
                        sessionToken,
                        records}, this.publishProductsOperationCompleted, userState);
        }
        
        private void OnpublishProductsOperationCompleted(object arg) {
            if ((this.publishProductsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.publishProductsCompleted(this, new publishProductsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://ws.mycrowdwisdom.com/integration/", ResponseNamespace="http://ws.mycrowdwisdom.com/integration/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string subscribeNotification([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string systemID, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string transactionID, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string vendorToken, [System.Xml.Serialization.XmlElementAttribute("records", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] checkoutRecord[] records) {
            object[] results = this.Invoke("subscribeNotification", new object[] {
                        systemID,
                        transactionID,
                        vendorToken,
                        records});
            return ((string)(results[0]));
        }
        
        public void subscribeNotificationAsync(string systemID, string transactionID, string vendorToken, checkoutRecord[] records) {
            this.subscribeNotificationAsync(systemID, transactionID, vendorToken, records, null);
        }
        
        public void subscribeNotificationAsync(string systemID, string transactionID, string vendorToken, checkoutRecord[] records, object userState) {
            if ((this.subscribeNotificationOperationCompleted == null)) {
                this.subscribeNotificationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsubscribeNotificationOperationCompleted);
            }
            this.InvokeAsync("subscribeNotification", new object[] {
                        systemID,
                        transactionID,
                        vendorToken,
                        records}, this.subscribeNotificationOperationCompleted, userState);
        }
        
        private void OnsubscribeNotificationOperationCompleted(object arg) {
            if ((this.subscribeNotificationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.subscribeNotificationCompleted(this, new subscribeNotificationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://ws.mycrowdwisdom.com/integration/", ResponseNamespace="http://ws.mycrowdwisdom.com/integration/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("vendorToken", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string diConnect([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string vendorUsername, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string vendorPass, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string systemID) {
            object[] results = this.Invoke("diConnect", new object[] {
                        vendorUsername,
                        vendorPass,
                        systemID});
            return ((string)(results[0]));
        }
        
        public void diConnectAsync(string vendorUsername, string vendorPass, string systemID) {
            this.diConnectAsync(vendorUsername, vendorPass, systemID, null);
        }
        
        public void diConnectAsync(string vendorUsername, string vendorPass, string systemID, object userState) {
            if ((this.diConnectOperationCompleted == null)) {
                this.diConnectOperationCompleted = new System.Threading.SendOrPostCallback(this.OndiConnectOperationCompleted);
            }
            this.InvokeAsync("diConnect", new object[] {
                        vendorUsername,
                        vendorPass,
                        systemID}, this.diConnectOperationCompleted, userState);
        }
        
        private void OndiConnectOperationCompleted(object arg) {
            if ((this.diConnectCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.diConnectCompleted(this, new diConnectCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://ws.mycrowdwisdom.com/integration/", ResponseNamespace="http://ws.mycrowdwisdom.com/integration/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("resetExamsResult", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public result[] resetExams([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string systemId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionToken, [System.Xml.Serialization.XmlElementAttribute("records", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] examResetRecord[] records) {
            object[] results = this.Invoke("resetExams", new object[] {
                        systemId,
                        sessionToken,
                        records});
            return ((result[])(results[0]));
        }
        
        public void resetExamsAsync(string systemId, string sessionToken, examResetRecord[] records) {
            this.resetExamsAsync(systemId, sessionToken, records, null);
        }
        
        public void resetExamsAsync(string systemId, string sessionToken, examResetRecord[] records, object userState) {
            if ((this.resetExamsOperationCompleted == null)) {
                this.resetExamsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnresetExamsOperationCompleted);
            }
            this.InvokeAsync("resetExams", new object[] {
                        systemId,
                        sessionToken,
                        records}, this.resetExamsOperationCompleted, userState);
        }
        
        private void OnresetExamsOperationCompleted(object arg) {
            if ((this.resetExamsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.resetExamsCompleted(this, new resetExamsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://ws.mycrowdwisdom.com/integration/", ResponseNamespace="http://ws.mycrowdwisdom.com/integration/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("enrollInstitutionBulkResult", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public institutionResult[] enrollInstitutionBulk([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string systemId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionToken, [System.Xml.Serialization.XmlElementAttribute("bulkEnrollments", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] institutionEnrollmentBulk[] bulkEnrollments) {
            object[] results = this.Invoke("enrollInstitutionBulk", new object[] {
                        systemId,
                        sessionToken,
                        bulkEnrollments});
            return ((institutionResult[])(results[0]));
        }
        
        public void enrollInstitutionBulkAsync(string systemId, string sessionToken, institutionEnrollmentBulk[] bulkEnrollments) {
            this.enrollInstitutionBulkAsync(systemId, sessionToken, bulkEnrollments, null);
        }
        
        public void enrollInstitutionBulkAsync(string systemId, string sessionToken, institutionEnrollmentBulk[] bulkEnrollments, object userState) {
            if ((this.enrollInstitutionBulkOperationCompleted == null)) {
                this.enrollInstitutionBulkOperationCompleted = new System.Threading.SendOrPostCallback(this.OnenrollInstitutionBulkOperationCompleted);
            }
            this.InvokeAsync("enrollInstitutionBulk", new object[] {
                        systemId,
                        sessionToken,
                        bulkEnrollments}, this.enrollInstitutionBulkOperationCompleted, userState);
        }
        
        private void OnenrollInstitutionBulkOperationCompleted(object arg) {
            if ((this.enrollInstitutionBulkCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.enrollInstitutionBulkCompleted(this, new enrollInstitutionBulkCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://ws.mycrowdwisdom.com/integration/", ResponseNamespace="http://ws.mycrowdwisdom.com/integration/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string setCompletion([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string systemId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionToken, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] completionRecord record) {
            object[] results = this.Invoke("setCompletion", new object[] {
                        systemId,
                        sessionToken,
                        record});
            return ((string)(results[0]));
        }
        
        public void setCompletionAsync(string systemId, string sessionToken, completionRecord record) {
            this.setCompletionAsync(systemId, sessionToken, record, null);
        }
        
        public void setCompletionAsync(string systemId, string sessionToken, completionRecord record, object userState) {
            if ((this.setCompletionOperationCompleted == null)) {
                this.setCompletionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetCompletionOperationCompleted);
            }
            this.InvokeAsync("setCompletion", new object[] {
                        systemId,
                        sessionToken,
                        record}, this.setCompletionOperationCompleted, userState);
        }
        
        private void OnsetCompletionOperationCompleted(object arg) {
            if ((this.setCompletionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setCompletionCompleted(this, new setCompletionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://ws.mycrowdwisdom.com/integration/", ResponseNamespace="http://ws.mycrowdwisdom.com/integration/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public institutionCreateResult createInstitution([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string systemId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionToken, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] institutionRecord record) {
            object[] results = this.Invoke("createInstitution", new object[] {
                        systemId,
                        sessionToken,
                        record});
            return ((institutionCreateResult)(results[0]));
        }
        
        public void createInstitutionAsync(string systemId, string sessionToken, institutionRecord record) {
            this.createInstitutionAsync(systemId, sessionToken, record, null);
        }
        
        public void createInstitutionAsync(string systemId, string sessionToken, institutionRecord record, object userState) {
            if ((this.createInstitutionOperationCompleted == null)) {
                this.createInstitutionOperationCompleted = new System.Threading.SendOrPostCallback(this.OncreateInstitutionOperationCompleted);
            }
            this.InvokeAsync("createInstitution", new object[] {
                        systemId,
                        sessionToken,
                        record}, this.createInstitutionOperationCompleted, userState);
        }
        
        private void OncreateInstitutionOperationCompleted(object arg) {
            if ((this.createInstitutionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.createInstitutionCompleted(this, new createInstitutionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://ws.mycrowdwisdom.com/integration/", ResponseNamespace="http://ws.mycrowdwisdom.com/integration/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public result resetExam([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string systemId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionToken, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] examResetRecord record) {
            object[] results = this.Invoke("resetExam", new object[] {
                        systemId,
                        sessionToken,
                        record});
            return ((result)(results[0]));
        }
        
        public void resetExamAsync(string systemId, string sessionToken, examResetRecord record) {
            this.resetExamAsync(systemId, sessionToken, record, null);
        }
        
        public void resetExamAsync(string systemId, string sessionToken, examResetRecord record, object userState) {
            if ((this.resetExamOperationCompleted == null)) {
                this.resetExamOperationCompleted = new System.Threading.SendOrPostCallback(this.OnresetExamOperationCompleted);
            }
            this.InvokeAsync("resetExam", new object[] {
                        systemId,
                        sessionToken,
                        record}, this.resetExamOperationCompleted, userState);
        }
        
        private void OnresetExamOperationCompleted(object arg) {
            if ((this.resetExamCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.resetExamCompleted(this, new resetExamCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://ws.mycrowdwisdom.com/integration/", ResponseNamespace="http://ws.mycrowdwisdom.com/integration/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("createInstitutionResult", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public institutionCreateResult[] createInstitutions([System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string systemId, [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] string sessionToken, [System.Xml.Serialization.XmlElementAttribute("records", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] institutionRecord[] records) {
            object[] results = this.Invoke("createInstitutions", new object[] {
                        systemId,
                        sessionToken,
                        records});
            return ((institutionCreateResult[])(results[0]));
        }
        
        public void createInstitutionsAsync(string systemId, string sessionToken, institutionRecord[] records) {
            this.createInstitutionsAsync(systemId, sessionToken, records, null);
        }
        
        public void createInstitutionsAsync(string systemId, string sessionToken, institutionRecord[] records, object userState) {
            if ((this.createInstitutionsOperationCompleted == null)) {
                this.createInstitutionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OncreateInstitutionsOperationCompleted);
            }
            this.InvokeAsync("createInstitutions", new object[] {
                        systemId,
                        sessionToken,
                        records}, this.createInstitutionsOperationCompleted, userState);
        }
        
        private void OncreateInstitutionsOperationCompleted(object arg) {
            if ((this.createInstitutionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.createInstitutionsCompleted(this, new createInstitutionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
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
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.mycrowdwisdom.com/integration/")]
    public class institutionIdentifier {
        
        private string nameField;
        
        private string idField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
}
