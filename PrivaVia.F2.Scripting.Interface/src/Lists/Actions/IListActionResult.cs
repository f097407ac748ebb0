namespace PrivaVia.F2.Scripting.Interface.Lists.Actions
{
    /// <summary>
    /// A change that a script made to a list: an append, delete or update result.
    /// </summary>
    public interface IListActionResult
    {
    }
}
