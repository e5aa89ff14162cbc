namespace TorraRel.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TorraRel.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        public static string IDS_Button_Apply {
            get {
                return ResourceManager.GetString("IDS_Button_Apply", resourceCulture);
            }
        }
        public static string IDS_Button_Apply_ToolTip {
            get {
                return ResourceManager.GetString("IDS_Button_Apply_ToolTip", resourceCulture);
            }
        }
        public static string IDS_Button_Cancel {
            get {
                return ResourceManager.GetString("IDS_Button_Cancel", resourceCulture);
            }
        }
        public static string IDS_Button_Cancel_ToolTip {
            get {
                return ResourceManager.GetString("IDS_Button_Cancel_ToolTip", resourceCulture);
            }
        }
        public static string IDS_Button_Choose_Log_Dir {
            get {
                return ResourceManager.GetString("IDS_Button_Choose_Log_Dir", resourceCulture);
            }
        }
        public static string IDS_Button_Choose_Log_Dir_ToolTip {
            get {
                return ResourceManager.GetString("IDS_Button_Choose_Log_Dir_ToolTip", resourceCulture);
            }
        }
        public static string IDS_Button_Choose_WebConfig {
            get {
                return ResourceManager.GetString("IDS_Button_Choose_WebConfig", resourceCulture);
            }
        }
        public static string IDS_Button_Choose_WebConfig_ToolTip {
            get {
                return ResourceManager.GetString("IDS_Button_Choose_WebConfig_ToolTip", resourceCulture);
            }
        }
        public static string IDS_Button_Configuration {
            get {
                return ResourceManager.GetString("IDS_Button_Configuration", resourceCulture);
            }
        }
        public static string IDS_Button_Configuration_ToolTip {
            get {
                return ResourceManager.GetString("IDS_Button_Configuration_ToolTip", resourceCulture);
            }
        }
        public static string IDS_Button_Exit {
            get {
                return ResourceManager.GetString("IDS_Button_Exit", resourceCulture);
            }
        }
        public static string IDS_Button_Exit_ToolTip {
            get {
                return ResourceManager.GetString("IDS_Button_Exit_ToolTip", resourceCulture);
            }
        }
        public static string IDS_Button_Import {
            get {
                return ResourceManager.GetString("IDS_Button_Import", resourceCulture);
            }
        }
        public static string IDS_Button_Import_ToolTip {
            get {
                return ResourceManager.GetString("IDS_Button_Import_ToolTip", resourceCulture);
            }
        }
        public static string IDS_Button_NewSampleFile {
            get {
                return ResourceManager.GetString("IDS_Button_NewSampleFile", resourceCulture);
            }
        }
        public static string IDS_Button_NewSampleFile_ToolTip {
            get {
                return ResourceManager.GetString("IDS_Button_NewSampleFile_ToolTip", resourceCulture);
            }
        }
        public static string IDS_Button_TestConnection {
            get {
                return ResourceManager.GetString("IDS_Button_TestConnection", resourceCulture);
            }
        }
        public static string IDS_Button_TestConnection_ToolTip {
            get {
                return ResourceManager.GetString("IDS_Button_TestConnection_ToolTip", resourceCulture);
            }
        }
        public static string IDS_Create_Sample_Success {
            get {
                return ResourceManager.GetString("IDS_Create_Sample_Success", resourceCulture);
            }
        }
        public static string IDS_Dlg_Configure_Title {
            get {
                return ResourceManager.GetString("IDS_Dlg_Configure_Title", resourceCulture);
            }
        }
        public static string IDS_Dlg_MainWindow_Title {
            get {
                return ResourceManager.GetString("IDS_Dlg_MainWindow_Title", resourceCulture);
            }
        }
        public static string IDS_ImportMsg_AccountNumberWarning {
            get {
                return ResourceManager.GetString("IDS_ImportMsg_AccountNumberWarning", resourceCulture);
            }
        }
        public static string IDS_ImportMsg_Cancelled {
            get {
                return ResourceManager.GetString("IDS_ImportMsg_Cancelled", resourceCulture);
            }
        }
        public static string IDS_ImportMsg_CheckDBConnection {
            get {
                return ResourceManager.GetString("IDS_ImportMsg_CheckDBConnection", resourceCulture);
            }
        }
        public static string IDS_ImportMsg_ExcelFileNotFound {
            get {
                return ResourceManager.GetString("IDS_ImportMsg_ExcelFileNotFound", resourceCulture);
            }
        }
        public static string IDS_ImportMsg_Failed {
            get {
                return ResourceManager.GetString("IDS_ImportMsg_Failed", resourceCulture);
            }
        }
        public static string IDS_ImportMsg_ImportAccount {
            get {
                return ResourceManager.GetString("IDS_ImportMsg_ImportAccount", resourceCulture);
            }
        }
        public static string IDS_ImportMsg_InvalidConnectionString {
            get {
                return ResourceManager.GetString("IDS_ImportMsg_InvalidConnectionString", resourceCulture);
            }
        }
        public static string IDS_ImportMsg_ReadingExcelFile {
            get {
                return ResourceManager.GetString("IDS_ImportMsg_ReadingExcelFile", resourceCulture);
            }
        }
        public static string IDS_ImportMsg_Success {
            get {
                return ResourceManager.GetString("IDS_ImportMsg_Success", resourceCulture);
            }
        }
        public static string IDS_ImportMsg_Title {
            get {
                return ResourceManager.GetString("IDS_ImportMsg_Title", resourceCulture);
            }
        }
        public static string IDS_Label_Account {
            get {
                return ResourceManager.GetString("IDS_Label_Account", resourceCulture);
            }
        }
        public static string IDS_Label_Account_ToolTip {
            get {
                return ResourceManager.GetString("IDS_Label_Account_ToolTip", resourceCulture);
            }
        }
        public static string IDS_Label_AdminAccountGroup {
            get {
                return ResourceManager.GetString("IDS_Label_AdminAccountGroup", resourceCulture);
            }
        }
        public static string IDS_Label_Choose_WebConfig {
            get {
                return ResourceManager.GetString("IDS_Label_Choose_WebConfig", resourceCulture);
            }
        }
        public static string IDS_Label_ConnectionString {
            get {
                return ResourceManager.GetString("IDS_Label_ConnectionString", resourceCulture);
            }
        }
        public static string IDS_Label_ConnectionString_ToolTip {
            get {
                return ResourceManager.GetString("IDS_Label_ConnectionString_ToolTip", resourceCulture);
            }
        }
        public static string IDS_Label_Log_Output_Directory {
            get {
                return ResourceManager.GetString("IDS_Label_Log_Output_Directory", resourceCulture);
            }
        }
        public static string IDS_Label_Password {
            get {
                return ResourceManager.GetString("IDS_Label_Password", resourceCulture);
            }
        }
        public static string IDS_Label_Password_ToolTip {
            get {
                return ResourceManager.GetString("IDS_Label_Password_ToolTip", resourceCulture);
            }
        }
        public static string IDS_Msg_Create_Sample_Title {
            get {
                return ResourceManager.GetString("IDS_Msg_Create_Sample_Title", resourceCulture);
            }
        }
        public static string IDS_Msg_Creating_Sample_Excel {
            get {
                return ResourceManager.GetString("IDS_Msg_Creating_Sample_Excel", resourceCulture);
            }
        }
        public static string IDS_Msg_FailedToGetConnectionString {
            get {
                return ResourceManager.GetString("IDS_Msg_FailedToGetConnectionString", resourceCulture);
            }
        }
        public static string IDS_Msg_InvalidAccountPassword {
            get {
                return ResourceManager.GetString("IDS_Msg_InvalidAccountPassword", resourceCulture);
            }
        }
        public static string IDS_Msg_InvalidConnectionString {
            get {
                return ResourceManager.GetString("IDS_Msg_InvalidConnectionString", resourceCulture);
            }
        }
        public static string IDS_Msg_NoEmptyString {
            get {
                return ResourceManager.GetString("IDS_Msg_NoEmptyString", resourceCulture);
            }
        }
        public static string IDS_Msg_NoMultipleApplication {
            get {
                return ResourceManager.GetString("IDS_Msg_NoMultipleApplication", resourceCulture);
            }
        }
        public static string IDS_Msg_Save_Sample {
            get {
                return ResourceManager.GetString("IDS_Msg_Save_Sample", resourceCulture);
            }
        }
        public static string IDS_Msg_UnhandleException {
            get {
                return ResourceManager.GetString("IDS_Msg_UnhandleException", resourceCulture);
            }
        }
        public static string IDS_Msg_ValidConnectionString {
            get {
                return ResourceManager.GetString("IDS_Msg_ValidConnectionString", resourceCulture);
            }
        }
        public static byte[] sample {
            get {
                object obj = ResourceManager.GetObject("sample", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
