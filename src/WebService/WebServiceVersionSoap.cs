namespace SubViewer.WebService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WebService.WebServiceVersionSoap")]
    public interface WebServiceVersionSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetVersion", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        int GetVersion(string SoftwareName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetVersionString", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        string GetVersionString(string SoftwareName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetUpdateXmlFile", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        System.Data.DataSet GetUpdateXmlFile(string SoftwareName);
    }
}
