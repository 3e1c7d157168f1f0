namespace NFeGarlerex
{
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.ServiceModel;
    using System.ComponentModel;
    using System.Threading.Tasks;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://licencas.example/application/controleLicencas/wsdl")]
    [System.Xml.Serialization.XmlRootAttribute("tRespostaConsultaLicencaNFeLibrary", Namespace="http://licencas.example/application/controleLicencas/wsdl", IsNullable=false)]
    public partial class tRespostaConsultaLicencaNFeLibrary : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string sRetornoField;
        
        private ulong sSequenciaField;
        
        private bool sSequenciaFieldSpecified;
        
        public string sRetorno {
            get {
                return this.sRetornoField;
            }
            set {
                this.sRetornoField = value;
                this.RaisePropertyChanged("sRetorno");
            }
        }
        
        public ulong sSequencia {
            get {
                return this.sSequenciaField;
            }
            set {
                this.sSequenciaField = value;
                this.RaisePropertyChanged("sSequencia");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool sSequenciaSpecified {
            get {
                return this.sSequenciaFieldSpecified;
            }
            set {
                this.sSequenciaFieldSpecified = value;
                this.RaisePropertyChanged("sSequenciaSpecified");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="NFeGarlerex.ControleLicencasWSSoapType")]
    public interface ControleLicencasWSSoapType {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<string> GetValidadeLicencaAsync(int iCdProduto, string sCNPJ);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<tRespostaConsultaLicencaNFeLibrary> GetLicencasNFeLibraryAsync(string sUsuario, string sSenha);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<tRespostaConsultaLicencaNFeLibrary> GetLicencasMenuFlexAsync(string sUsuario, string sSenha);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<string> GetValidadeLicencaLibrariesAsync(string sLicenca, string sCNPJCPF, int iCodGrupoProd);
    }
}
