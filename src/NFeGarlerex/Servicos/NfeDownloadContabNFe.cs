/*
 * Declares an empty internal services class with no members.
 */
using NFeGarlerex.Ferramentas;
using NFe_Util_2G;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;

namespace NFeGarlerex.Servicos
{
    class NfeDownloadContabNFe
    {
    }
}
