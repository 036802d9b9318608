using System;


[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IiSConnectDataServiceContract", CallbackContract=typeof(IiSConnectDataServiceContractCallback))]
public interface IiSConnectDataServiceContract {
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://tempuri.org/IiSConnectDataServiceContract/Send2Service")]
    System.IAsyncResult BeginSend2Service(byte[] Data, int DataSize, System.AsyncCallback callback, object asyncState);
    
    void EndSend2Service(System.IAsyncResult result);
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public interface IiSConnectDataServiceContractCallback {
    
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IiSConnectDataServiceContract/Send2Client")]
    void Send2Client(byte[] Data, int DataSize);
}
