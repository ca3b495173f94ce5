// Stand-in for XNA 4.0 Microsoft.Xna.Framework.Storage: the code only imports the namespace.
namespace Microsoft.Xna.Framework.Storage
{
    internal static class StorageNamespace { }
}
