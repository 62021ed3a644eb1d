namespace DWG
    {
    // Версия формата файла
    public enum DWGVersion
        {
        ACR9,
        ACR10,
        ACR12,
        ACR13,
        ACR14,
        ACR2000,
        ACR2004,
        // имена, под которыми версии читает код
        AC1002 = ACR9,
        R12 = ACR12,
        R13 = ACR13,
        R14 = ACR14,
        V2000 = ACR2000,
        V2004 = ACR2004
        };
    }
