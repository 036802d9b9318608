[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class IiSConnectDataServiceContractClient : System.ServiceModel.DuplexClientBase<IiSConnectDataServiceContract>, IiSConnectDataServiceContract {
    
    private System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.BeginOperationDelegate onBeginSend2ServiceDelegate;
    
    private System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.EndOperationDelegate onEndSend2ServiceDelegate;
    
    private System.Threading.SendOrPostCallback onSend2ServiceCompletedDelegate;
    
    private bool useGeneratedCallback = false;
    
    private System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.BeginOperationDelegate onBeginOpenDelegate;
    
    private System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.EndOperationDelegate onEndOpenDelegate;
    
    private System.Threading.SendOrPostCallback onOpenCompletedDelegate;
    
    private System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.BeginOperationDelegate onBeginCloseDelegate;
    
    private System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.EndOperationDelegate onEndCloseDelegate;
    
    private System.Threading.SendOrPostCallback onCloseCompletedDelegate;
    
    public IiSConnectDataServiceContractClient(System.ServiceModel.InstanceContext callbackInstance) : 
            base(callbackInstance) {
    }
    
    public IiSConnectDataServiceContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
            base(callbackInstance, endpointConfigurationName) {
    }
    
    public IiSConnectDataServiceContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
            base(callbackInstance, endpointConfigurationName, remoteAddress) {
    }
    
    public IiSConnectDataServiceContractClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(callbackInstance, endpointConfigurationName, remoteAddress) {
    }
    
    public IiSConnectDataServiceContractClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(callbackInstance, binding, remoteAddress) {
    }
    
    public IiSConnectDataServiceContractClient(string endpointConfigurationName) : 
            this(new IiSConnectDataServiceContractClientCallback(), endpointConfigurationName) {
    }
    
    private IiSConnectDataServiceContractClient(IiSConnectDataServiceContractClientCallback callbackImpl, string endpointConfigurationName) : 
            this(new System.ServiceModel.InstanceContext(callbackImpl), endpointConfigurationName) {
        this.useGeneratedCallback = true;
        callbackImpl.Initialize(this);
    }
    
    public IiSConnectDataServiceContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            this(new IiSConnectDataServiceContractClientCallback(), binding, remoteAddress) {
    }
    
    private IiSConnectDataServiceContractClient(IiSConnectDataServiceContractClientCallback callbackImpl, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            this(new System.ServiceModel.InstanceContext(callbackImpl), binding, remoteAddress) {
        this.useGeneratedCallback = true;
        callbackImpl.Initialize(this);
    }
    
    public IiSConnectDataServiceContractClient() : 
            this(new IiSConnectDataServiceContractClientCallback()) {
    }
    
    private IiSConnectDataServiceContractClient(IiSConnectDataServiceContractClientCallback callbackImpl) : 
            this(new System.ServiceModel.InstanceContext(callbackImpl)) {
        this.useGeneratedCallback = true;
        callbackImpl.Initialize(this);
    }
    
    public System.Net.CookieContainer CookieContainer {
        get {
            System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
            if ((httpCookieContainerManager != null)) {
                return httpCookieContainerManager.CookieContainer;
            }
            else {
                return null;
            }
        }
        set {
            System.ServiceModel.Channels.IHttpCookieContainerManager httpCookieContainerManager = this.InnerChannel.GetProperty<System.ServiceModel.Channels.IHttpCookieContainerManager>();
            if ((httpCookieContainerManager != null)) {
                httpCookieContainerManager.CookieContainer = value;
            }
            else {
                throw new System.InvalidOperationException("Unable to set the CookieContainer. Please make sure the binding contains an" +
                        " HttpCookieContainerBindingElement.");
            }
        }
    }
    
    /// <remarks/>
    public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> Send2ServiceCompleted;
    
    /// <remarks/>
    public event System.EventHandler<Send2ClientReceivedEventArgs> Send2ClientReceived;
    
    /// <remarks/>
    public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> OpenCompleted;
    
    /// <remarks/>
    public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> CloseCompleted;
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    System.IAsyncResult IiSConnectDataServiceContract.BeginSend2Service(byte[] Data, int DataSize, System.AsyncCallback callback, object asyncState) {
        return base.Channel.BeginSend2Service(Data, DataSize, callback, asyncState);
    }
    
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    void IiSConnectDataServiceContract.EndSend2Service(System.IAsyncResult result) {
        base.Channel.EndSend2Service(result);
    }
    
    private System.IAsyncResult OnBeginSend2Service(object[] inValues, System.AsyncCallback callback, object asyncState) {
        this.VerifyCallbackEvents();
        byte[] Data = ((byte[])(inValues[0]));
        int DataSize = ((int)(inValues[1]));
        return ((IiSConnectDataServiceContract)(this)).BeginSend2Service(Data, DataSize, callback, asyncState);
    }
    
    private object[] OnEndSend2Service(System.IAsyncResult result) {
        ((IiSConnectDataServiceContract)(this)).EndSend2Service(result);
        return null;
    }
    
    private void OnSend2ServiceCompleted(object state) {
        if ((this.Send2ServiceCompleted != null)) {
            System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.InvokeAsyncCompletedEventArgs)(state));
            this.Send2ServiceCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void Send2ServiceAsync(byte[] Data, int DataSize) {
        this.Send2ServiceAsync(Data, DataSize, null);
    }
    
    public void Send2ServiceAsync(byte[] Data, int DataSize, object userState) {
        if ((this.onBeginSend2ServiceDelegate == null)) {
            this.onBeginSend2ServiceDelegate = new System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.BeginOperationDelegate(this.OnBeginSend2Service);
        }
        if ((this.onEndSend2ServiceDelegate == null)) {
            this.onEndSend2ServiceDelegate = new System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.EndOperationDelegate(this.OnEndSend2Service);
        }
        if ((this.onSend2ServiceCompletedDelegate == null)) {
            this.onSend2ServiceCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSend2ServiceCompleted);
        }
        base.InvokeAsync(this.onBeginSend2ServiceDelegate, new object[] {
                    Data,
                    DataSize}, this.onEndSend2ServiceDelegate, this.onSend2ServiceCompletedDelegate, userState);
    }
    
    private void OnSend2ClientReceived(object state) {
        if ((this.Send2ClientReceived != null)) {
            object[] results = ((object[])(state));
            this.Send2ClientReceived(this, new Send2ClientReceivedEventArgs(results, null, false, null));
        }
    }
    
    private void VerifyCallbackEvents() {
        if (((this.useGeneratedCallback == false) 
                    && (this.Send2ClientReceived != null))) {
            throw new System.InvalidOperationException("Callback events cannot be used when the callback InstanceContext is specified. P" +
                    "lease choose between specifying the callback InstanceContext or subscribing to " +
                    "the callback events.");
        }
    }
    
    private System.IAsyncResult OnBeginOpen(object[] inValues, System.AsyncCallback callback, object asyncState) {
        this.VerifyCallbackEvents();
        return ((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(callback, asyncState);
    }
    
    private object[] OnEndOpen(System.IAsyncResult result) {
        ((System.ServiceModel.ICommunicationObject)(this)).EndOpen(result);
        return null;
    }
    
    private void OnOpenCompleted(object state) {
        if ((this.OpenCompleted != null)) {
            System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.InvokeAsyncCompletedEventArgs)(state));
            this.OpenCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void OpenAsync() {
        this.OpenAsync(null);
    }
    
    public void OpenAsync(object userState) {
        if ((this.onBeginOpenDelegate == null)) {
            this.onBeginOpenDelegate = new System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.BeginOperationDelegate(this.OnBeginOpen);
        }
        if ((this.onEndOpenDelegate == null)) {
            this.onEndOpenDelegate = new System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.EndOperationDelegate(this.OnEndOpen);
        }
        if ((this.onOpenCompletedDelegate == null)) {
            this.onOpenCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnOpenCompleted);
        }
        base.InvokeAsync(this.onBeginOpenDelegate, null, this.onEndOpenDelegate, this.onOpenCompletedDelegate, userState);
    }
    
    private System.IAsyncResult OnBeginClose(object[] inValues, System.AsyncCallback callback, object asyncState) {
        return ((System.ServiceModel.ICommunicationObject)(this)).BeginClose(callback, asyncState);
    }
    
    private object[] OnEndClose(System.IAsyncResult result) {
        ((System.ServiceModel.ICommunicationObject)(this)).EndClose(result);
        return null;
    }
    
    private void OnCloseCompleted(object state) {
        if ((this.CloseCompleted != null)) {
            System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.InvokeAsyncCompletedEventArgs)(state));
            this.CloseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
        }
    }
    
    public void CloseAsync() {
        this.CloseAsync(null);
    }
    
    public void CloseAsync(object userState) {
        if ((this.onBeginCloseDelegate == null)) {
            this.onBeginCloseDelegate = new System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.BeginOperationDelegate(this.OnBeginClose);
        }
        if ((this.onEndCloseDelegate == null)) {
            this.onEndCloseDelegate = new System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.EndOperationDelegate(this.OnEndClose);
        }
        if ((this.onCloseCompletedDelegate == null)) {
            this.onCloseCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCloseCompleted);
        }
        base.InvokeAsync(this.onBeginCloseDelegate, null, this.onEndCloseDelegate, this.onCloseCompletedDelegate, userState);
    }
    
    protected override IiSConnectDataServiceContract CreateChannel() {
        return new IiSConnectDataServiceContractClientChannel(this);
    }
    
    private class IiSConnectDataServiceContractClientCallback : IiSConnectDataServiceContractCallback {
        
        private IiSConnectDataServiceContractClient proxy;
        
        public void Initialize(IiSConnectDataServiceContractClient proxy) {
            this.proxy = proxy;
        }
        
        public void Send2Client(byte[] Data, int DataSize) {
            this.proxy.OnSend2ClientReceived(new object[] {
                        Data,
                        DataSize});
        }
    }
    
    private class IiSConnectDataServiceContractClientChannel : System.ServiceModel.ClientBase<IiSConnectDataServiceContract>.ChannelBase<IiSConnectDataServiceContract>, IiSConnectDataServiceContract {
        
        public IiSConnectDataServiceContractClientChannel(System.ServiceModel.DuplexClientBase<IiSConnectDataServiceContract> client) : 
                base(client) {
        }
        
        public System.IAsyncResult BeginSend2Service(byte[] Data, int DataSize, System.AsyncCallback callback, object asyncState) {
            object[] _args = new object[2];
            _args[0] = Data;
            _args[1] = DataSize;
            System.IAsyncResult _result = base.BeginInvoke("Send2Service", _args, callback, asyncState);
            return _result;
        }
        
        public void EndSend2Service(System.IAsyncResult result) {
            object[] _args = new object[0];
            base.EndInvoke("Send2Service", _args, result);
        }
    }
}

public class Send2ClientReceivedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
    
    private object[] results;
    
    public Send2ClientReceivedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
            base(exception, cancelled, userState) {
        this.results = results;
    }
    
    public byte[] Data {
        get {
            base.RaiseExceptionIfNecessary();
            return ((byte[])(this.results[0]));
        }
    }
    
    public int DataSize {
        get {
            base.RaiseExceptionIfNecessary();
            return ((int)(this.results[1]));
        }
    }
}
