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
        ACR2004
        };
    }
