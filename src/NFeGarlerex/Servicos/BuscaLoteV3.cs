/*
 * Asks the NFe_Util_2G library for the result of a submitted lot by receipt number and, when the
 * returned protocol has status 100, checks that it matches the local XML file. BuscarLoteV3 trims
 * every string input, validates them, resolves a certificate name if none was given and calls the
 * library. It then compares digest values between the reply and the file. The reply text is the
 * return value, and an empty string marks an early stop: cStat is -99 for bad parameters, -98 for
 * a digest mismatch, or the certificate lookup's own code.
 */
using NFe_Util_2G;

namespace NFeGarlerex.Servicos
{
    internal class BuscaLoteV3
    {
        internal string BuscarLoteV3(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, out string msgDados,
            out int cStat, out string msgResultado,
            string nroRecibo, out string cMsg, out string xMsg, string proxy, string usuario, string senha,string arquivoXMLPathOrigem)
        {
            msgDados = "";
            cStat = 0;
            msgResultado = "";
            cMsg = "";
            xMsg = "";

            //apenas ajusta a string removendo os espaços os caracteres inválidos para um path completo de arquivo válido
            siglaWS = siglaWS.Trim();
            nomeCertificado = nomeCertificado.Trim();
            versao = versao.Trim();
            nroRecibo = nroRecibo.Trim();
            proxy = proxy.Trim();
            usuario = usuario.Trim();
            senha = senha.Trim();
            arquivoXMLPathOrigem = arquivoXMLPathOrigem.Trim();


           
            //VALIDANDO PARAMETROS OBRIGATÓRIOS //
            if (!ValidarBuscarLoteV3(ref msgResultado, versao, tipoAmbiente, nroRecibo, arquivoXMLPathOrigem))
            {
                // -99 sets a parameter error apart from codes returned by the library.
                cStat = -99;
                return "";
            }
                


            Util util = new Util();
            //preenchendo os parametros opcionais com ref, quando chamado a partir da internet (PHP, .NET, etc.) 
            if (string.IsNullOrEmpty(nomeCertificado))
            {
                cStat = util.PegaNomeCertificado(ref nomeCertificado, ref msgResultado);
                // Here the lookup code is kept in cStat, so the caller can see why the certificate
                // step stopped.
                if (cStat > 5402)
                    return "";
            }
                
            string msgRetWSTxt =
                util.BuscaLoteV3(siglaWS, tipoAmbiente, nomeCertificado, versao, ref msgDados, ref cStat,
                    ref msgResultado,
                    nroRecibo, ref cMsg, ref xMsg, proxy, usuario, senha);
          
            //verificando a assinatura do webservice e do XML enviado primeiro
            string retCStatProtocolo = Ferramentas.ManipulaXML.BuscaConteudoTag(msgRetWSTxt, "cStat", "infProt");

            // Only a protocol cStat of "100" inside infProt triggers the comparison; any other
            // status returns the reply unchecked.
            if (retCStatProtocolo == "100" && !string.IsNullOrEmpty(msgRetWSTxt))
            {

                // The source file is read again at this point, which is why ValidarBuscarLoteV3
                // insists that it exists.
                if (!VerificaAssinaturaXML(msgRetWSTxt, "digVal", "infProt", System.IO.File.ReadAllText(arquivoXMLPathOrigem), "DigestValue", "Reference", ref msgResultado, ref cStat))
                    return "";
            }

            return msgRetWSTxt;
        }

        private bool ValidarBuscarLoteV3(ref string msgResultado, string versao, int tipoAmbiente,
            string nroRecibo, string arquivoXMLPathOrigem)
        {

            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeBuscar: obrigatório informar a versão.";
                return false;
            }

            if (tipoAmbiente < 1 || tipoAmbiente > 2)
            {
                msgResultado = "NFeBuscar: o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }

            if (string.IsNullOrEmpty(nroRecibo))
            {
                msgResultado = "NFeBuscar: obrigatório informar o número do recibo do GNRE.";
                return false;
            }

            // The file is required up front even though it is only read when the reply carries
            // status 100.
            if (!System.IO.File.Exists(arquivoXMLPathOrigem))
            {
                msgResultado = "NFeBuscar: o arquivo XML '" + arquivoXMLPathOrigem + "' informado não foi localizado. Verifique se o caminho é válido!";
                return false;
            }



            return true;

        }

        private bool VerificaAssinaturaXML(string XMLProtocolo, string tagXMLProtocolo, string tagPaiProtocolo,
            string XML, string tagXML, string tagPaiXML, ref string msgResultado, ref int cStat)
        {
            // Compares the digVal inside infProt of the reply with the DigestValue inside
            // Reference of the sent XML as plain strings; any difference rejects the reply with
            // cStat -98.
            string valorDigestValue = Ferramentas.ManipulaXML.BuscaConteudoTag(XMLProtocolo, tagXMLProtocolo, tagPaiProtocolo);
             string valorDigestValueXML = Ferramentas.ManipulaXML.BuscaConteudoTag(XML, tagXML, tagPaiXML);

            if (valorDigestValue != valorDigestValueXML)
            {
                cStat = -98;
                msgResultado = "NFeBuscar: XML's diferentes! O XML enviado para busca da autorização é diferente do XML autorizado na SEFAZ.";
                return false;
            }

            return true;
        }
    }
}
