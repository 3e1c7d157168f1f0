/*
 * Queries product data for a GTIN directly on the SVRS SOAP service. After trimming, validation
 * (true means rejected) and a licence check, it loads the named certificate from the X509 store
 * and builds a consGTIN request. It then sets an optional default proxy and TLS 1.2 and calls the
 * service over a transport secured with the client certificate. cStat and xMotivo are read from
 * the reply, and the product fields are filled only when cStat is 9490. Any exception in the block
 * ends with cStat -99 and false.
 */
using System;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.ServiceModel;
using NFeGarlerex.Ferramentas;
using br.gov.rs.svrs.dfe.servico;

namespace NFeGarlerex.Servicos
{
    class ConsultaGTIN
    {
        internal bool ConsultarGTIN(string nomeCertificado, string versao, string GTIN, out string msgDados, out string msgRetDadosWs, out int cStat, out string msgRetLiteral, out string dhResp, out string xProduto, out string NCM, out string CEST, out string CEST2, out string CEST3, string proxy, string usuarioProxy, string pwProxy, string cdLicenca)
        {
            msgDados = "";
            msgRetDadosWs = "";
            cStat = 0;
            msgRetLiteral = "";
            dhResp = "";
            xProduto = "";
            NCM = "";
            CEST = "";
            CEST2 = "";
            CEST3 = "";

            try
            {
                //Aplica configurações
                nomeCertificado = nomeCertificado.Trim();
                // Trimming runs inside the try, so a null in any of these arguments produces the
                // connection-failure message and -99 instead of a validation message.
                versao = versao.Trim();
                GTIN = GTIN.Trim();

                //Valida campos da função
                if (this.ValidarConsultarGTIN(ref msgRetLiteral, versao, GTIN))
                {
                    return false;
                }

                //Valida licença
                if (!ValidaLicenca.ValidarLicenca(cdLicenca, 1, ValidaLicenca.Produto.NFeLibrary, out msgRetLiteral, out cStat, false, ""))
                {
                    // The licence is checked for environment 1 with no CNPJ, and on failure its
                    // own message and code are returned unchanged.
                    return false;
                }

                //Busca o certificado
                X509Certificate2 certificado = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgRetLiteral, out cStat, nomeCertificado);
                // On a null certificate, cStat keeps the code set by the store lookup, and only
                // the message gets the function prefix.
                if (certificado == null)
                {
                    msgRetLiteral = "NFeConsultarGTIN: " + msgRetLiteral;
                    return false;
                }

                //Gera XML da consulta
                XmlDocument xmlConsulta = new XmlDocument();

                // versao and GTIN are placed into the text unescaped. GTIN is only length-checked,
                // so a character such as '<' makes LoadXml throw and ends in the -99 path.
                xmlConsulta.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?> 
                            <consGTIN versao=""" + versao + @""" xmlns=""http://www.portalfiscal.inf.br/nfe"">
                                <GTIN>" + GTIN + @"</GTIN>
                            </consGTIN>");
                msgDados = xmlConsulta.OuterXml;

                //Seta proxy
                if (!string.IsNullOrEmpty(proxy))
                {
                    // This replaces the process-wide default proxy, so it stays in effect for
                    // later requests in the process, including calls made with no proxy argument.
                    WebRequest.DefaultWebProxy = new WebProxy(proxy, true)
                    {
                        Credentials = new NetworkCredential(usuarioProxy, pwProxy)
                    };
                }

                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                //Seta parametros de acesso ao WebService
                BasicHttpBinding wsBindingSecurity = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                wsBindingSecurity.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                // Replies larger than 2,000,000 bytes are rejected by the binding and end in the
                // -99 path.
                wsBindingSecurity.MaxReceivedMessageSize = 2000000;
                EndpointAddress endPoint = new EndpointAddress("https://dfe-servico.svrs.rs.gov.br/ws/ccgConsGTIN/ccgConsGTIN.asmx");

                ccgConsGTINSoapClient clienteSoap = new ccgConsGTINSoapClient(wsBindingSecurity, endPoint);
                // The certificate is presented during the TLS handshake, as the transport security
                // mode requires.
                clienteSoap.ClientCredentials.ClientCertificate.Certificate = certificado;

                var resposta = clienteSoap.ccgConsGTINAsync(xmlConsulta.DocumentElement);

                // InnerXml leaves out the nfeResultMsg wrapper, while the document parsed below is
                // built from OuterXml, which includes it.
                msgRetDadosWs = resposta.Result.Body.nfeResultMsg.InnerXml;

                XmlDocument xmlResposta = new XmlDocument();
                xmlResposta.LoadXml(resposta.Result.Body.nfeResultMsg.OuterXml);
                XmlNodeList elemLista = xmlResposta.GetElementsByTagName("cStat");
                // The first cStat element anywhere in the reply is used. A missing element or
                // non-numeric text throws and ends in -99.
                cStat = int.Parse(elemLista[0].InnerText);

                elemLista = xmlResposta.GetElementsByTagName("xMotivo");
                msgRetLiteral = elemLista[0].InnerText;

                //retorno com sucesso
                //  solicitação processada
                if (cStat == 9490)
                {
                    elemLista = xmlResposta.GetElementsByTagName("dhResp");
                    dhResp = elemLista[0].InnerText;

                    elemLista = xmlResposta.GetElementsByTagName("xProd");
                    xProduto = elemLista[0].InnerText;

                    elemLista = xmlResposta.GetElementsByTagName("NCM");
                    NCM = elemLista[0].InnerText;

                    elemLista = xmlResposta.GetElementsByTagName("CEST");
                    // Up to three CEST elements are taken in document order; any beyond the third
                    // are ignored.
                    int i = 0;
                    foreach (XmlNode elem in elemLista)
                    {
                        //No layout só tem a informação de um grupo de CEST mas aqui está retornando até 3
                        if (i == 0) CEST = elem.InnerText;
                        if (i == 1) CEST2 = elem.InnerText;
                        if (i == 2) CEST3 = elem.InnerText;
                        i++;
                    }
                    return true;
                }

                // Statuses other than 9490 also return true, with xMotivo in msgRetLiteral and
                // empty product fields, so the caller must check cStat.
                return true;
            }
            catch (Exception)
            {
                // The same message is used for every exception, whether it came from the network,
                // the certificate or the reply parsing.
                msgRetLiteral = "NFeConsultarGTIN: NFeConsultaGTIN: Não foi possível acessar o servidor da SEFAZ. Possiveis causas são:\n- Problema na conexão com a internet.\n- Serviço indisponível no momneto.";
                cStat = -99;
                return false;
            }
        }

        private bool ValidarConsultarGTIN(ref string msgResultado, string versao, string GTIN)
        {

            if (String.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeConsultarGTIN: parâmetro 'versão' é obrigatório.";
                return true;
            }

            // Accepted lengths are 8, 12, 13 and 14, so a 10-character code is refused. The
            // characters are not checked to be digits.
            if (GTIN.Length < 12 || GTIN.Length > 14)
            {
                if (GTIN.Length != 8)
                {
                    msgResultado = "NFeConsultarGTIN: o código GTIN está em branco ou não é válido. O código é formado por 8, 12, 13 ou 14 digitos.";
                    return true;
                }
            }

            return false;
        }
    }
}
