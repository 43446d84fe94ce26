namespace GARVAREN.Soraco
{
    /// <summary>
    /// A licensed product's name, alias and version.
    /// </summary>
    public interface IProductDefinition
    {
        string ProductName { get; }
        string ProductAlias { get; }
        int MajorVersion { get; }
        int MinorVersion { get; }
    }

    /// <summary>
    /// A product's own full definition; the licensing overloads that take it are the more specific.
    /// </summary>
    public interface IProductDefinitionDecorator : IProductDefinition
    {
    }

    /// <summary>
    /// The licence library's data that a full product definition carries.
    /// </summary>
    public interface IIncludeQlmData
    {
        int ProductId { get; }
        string PublicKey { get; }
        string RsaPublicKey { get; }
        string PersistKey { get; }
        string EncryptKey { get; }
    }

    public class ProductDefinition : IProductDefinition
    {
        public string ProductName { get; }
        public string ProductAlias { get; }
        public int MajorVersion { get; }
        public int MinorVersion { get; }

        public ProductDefinition(string productName, string productAlias, int majorVersion, int minorVersion)
        {
            ProductName = productName;
            ProductAlias = productAlias;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }
    }
}
