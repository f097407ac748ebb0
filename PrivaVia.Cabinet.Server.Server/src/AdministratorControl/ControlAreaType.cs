namespace PrivaVia.Cabinet.Server.Server.AdministratorControl
{
    /// <summary>
    /// The control areas under administrator control
    /// </summary>
    public enum ControlAreaType : short
    {
        /// <summary>
        /// Backed by a short, so the values must stay within that range.
        /// </summary>
        AdministratorControlChanges = 0,
        OnBehalfOfControlChanges = 1
    }
}
