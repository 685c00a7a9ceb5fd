namespace RubiconCfg.Properties
{
    /// <summary>
    /// Строго типизированный класс ресурсов (строки Resources.resx).
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal Resources() { }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("RubiconCfg.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string Areas { get { return ResourceManager.GetString("Areas", Culture); } }
        public static string Wire1 { get { return ResourceManager.GetString("Wire1", Culture); } }
        public static string Wire2 { get { return ResourceManager.GetString("Wire2", Culture); } }
        public static string FolderName { get { return ResourceManager.GetString("FolderName", Culture); } }
        public static string CatalogNotSet { get { return ResourceManager.GetString("CatalogNotSet", Culture); } }
        public static string DirectoryNotExist { get { return ResourceManager.GetString("DirectoryNotExist", Culture); } }
        public static string ConfigurationNotFound { get { return ResourceManager.GetString("ConfigurationNotFound", Culture); } }
        public static string LoadCfgBegin { get { return ResourceManager.GetString("LoadCfgBegin", Culture); } }
        public static string LoadConfigs { get { return ResourceManager.GetString("LoadConfigs", Culture); } }
        public static string LoadConfigsComplete { get { return ResourceManager.GetString("LoadConfigsComplete", Culture); } }
        public static string ObjectAdded { get { return ResourceManager.GetString("ObjectAdded", Culture); } }
        public static string ObjectSaved { get { return ResourceManager.GetString("ObjectSaved", Culture); } }
        public static string ObjectRemoved { get { return ResourceManager.GetString("ObjectRemoved", Culture); } }
        public static string ObjectReaded { get { return ResourceManager.GetString("ObjectReaded", Culture); } }
        public static string WriteStart { get { return ResourceManager.GetString("WriteStart", Culture); } }
        public static string WriteCompleted { get { return ResourceManager.GetString("WriteCompleted", Culture); } }
        public static string DeleteCompleted { get { return ResourceManager.GetString("DeleteCompleted", Culture); } }
        public static string Error { get { return ResourceManager.GetString("Error", Culture); } }
        public static string Refresh { get { return ResourceManager.GetString("Refresh", Culture); } }
        public static string Continuous { get { return ResourceManager.GetString("Continuous", Culture); } }
        public static string RemoveLocalWarning { get { return ResourceManager.GetString("RemoveLocalWarning", Culture); } }
        public static string RemoveAskPermanently { get { return ResourceManager.GetString("RemoveAskPermanently", Culture); } }
        public static string CancelToCancelParent { get { return ResourceManager.GetString("CancelToCancelParent", Culture); } }
        public static string WriteWarning { get { return ResourceManager.GetString("WriteWarning", Culture); } }
        public static string ReadWarning { get { return ResourceManager.GetString("ReadWarning", Culture); } }
        public static string ObjectsWilBeRemoved { get { return ResourceManager.GetString("ObjectsWilBeRemoved", Culture); } }
        public static string RemoveWarning { get { return ResourceManager.GetString("RemoveWarning", Culture); } }
        public static string DevNotConnected { get { return ResourceManager.GetString("DevNotConnected", Culture); } }
        public static string AreasListFree { get { return ResourceManager.GetString("AreasListFree", Culture); } }
        public static string DeviceAllreadyExist { get { return ResourceManager.GetString("DeviceAllreadyExist", Culture); } }
        public static string ProgramName { get { return ResourceManager.GetString("ProgramName", Culture); } }
        public static string DocumentationCatalog { get { return ResourceManager.GetString("DocumentationCatalog", Culture); } }
        public static string DocumentationNotFound { get { return ResourceManager.GetString("DocumentationNotFound", Culture); } }
        public static string TempPortV3 { get { return ResourceManager.GetString("TempPortV3", Culture); } }
        public static string TempPortV4 { get { return ResourceManager.GetString("TempPortV4", Culture); } }
        public static string Device_BIS { get { return ResourceManager.GetString("Device_BIS", Culture); } }
        public static string Device_BIS01 { get { return ResourceManager.GetString("Device_BIS01", Culture); } }
        public static string Device_IBP { get { return ResourceManager.GetString("Device_IBP", Culture); } }
        public static string Device_KA2 { get { return ResourceManager.GetString("Device_KA2", Culture); } }
        public static string Device_KD2 { get { return ResourceManager.GetString("Device_KD2", Culture); } }
        public static string Device_NCED { get { return ResourceManager.GetString("Device_NCED", Culture); } }
        public static string Device_NCED02 { get { return ResourceManager.GetString("Device_NCED02", Culture); } }
        public static string Device_NCED06 { get { return ResourceManager.GetString("Device_NCED06", Culture); } }
        public static string Device_PPD { get { return ResourceManager.GetString("Device_PPD", Culture); } }
        public static string Device_PPK { get { return ResourceManager.GetString("Device_PPK", Culture); } }
        public static string Device_PPO { get { return ResourceManager.GetString("Device_PPO", Culture); } }
        public static string Device_PUO03 { get { return ResourceManager.GetString("Device_PUO03", Culture); } }
        public static string Device_PUO03R { get { return ResourceManager.GetString("Device_PUO03R", Culture); } }
        public static string Device_Rk { get { return ResourceManager.GetString("Device_Rk", Culture); } }
        public static string Device_SKAU01 { get { return ResourceManager.GetString("Device_SKAU01", Culture); } }
        public static string Device_SKSHS01 { get { return ResourceManager.GetString("Device_SKSHS01", Culture); } }
        public static string Device_SKSHS02 { get { return ResourceManager.GetString("Device_SKSHS02", Culture); } }
        public static string Device_SKSHS04 { get { return ResourceManager.GetString("Device_SKSHS04", Culture); } }
        public static string Device_SKSHS16 { get { return ResourceManager.GetString("Device_SKSHS16", Culture); } }
        public static string Device_SKUP { get { return ResourceManager.GetString("Device_SKUP", Culture); } }
        public static string Device_TI { get { return ResourceManager.GetString("Device_TI", Culture); } }
    }
}
