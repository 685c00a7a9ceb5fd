namespace RubiconSrv.Data
{
    /// <summary>
    /// Объект прибора для пакетной загрузки и сравнения конфигурации (область, уровень доступа, пользователь, AID):
    /// ComplexID - владелец объекта, ObjIndex - номер объекта у владельца
    /// </summary>
    public class Object : ConfigObject
    {
        public Object()
        {
        }

        public Object(byte[] data)
            : base(data)
        {
        }

        public virtual uint ComplexID { get; set; }

        public virtual ushort ObjIndex { get; set; }
    }
}
