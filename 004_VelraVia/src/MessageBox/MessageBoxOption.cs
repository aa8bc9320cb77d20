/*
 * The aliases share values, so Ok, Okay and OK all compare equal.
 */
namespace VelraVia.MessageBox
{
    public enum MessageBoxOption
    {
        OK,
        OKCancel,
        YesNo,
        Ok = OK,
        Okay = OK,
        OkCancel = OKCancel,
        OkayCancel = OKCancel,
        Yes_No = YesNo
    }
}
