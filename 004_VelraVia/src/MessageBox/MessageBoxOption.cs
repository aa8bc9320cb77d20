namespace VelraVia.MessageBox
{
    /// <summary>
    /// Only three options; there is no Cancel-with-Yes/No choice here.
    /// </summary>
    public enum MessageBoxOption
    {
        OK,
        OKCancel,
        YesNo
    }
}
