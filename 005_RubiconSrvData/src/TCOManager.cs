namespace RubiconSrv.Data
{
    public static class TCOManager
    {
        /// <summary>
        /// Дополнительные параметры конфигурации ТСО по умолчанию (4 байта; в версии 4 используются первые 3)
        /// </summary>
        public static byte[] GetUsecaseParams(Usecase usecase)
        {
            byte[] res = new byte[TCO.USECASEPARAM_LENGTH];
            switch (usecase)
            {
                case Usecase.ID_USECASE_IN_RESET:
                    // вход "Сброс/откл. звука": и отключение звука, и сброс
                    res[0] = ConfigObject.SetBit(ConfigObject.SetBit(res[0], 0, true), 1, true);
                    break;
            }
            return res;
        }
    }
}
