namespace BELDARIO.Exam.BLL.AuthServiceReference {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://AuthCheck.Services.sheca.com", ConfigurationName="AuthServiceReference.Class1")]
    public interface Class1 {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://AuthCheck.Services.sheca.com/Class1/GetValidTime", ReplyAction="http://AuthCheck.Services.sheca.com/Class1/GetValidTimeResponse")]
        string GetValidTime();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://AuthCheck.Services.sheca.com/Class1/GetVersion", ReplyAction="http://AuthCheck.Services.sheca.com/Class1/GetVersionResponse")]
        int GetVersion();
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface Class1Channel : BELDARIO.Exam.BLL.AuthServiceReference.Class1, System.ServiceModel.IClientChannel {
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class Class1Client : System.ServiceModel.ClientBase<BELDARIO.Exam.BLL.AuthServiceReference.Class1>, BELDARIO.Exam.BLL.AuthServiceReference.Class1 {
        
        public Class1Client() {
        }
        
        public Class1Client(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public Class1Client(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public Class1Client(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public Class1Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string GetValidTime() {
            return base.Channel.GetValidTime();
        }
        
        public int GetVersion() {
            return base.Channel.GetVersion();
        }

    }
}
