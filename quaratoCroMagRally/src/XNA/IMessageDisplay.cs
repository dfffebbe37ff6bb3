namespace quarato.XNA
{
    /// <summary>
    /// Service that shows short notices on top of whatever screen is up.
    /// </summary>
    public interface IMessageDisplay
    {
        void ShowMessage(string message, params object[] parameters);
    }
}
