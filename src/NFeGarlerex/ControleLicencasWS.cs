namespace NFeGarlerex {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class tRespostaConsultaLicencaNFeLibrary {
        
        private string sRespostaField;
        
        private tLicencaNFeLibrary[] vtLicencasField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string sResposta {
            get {
                return this.sRespostaField;
            }
            set {
                this.sRespostaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=1)]
        public tLicencaNFeLibrary[] vtLicencas {
            get {
                return this.vtLicencasField;
            }
            set {
                this.vtLicencasField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class tLicencaNFeLibrary {
        
        private int iSerialField;
        
        private System.DateTime dLicencaField;
        
        private System.DateTime dUltimaRenovacaoField;
        
        private string sEdicaoField;
        
        private string sEmpresaField;
        
        private string sContatoField;
        
        private string sEmailContatoField;
        
        private string sSituacaoField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int iSerial {
            get {
                return this.iSerialField;
            }
            set {
                this.iSerialField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=1)]
        public System.DateTime dLicenca {
            get {
                return this.dLicencaField;
            }
            set {
                this.dLicencaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=2)]
        public System.DateTime dUltimaRenovacao {
            get {
                return this.dUltimaRenovacaoField;
            }
            set {
                this.dUltimaRenovacaoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string sEdicao {
            get {
                return this.sEdicaoField;
            }
            set {
                this.sEdicaoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string sEmpresa {
            get {
                return this.sEmpresaField;
            }
            set {
                this.sEmpresaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string sContato {
            get {
                return this.sContatoField;
            }
            set {
                this.sContatoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public string sEmailContato {
            get {
                return this.sEmailContatoField;
            }
            set {
                this.sEmailContatoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public string sSituacao {
            get {
                return this.sSituacaoField;
            }
            set {
                this.sSituacaoField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://tempuri.org/", ConfigurationName="NFeGarlerex.ControleLicencasWSSoapType")]
    public interface ControleLicencasWSSoapType {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetValidadeLicenca", ReplyAction="http://tempuri.org/GetValidadeLicencaResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="dValidade")]
        System.Threading.Tasks.Task<string> GetValidadeLicencaAsync(int iCdProduto, string sCNPJ);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetLicencasNFeLibrary", ReplyAction="http://tempuri.org/GetLicencasNFeLibraryResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="tRespostaConsultaLicencaNFeLibrary")]
        System.Threading.Tasks.Task<NFeGarlerex.tRespostaConsultaLicencaNFeLibrary> GetLicencasNFeLibraryAsync(string sUsuario, string sSenha);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetLicencasMenuFlex", ReplyAction="http://tempuri.org/GetLicencasMenuFlexResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="tRespostaConsultaLicencaMenuFlex")]
        System.Threading.Tasks.Task<NFeGarlerex.tRespostaConsultaLicencaNFeLibrary> GetLicencasMenuFlexAsync(string sUsuario, string sSenha);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetValidadeLicencaLibraries", ReplyAction="http://tempuri.org/GetValidadeLicencaLibrariesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="GetValidadeLicencaLibrariesResult")]
        System.Threading.Tasks.Task<string> GetValidadeLicencaLibrariesAsync(string sLicenca, string sCNPJCPF, int iCodGrupoProd);
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class ControleLicencasWSSoapTypeClient : System.ServiceModel.ClientBase<NFeGarlerex.ControleLicencasWSSoapType>, NFeGarlerex.ControleLicencasWSSoapType {
        public ControleLicencasWSSoapTypeClient() : 
                base(ControleLicencasWSSoapTypeClient.GetDefaultBinding(), ControleLicencasWSSoapTypeClient.GetDefaultEndpointAddress()) {
            this.Endpoint.Name = EndpointConfiguration.ControleLicencasWSSoap.ToString();
        }

        public ControleLicencasWSSoapTypeClient(EndpointConfiguration endpointConfiguration) : 
                base(ControleLicencasWSSoapTypeClient.GetBindingForEndpoint(endpointConfiguration), ControleLicencasWSSoapTypeClient.GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }

        public ControleLicencasWSSoapTypeClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(ControleLicencasWSSoapTypeClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }

        public ControleLicencasWSSoapTypeClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(ControleLicencasWSSoapTypeClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }

        public ControleLicencasWSSoapTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public System.Threading.Tasks.Task<string> GetValidadeLicencaAsync(int iCdProduto, string sCNPJ) {
            return base.Channel.GetValidadeLicencaAsync(iCdProduto, sCNPJ);
        }

        public System.Threading.Tasks.Task<NFeGarlerex.tRespostaConsultaLicencaNFeLibrary> GetLicencasNFeLibraryAsync(string sUsuario, string sSenha) {
            return base.Channel.GetLicencasNFeLibraryAsync(sUsuario, sSenha);
        }

        public System.Threading.Tasks.Task<NFeGarlerex.tRespostaConsultaLicencaNFeLibrary> GetLicencasMenuFlexAsync(string sUsuario, string sSenha) {
            return base.Channel.GetLicencasMenuFlexAsync(sUsuario, sSenha);
        }

        public System.Threading.Tasks.Task<string> GetValidadeLicencaLibrariesAsync(string sLicenca, string sCNPJCPF, int iCodGrupoProd) {
            return base.Channel.GetValidadeLicencaLibrariesAsync(sLicenca, sCNPJCPF, iCodGrupoProd);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }

        public virtual System.Threading.Tasks.Task CloseAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }

        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.ControleLicencasWSSoap)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Não foi possível encontrar o ponto de extremidade com o nome \'{0}\'.", endpointConfiguration));
        }

        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.ControleLicencasWSSoap)) {
                return new System.ServiceModel.EndpointAddress("http://www.licencas.example/WS/ControleLicencasWS.wso");
            }
            throw new System.InvalidOperationException(string.Format("Não foi possível encontrar o ponto de extremidade com o nome \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.Channels.Binding GetDefaultBinding() {
            return ControleLicencasWSSoapTypeClient.GetBindingForEndpoint(EndpointConfiguration.ControleLicencasWSSoap);
        }

        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress() {
            return ControleLicencasWSSoapTypeClient.GetEndpointAddress(EndpointConfiguration.ControleLicencasWSSoap);
        }
        
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public enum EndpointConfiguration {
            
            ControleLicencasWSSoap,
        }
    }
}
