namespace BELDARIO.Exam.BLL.AuthServiceReference {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AuthServiceReference.Class1")]
    public interface Class1 {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/Class1/GetValidTime", ReplyAction="http://tempuri.org/Class1/GetValidTimeResponse")]
        string GetValidTime();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/Class1/GetVersion", ReplyAction="http://tempuri.org/Class1/GetVersionResponse")]
        int GetVersion();
    }
}
