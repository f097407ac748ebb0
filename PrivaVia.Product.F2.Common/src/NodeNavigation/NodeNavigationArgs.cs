using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.NodeNavigation
{
    /// <summary>
    /// A navigation URL split into its path segments and query pairs, with the window it opens in.
    /// </summary>
    public class NodeNavigationArgs
    {
        public string[] Paths { get; }
        public KeyValuePair<string, string>[] Vars { get; }
        public object Window { get; }

        public NodeNavigationArgs(string[] paths, KeyValuePair<string, string>[] vars, object window)
        {
            Paths = paths;
            Vars = vars;
            Window = window;
        }
    }
}
