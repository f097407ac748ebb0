using PrivaVia.Log;
using PrivaVia.Utility;

namespace PrivaVia.FileHandling
{
}
