using HPGL2;

// ##########################################################
namespace HPGL2
    {
    //****************** Events ********************************
    // #######################
    public delegate void RotateEventHandler(object Sender);
    };
