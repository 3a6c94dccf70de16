namespace TDFileProtected.Properties {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TDFileProtected.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static System.Drawing.Icon IconFileProtectedWindow {
            get {
                object obj = ResourceManager.GetObject("IconFileProtectedWindow", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ImageProtectedFileControlToolLarge {
            get {
                object obj = ResourceManager.GetObject("ImageProtectedFileControlToolLarge", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ImageProtectedFileControlToolMiddle {
            get {
                object obj = ResourceManager.GetObject("ImageProtectedFileControlToolMiddle", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ImageProtectedFileControlToolSmall {
            get {
                object obj = ResourceManager.GetObject("ImageProtectedFileControlToolSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ImageProtectedFolderControlLarge {
            get {
                object obj = ResourceManager.GetObject("ImageProtectedFolderControlLarge", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ImageProtectedFolderControlMiddle {
            get {
                object obj = ResourceManager.GetObject("ImageProtectedFolderControlMiddle", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ImageProtectedFolderControlSmall {
            get {
                object obj = ResourceManager.GetObject("ImageProtectedFolderControlSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ImageProtectedSaveLarge {
            get {
                object obj = ResourceManager.GetObject("ImageProtectedSaveLarge", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ImageProtectedSaveMiddle {
            get {
                object obj = ResourceManager.GetObject("ImageProtectedSaveMiddle", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ImageProtectedSaveSmall {
            get {
                object obj = ResourceManager.GetObject("ImageProtectedSaveSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ImageProtectedWindowLarge {
            get {
                object obj = ResourceManager.GetObject("ImageProtectedWindowLarge", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ImageProtectedWindowMiddle {
            get {
                object obj = ResourceManager.GetObject("ImageProtectedWindowMiddle", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ImageProtectedWindowSmall {
            get {
                object obj = ResourceManager.GetObject("ImageProtectedWindowSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ImageSoftwareLarge {
            get {
                object obj = ResourceManager.GetObject("ImageSoftwareLarge", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ImageSoftwareMiddle {
            get {
                object obj = ResourceManager.GetObject("ImageSoftwareMiddle", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ImageSoftwareSmall {
            get {
                object obj = ResourceManager.GetObject("ImageSoftwareSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
