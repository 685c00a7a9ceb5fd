namespace RubiconSrv.Data
{
    /// <summary>
    /// A URN used only as an identifier; it is never resolved or fetched.
    /// </summary>
    public static class Consts
    {
        /// <summary>
        /// Пространство имен XML файла конфигурации (ConfigurationXMLLoader)
        /// </summary>
        public const string xmlns = "urn:RubiconSrv.Data:Configuration";
    }
}
