// Stand-in for the outside library NFe_Util_2G (class Util): certificates, signing and hashing.
// Only the members that src/ calls, with the signatures its callers need.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace NFe_Util_2G
{
    public partial class Util
    {
        // 1 call site(s): src/NFeGarlerex/Servicos/Assina.cs:47
        // 5300 signed; 5301 the XML does not load; 5302 no element named tagAssinar; a certificate
        // code of Certificados (> 5402) when the certificate is not found; 5303 it cannot sign.
        public string Assinar(string lerArquivo, string tagAssinar, string nomeCertificado, ref int cStat, ref string msgResultado)
        {
            X509Certificate2 certificado = Certificados.Resolver(ref nomeCertificado, out cStat, out msgResultado);
            if (certificado == null)
                return "";
            var documento = new XmlDocument { PreserveWhitespace = true };
            try
            {
                documento.LoadXml(lerArquivo);
            }
            catch (XmlException ex)
            {
                cStat = 5301;
                msgResultado = "XML mal formado: " + ex.Message;
                return "";
            }
            try
            {
                if (AssinaturaXml.Assinar(documento, tagAssinar, certificado) == 0)
                {
                    cStat = 5302;
                    msgResultado = "A tag " + tagAssinar + " não foi encontrada no XML.";
                    return "";
                }
            }
            catch (CryptographicException ex)
            {
                cStat = 5303;
                msgResultado = "Não foi possível assinar o XML: " + ex.Message;
                return "";
            }
            cStat = 5300;
            msgResultado = "XML assinado com sucesso.";
            return documento.OuterXml;
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/AssinaNFCE400.cs:53
        public string AssinarNFCe400(string lerArquivo, string NomeCertificado, string idToken, string CSC, string versaoQRCode, string URLConsulta, string urlChave, string indSinc, ref int cStat, ref string msgResultado, ref string lote, ref string urlNFCe)
        {
            throw new NotImplementedException("Certificates, signing and hashing work through the stand-in");
        }

        // 2 call site(s): src/Garlerex/Servicos/NFe/EnviaIENFe.cs:86, src/NFeGarlerex/Servicos/NFeEnviaCENFe.cs:92
        public string calcSha1(string s)
        {
            throw new NotImplementedException("Certificates, signing and hashing work through the stand-in");
        }

        // 2 call site(s): src/Garlerex/Servicos/NFe/EnviaIENFe.cs:77, src/NFeGarlerex/Servicos/NFeEnviaCENFe.cs:79
        public string encodeBase64(string ArqTentativaEntregaHash, ref int cStat, ref string MsgResultado)
        {
            throw new NotImplementedException("Certificates, signing and hashing work through the stand-in");
        }

        // 1 call site(s): src/Garlerex/Servicos/NFe/GeraHashCSRT.cs:52
        public string infRespTec(string CNPJ, string xContato, string email, string fone, string IdCSRT, string CSRT, string chaveNFes)
        {
            throw new NotImplementedException("Certificates, signing and hashing work through the stand-in");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/EnviaPedProrrog.cs:170
        public string itemPedido(string numItem, string qtdeItens)
        {
            throw new NotImplementedException("Certificates, signing and hashing work through the stand-in");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/GeraPdfDANFE.cs:48
        public string LeArquivoANSI(string arquivoXMLPathOrigem, ref int cStat, ref string msgResultado)
        {
            throw new NotImplementedException("Certificates, signing and hashing work through the stand-in");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/PegaDadosCertificado.cs:26
        public int PegaDadosCertificado(ref string nomeCertificado, ref string msgResultado, ref string Titular, ref string CNPJ, ref string numSerie, ref string nomeEmissor, ref string iniValidade, ref string fimValidade)
        {
            throw new NotImplementedException("Certificates, signing and hashing work through the stand-in");
        }

        // 28 call site(s): src/Garlerex/Servicos/NFe/EnviaIENFe.cs:67, src/NFeGarlerex/Servicos/Assina.cs:38, src/NFeGarlerex/Servicos/AssinaNFCE400.cs:42, src/NFeGarlerex/Servicos/BuscaGNRE.cs:41, src/NFeGarlerex/Servicos/BuscaLoteV3.cs:48, src/NFeGarlerex/Servicos/CancelaECONFNFe.cs:65, src/NFeGarlerex/Servicos/CancelaEnvioIENFe.cs:46, src/NFeGarlerex/Servicos/CancelaNFeEv.cs:55, src/NFeGarlerex/Servicos/ConsultaCadastro.cs:40, src/NFeGarlerex/Servicos/ConsultaConfigGNRE.cs:37, src/NFeGarlerex/Servicos/ConsultaNFe.cs:38, src/NFeGarlerex/Servicos/ConsultaStatus.cs:37, src/NFeGarlerex/Servicos/CriaProcNFe.cs:58, src/NFeGarlerex/Servicos/EnviaCancPedProrrog.cs:73, src/NFeGarlerex/Servicos/EnviaCCe.cs:44, src/NFeGarlerex/Servicos/EnviaECONFNFe.cs:63, src/NFeGarlerex/Servicos/EnviaEPEC.cs:51, src/NFeGarlerex/Servicos/EnviaGNRE.cs:37, src/NFeGarlerex/Servicos/EnviaManDest.cs:56, src/NFeGarlerex/Servicos/EnviaPedProrrog.cs:76, src/NFeGarlerex/Servicos/InutilizaNroNF.cs:90, src/NFeGarlerex/Servicos/NFeConsultaChNFe.cs:76, src/NFeGarlerex/Servicos/NFeDistribuicaoDFe.cs:93, src/NFeGarlerex/Servicos/NFeEnviaAtorInter.cs:39, src/NFeGarlerex/Servicos/NFeEnviaCancCENFe.cs:43, src/NFeGarlerex/Servicos/NFeEnviaCENFe.cs:69, src/NFeGarlerex/Servicos/PegaNomeCertificado.cs:19, src/NFe_DLL/Dll/NFeDLL.cs:54
        public int PegaNomeCertificado(ref string NomeCertificado, ref string MsgResultado)
        {
            throw new NotImplementedException("Certificates, signing and hashing work through the stand-in");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/ValidaAssinatura.cs:41
        public int ValidaAssinatura(string XML, ref string msgResultado, ref string titular, ref string CNPJ, ref string nroSerie, ref string emissor, ref string inicioValidade, ref string fimValidade)
        {
            throw new NotImplementedException("Certificates, signing and hashing work through the stand-in");
        }
    }
}
