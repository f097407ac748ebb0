/*
 * Holds a task link text given in exactly one of three forms: an Expr element, inner text, or a
 * Text element. Check reports a missing form and each conflicting pair. It then checks Text for
 * localization and checks the expression as a string.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout;

public class TaskLinkTextDefinition
{
    [XmlElement("Expr")]
    public string? Expr { get; set; }
    [XmlText]
    public string? InnerText { get; set; }
    [XmlElement("Text")]
    public string? Text { get; set; }
    
    /// <summary>
    /// Expr wins over inner text whenever it is non-null, so an empty Expr hides the inner text;
    /// Text is never returned here.
    /// </summary>
    public string? GetExpression() => Expr ?? InnerText;
    
    public void Check(CheckLayoutArgs args, string whereIsThis)
    {
        // Each conflicting pair adds its own error, so setting all three forms yields three
        // errors.
        if (string.IsNullOrEmpty(Expr) && string.IsNullOrEmpty(InnerText) && string.IsNullOrEmpty(Text))
            args.Errors.Add(whereIsThis + " (" + args.ContextDescription + ") needs either the element 'Expr', element 'Text' or inner text.");
        if (!string.IsNullOrEmpty(Expr) && !string.IsNullOrEmpty(InnerText))
            args.Errors.Add(whereIsThis + " (" + args.ContextDescription + ") has both inner text and the element 'Expr'.");
        if (!string.IsNullOrEmpty(Expr) && !string.IsNullOrEmpty(Text))
            args.Errors.Add(whereIsThis + " (" + args.ContextDescription + ") has both the element 'Text' and the element 'Expr'.");
        if (!string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(InnerText))
            args.Errors.Add(whereIsThis + " (" + args.ContextDescription + ") has both inner text and the element 'Text'.");
        
        if (!string.IsNullOrEmpty(Text))
            args.CheckLocalization(Text, whereIsThis + ".Text (" + args.ContextDescription + ")");
        if (!string.IsNullOrEmpty(GetExpression()))
            args.CheckVar(new CheckVarArgs(GetExpression(), false, "string", whereIsThis + " (" + args.ContextDescription + ")", args.RecordScopes, args.Errors));
    }
}
