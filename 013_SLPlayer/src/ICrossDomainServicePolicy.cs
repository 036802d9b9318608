using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="ICrossDomainServicePolicy")]
public interface ICrossDomainServicePolicy {
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ICrossDomainServicePolicy/GetSilverlightPolicy", ReplyAction="http://tempuri.org/ICrossDomainServicePolicy/GetSilverlightPolicyResponse")]
    System.IAsyncResult BeginGetSilverlightPolicy(System.AsyncCallback callback, object asyncState);
    
    byte[] EndGetSilverlightPolicy(System.IAsyncResult result);
    
    [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ICrossDomainServicePolicy/GetFlashPolicy", ReplyAction="http://tempuri.org/ICrossDomainServicePolicy/GetFlashPolicyResponse")]
    System.IAsyncResult BeginGetFlashPolicy(System.AsyncCallback callback, object asyncState);
    
    byte[] EndGetFlashPolicy(System.IAsyncResult result);
}
