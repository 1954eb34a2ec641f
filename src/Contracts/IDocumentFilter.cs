/*
 * Contract that answers whether a given Egais document type string is supported.
 */
namespace Calnorel.AlcoAgent.Proxy.Contracts
{
    public interface IDocumentFilter
    {
        bool IsSupported(string egaisDocumentType);
    }
}
