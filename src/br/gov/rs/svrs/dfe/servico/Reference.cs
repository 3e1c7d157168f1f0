namespace br.gov.rs.svrs.dfe.servico
{
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.ServiceModel;
    using System.Xml;
    using System.Runtime.Serialization;
    using System.ComponentModel;
    using System.Threading.Tasks;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGtin", ConfigurationName="NFeStatusServico.ccgConsGTINSoap")]
    public interface ccgConsGTINSoap {
        
        // CODEGEN: Generating message contract since the operation ccgConsGTIN is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGtin/ccgConsGTIN", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<ccgConsGTINResponse> ccgConsGTINAsync(ccgConsGTINRequest request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class ccgConsGTINRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ccgConsGTIN", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGtin", Order=0)]
        public ccgConsGTINRequestBody Body;
        
        public ccgConsGTINRequest() {
        }
        
        public ccgConsGTINRequest(ccgConsGTINRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class ccgConsGTINResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ccgConsGTINResponse", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGtin", Order=0)]
        public ccgConsGTINResponseBody Body;
        
        public ccgConsGTINResponse() {
        }
        
        public ccgConsGTINResponse(ccgConsGTINResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGtin")]
    public class ccgConsGTINRequestBody : object {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement nfeDadosMsg;
        
        public ccgConsGTINRequestBody() {
        }
        
        public ccgConsGTINRequestBody(System.Xml.XmlElement nfeDadosMsg) {
            this.nfeDadosMsg = nfeDadosMsg;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGtin")]
    public class ccgConsGTINResponseBody : object {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public System.Xml.XmlElement nfeResultMsg;
        
        public ccgConsGTINResponseBody() {
        }
        
        public ccgConsGTINResponseBody(System.Xml.XmlElement nfeResultMsg) {
            this.nfeResultMsg = nfeResultMsg;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    public class ccgConsGTINSoapClient : System.ServiceModel.ClientBase<br.gov.rs.svrs.dfe.servico.ccgConsGTINSoap>, br.gov.rs.svrs.dfe.servico.ccgConsGTINSoap {
        
        public ccgConsGTINSoapClient(EndpointConfiguration endpointConfiguration) : 
                base(ccgConsGTINSoapClient.GetBindingForEndpoint(endpointConfiguration), ccgConsGTINSoapClient.GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public ccgConsGTINSoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(ccgConsGTINSoapClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        internal ccgConsGTINSoapClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(ccgConsGTINSoapClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public ccgConsGTINSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<br.gov.rs.svrs.dfe.servico.ccgConsGTINResponse> br.gov.rs.svrs.dfe.servico.ccgConsGTINSoap.ccgConsGTINAsync(br.gov.rs.svrs.dfe.servico.ccgConsGTINRequest request) {
            return base.Channel.ccgConsGTINAsync(request);
        }
        
        public System.Threading.Tasks.Task<br.gov.rs.svrs.dfe.servico.ccgConsGTINResponse> ccgConsGTINAsync(System.Xml.XmlElement nfeDadosMsg) {
            br.gov.rs.svrs.dfe.servico.ccgConsGTINRequest inValue = new br.gov.rs.svrs.dfe.servico.ccgConsGTINRequest();
            inValue.Body = new br.gov.rs.svrs.dfe.servico.ccgConsGTINRequestBody();
            inValue.Body.nfeDadosMsg = nfeDadosMsg;
            return ((br.gov.rs.svrs.dfe.servico.ccgConsGTINSoap)(this)).ccgConsGTINAsync(inValue);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        public virtual System.Threading.Tasks.Task CloseAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.ccgConsGTINSoap)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                result.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.ccgConsGTINSoap12)) {
                System.ServiceModel.Channels.CustomBinding result = new System.ServiceModel.Channels.CustomBinding();
                System.ServiceModel.Channels.TextMessageEncodingBindingElement textBindingElement = new System.ServiceModel.Channels.TextMessageEncodingBindingElement();
                textBindingElement.MessageVersion = System.ServiceModel.Channels.MessageVersion.CreateVersion(System.ServiceModel.EnvelopeVersion.Soap12, System.ServiceModel.Channels.AddressingVersion.None);
                result.Elements.Add(textBindingElement);
                System.ServiceModel.Channels.HttpsTransportBindingElement httpsBindingElement = new System.ServiceModel.Channels.HttpsTransportBindingElement();
                httpsBindingElement.AllowCookies = true;
                httpsBindingElement.MaxBufferSize = int.MaxValue;
                httpsBindingElement.MaxReceivedMessageSize = 2147483647;
                result.Elements.Add(httpsBindingElement);
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Não foi possível encontrar o ponto de extremidade com o nome \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.ccgConsGTINSoap)) {
                return new System.ServiceModel.EndpointAddress("https://dfe-servico.svrs.rs.gov.br/ws/ccgConsGTIN/ccgConsGTIN.asmx");
            }
            if ((endpointConfiguration == EndpointConfiguration.ccgConsGTINSoap12)) {
                return new System.ServiceModel.EndpointAddress("https://dfe-servico.svrs.rs.gov.br/ws/ccgConsGTIN/ccgConsGTIN.asmx");
            }
            throw new System.InvalidOperationException(string.Format("Não foi possível encontrar o ponto de extremidade com o nome \'{0}\'.", endpointConfiguration));
        }
        
        [System.Runtime.InteropServices.ComVisible(false)]
        public enum EndpointConfiguration {
            
            ccgConsGTINSoap,
            
            ccgConsGTINSoap12,
        }
    }
}
