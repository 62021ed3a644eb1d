namespace HPGL2
    {
    };
