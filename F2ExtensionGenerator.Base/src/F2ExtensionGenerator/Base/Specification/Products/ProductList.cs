/*
 * A named list of Product with no members of its own.
 */
using System.Collections.Generic;

namespace F2ExtensionGenerator.Base.Specification.Products
{
    public class ProductList : List<Product>
    {
    }
}
