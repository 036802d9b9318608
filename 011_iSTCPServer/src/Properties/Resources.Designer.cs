namespace iSTCPServer.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("iSTCPServer.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Drawing.Bitmap MLConnected {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("MLConnected")));
            }
        }
        
        internal static global::System.Drawing.Bitmap MLLocal {
            get {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("MLLocal")));
            }
        }
    }
}
