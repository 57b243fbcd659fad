/*
 * Pairs a certificate's display name with its thumbprint.
 */
namespace Telmevio.Docuware
{
    public class ClientCert
    {
        public ClientCert(string displayname, string thumbprint)
        {
            this.Displayname = displayname;
            this.Thumbprint = thumbprint;
        }

        public string Displayname { get; }
        public string Thumbprint { get; }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Falls back to the thumbprint when there is no display name, and to an empty string
            // when both are null.
            return this.Displayname ?? this.Thumbprint ?? string.Empty;
        }
    }
}
