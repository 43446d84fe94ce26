using System.Configuration;

namespace GARVAREN.Soraco
{
    /// <summary>
    /// What the licence library is told about a product. The keys come from the definition where it
    /// includes them, and are empty otherwise; the server's address is the appSettings value
    /// QlmServerUrl.
    /// </summary>
    internal class QlmGarvarenProductInfo
    {
        public IProductDefinition ProductDef { get; }
        public int ProductId { get; }
        public string EncryptKey { get; } = "";
        public string PersistKey { get; } = "";
        public string PublicKey { get; } = "";
        public string RsaPublicKey { get; } = "";
        public string CommunicationEncryptKey { get; } = "";
        public string ServerUrl { get; } = ConfigurationManager.AppSettings["QlmServerUrl"] ?? "";
        public string Features { get; } = "";
        public string AffiliateId { get; } = "";

        public string QlmVersion
        {
            get { return ProductDef.MajorVersion + "." + ProductDef.MinorVersion; }
        }

        public QlmGarvarenProductInfo(IProductDefinition prodDef)
        {
            ProductDef = prodDef;
            IIncludeQlmData qlmData = prodDef as IIncludeQlmData;
            if (qlmData != null)
            {
                ProductId = qlmData.ProductId;
                EncryptKey = qlmData.EncryptKey;
                PersistKey = qlmData.PersistKey;
                PublicKey = qlmData.PublicKey;
                RsaPublicKey = qlmData.RsaPublicKey;
            }
        }

        public override string ToString()
        {
            return ProductDef.ProductName + " (" + ProductId + ") " + QlmVersion;
        }
    }
}
