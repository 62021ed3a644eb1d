namespace DWG
    {
    // Версия формата файла
    public enum DWGVersion
        {
        /// <summary>
        /// Versions are compared with &lt; and &gt;=, so members must stay in release order. The
        /// aliases below reuse existing values.
        /// </summary>
        ACR9,
        ACR10,
        ACR12,
        ACR13,
        ACR14,
        ACR2000,
        ACR2004,
        // имена, под которыми версии читает код: в объектах DWG R12 - формат R13/R14,
        // R13 - формат 2000, R14 - формат 2004; в DWG12Reader AC1002 - формат R11/R12
        AC1002 = ACR14,
        R12 = ACR14,
        R13 = ACR2000,
        R14 = ACR2004,
        V2000 = ACR2000,
        V2004 = ACR2004
        };
    }
