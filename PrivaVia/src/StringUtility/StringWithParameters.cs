/*
 * Holds a piece of text together with the array of strings passed alongside it.
 */
namespace PrivaVia.StringUtility;

public class StringWithParameters
{
    public StringWithParameters(string text, params string[] parameters)
    {
        Text = text;
        Parameters = parameters;
    }
    public string Text { get; set; }
    public string[] Parameters { get; set; }
}
