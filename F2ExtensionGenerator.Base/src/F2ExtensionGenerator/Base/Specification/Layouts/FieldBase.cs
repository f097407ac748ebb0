using System.Collections.Generic;
using System.Linq;

namespace F2ExtensionGenerator.Base.Specification.Layouts
{
    /// <summary>
    /// A field bound to a property of the model; NamePrefix is the path of the object that holds
    /// it ("Model" for top-level properties).
    /// </summary>
    public abstract class FieldBase : InnerContent
    {
        public string NamePrefix { get; private set; }
        public string Name { get; set; }

        protected FieldBase(string namePrefix)
        {
            NamePrefix = namePrefix;
        }

        /// <summary>
        /// The path of the bound value, e.g. "Model.Name"; a field without prefix binds through its
        /// record type path.
        /// </summary>
        public string Path => NamePrefix == null ? RecordTypePath + "." + Name : NamePrefix == "" ? Name : NamePrefix + "." + Name;

        public string RecordTypePath { get; set; }

        protected abstract Dictionary<string, string> BuildFieldConstructorDict(int indent, Layout layout, Extension ext);

        /// <summary>
        /// An object initializer of the given layout class, one member per line.
        /// </summary>
        protected string BuildFieldConstructor(string className, int indent, Layout layout, Extension ext)
        {
            var members = BuildFieldConstructorDict(indent, layout, ext)
                .Select(kv => BuildIndent(indent) + "  " + kv.Key + " = " + kv.Value);
            return "new " + className + "\r\n" + BuildIndent(indent) + "{\r\n" + string.Join(",\r\n", members) + "\r\n" + BuildIndent(indent) + "}";
        }

        public override object GetFirstElement<TType>()
        {
            return typeof(TType) == this.GetType() ? this : null;
        }

        public override IEnumerable<TType> GetNextElement<TType>()
        {
            if (typeof(TType) == this.GetType())
                yield return this as TType;
        }

        public override IEnumerable<TType> GetNextElementWithInheritance<TType>()
        {
            if (this is TType)
                yield return this as TType;
        }
    }
}
