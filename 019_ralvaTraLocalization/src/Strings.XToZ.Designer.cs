namespace ralvaTra.Localization {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Strings {
        
        public static string XMLFileWriteBodyError {
            get {
                return ResourceManager.GetString("XMLFileWriteBodyError", resourceCulture);
            }
        }
        
        public static string XMLFileWriteCaptionError {
            get {
                return ResourceManager.GetString("XMLFileWriteCaptionError", resourceCulture);
            }
        }
        
        public static string YesButNoAnswerString {
            get {
                return ResourceManager.GetString("YesButNoAnswerString", resourceCulture);
            }
        }
        
        public static string YesString {
            get {
                return ResourceManager.GetString("YesString", resourceCulture);
            }
        }
        
        public static string YourRequestCannotBeProcessedString {
            get {
                return ResourceManager.GetString("YourRequestCannotBeProcessedString", resourceCulture);
            }
        }
        
        public static string ZoomOverviewString {
            get {
                return ResourceManager.GetString("ZoomOverviewString", resourceCulture);
            }
        }
    }
}
