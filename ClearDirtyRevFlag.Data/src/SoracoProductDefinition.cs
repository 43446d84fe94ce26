/*
 * Holds fixed product values as read-only properties over initialized private fields.
 * SoracoLicensing passes this object to the licensing library and copies its name, alias and
 * versions into its ProductDefinition.
 */
using GARVAREN.Soraco;

namespace ClearDirtyRevFlag.Data
{
    class SoracoProductDefinition : IProductDefinitionDecorator, IProductDefinition, IIncludeQlmData
    {
        public int MajorVersion { get { return this.majorVersion; } }

        public int MinorVersion { get { return this.minorVersion; } }

        public string ProductAlias { get { return this.productAlias; } }

        public string ProductName { get { return this.productName; } }

        public int ProductId { get { return this.productId; } }

        public string PublicKey { get { return this.publicKey; } }

        public string RsaPublicKey { get { return this.rsaPublicKey; } }

        public string PersistKey { get { return this.persistKey; } }

        public string EncryptKey { get { return this.encryptKey; } }

        private int majorVersion = 0;
        private int minorVersion = 0;
        /// <summary>
        /// The alias also titles the no-license dialog and is filled into its purchase message.
        /// </summary>
        private string productAlias = "ClearDirtyRevFlag";
        private string productName = "ClearDirtyRevFlag";
        /// <summary>
        /// C# has no octal literals, so 0015 is the integer 15.
        /// </summary>
        private int productId = 0015;
        private string publicKey = "<QLM_PUBLIC_KEY>";
        private string rsaPublicKey = "<RSA_PUBLIC_KEY_XML>";
        private string persistKey = "<QLM_PERSIST_KEY>";
        private string encryptKey = "";
    }
}
