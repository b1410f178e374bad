/*
 * Lists the store names accepted as the first command-line argument.
 */
namespace Computer_Certificate_Store_Management
{
    public enum CertStore
    {
        My,
        Root,
        Ca
    }
}
