namespace PrivaVia.Utility.StringExtensions
{
    public static class StructExtensions
    {
    }
}
