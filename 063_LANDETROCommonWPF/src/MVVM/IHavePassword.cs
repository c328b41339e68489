namespace LANDETRO.Common.WPF.MVVM
{
    /// <summary>
    /// Implemented by a view with a password box, so its view model can read the password that a
    /// PasswordBox does not offer for binding.
    /// </summary>
    public interface IHavePassword
    {
        string Password { get; }
    }
}
