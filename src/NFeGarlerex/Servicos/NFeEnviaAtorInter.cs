/*
 * Sends an interested-party event for an NF-e, taking all inputs and returning all outputs through
 * a single XML parameter string. NFeEnviarAtorInter parses that string into the tParams struct and
 * normalises both CNPJ/CPF fields. It then validates the fields, resolves a certificate name if
 * none was given, checks the licence, calls Util.EnviaAtorInter and, when cStat is 135, writes the
 * returned protocol XML to disk. Each exit after parsing serialises the struct back into the same
 * ref string, so the caller reads cStat, MsgResultado and NroProtocolo from the elements it sent
 * in.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using NFe_Util_2G;
using NFeGarlerex.Ferramentas;

namespace NFeGarlerex.Servicos
{
    /// <summary>
    /// Classe que implementa o serviço de Ator Interessado
    /// </summary>
    class NFeEnviaAtorInter
    {

        /// <summary>
        /// Enviar Ator Interessado
        /// </summary>
        /// <param name="XmlvParams">XML de parâmetros no formato de string</param>
        /// <returns>Retorna True se o resultado do processamento for Ok</returns>
        internal bool NFeEnviarAtorInter(ref string XmlvParams)
        {
            // LoadXml throws on malformed input, so a bad string ends in an exception rather than
            // a false return with a message. Elements missing from the input leave their field at
            // the default: null for strings, 0 for ints.
            tParams _params = TransformarStringXmlToStruct(XmlvParams);

            // Normalising before validation means the emptiness checks, the licence check and the
            // XML written back to XmlvParams all use the treated values.
            _params.CNPJCPFAutor = TrataDados.TratarCNPJCPF(_params.CNPJCPFAutor);
            _params.CNPJCPFAutorizado = TrataDados.TratarCNPJCPF(_params.CNPJCPFAutorizado);

            // On a validation, certificate or licence failure XmlvParams is rewritten and false returned.
            if (!ValidarEnviarAtorInter("NFeEnviarAtorInter:", ref _params.msgResultado, _params.versao, _params.tipoAmbiente, _params.CNPJCPFAutor, _params.chaveNFe, _params.CNPJCPFAutorizado, _params.tpAutor, _params.tpAutorizacao))
            {
                // Only msgResultado carries the failure reason here; cStat keeps whatever value
                // the input XML supplied.
                XmlvParams = ConverteToXML(_params);
                return false;
            }

            Util util = new Util();

            // A certificate is looked up only when no name was supplied. The name is passed by
            // ref, so any value set there is echoed back in the NomeCertificado element.
            if (string.IsNullOrEmpty(_params.nomeCertificado))
            {
                // Any return code above 5402 counts as a failure to obtain the certificate; codes
                // of 5402 and below let the call continue.
                if (util.PegaNomeCertificado(ref _params.nomeCertificado, ref _params.msgResultado) > 5402)
                {
                    XmlvParams = ConverteToXML(_params);
                    return false;
                }
            }

            #region Valida Licença de Uso
            // Both msgResultado and cStat are outputs here, so earlier text is replaced and cStat
            // holds the licence outcome, which EnviaAtorInter then receives by ref.
            if (!ValidaLicenca.ValidarLicenca(_params.licenca, _params.tipoAmbiente, ValidaLicenca.Produto.NFeLibrary, out _params.msgResultado, out _params.cStat, true, _params.CNPJCPFAutor))
            {
                _params.msgResultado = "NFeEnviarAtorInter: " + _params.msgResultado;
                XmlvParams = ConverteToXML(_params);
                return false;
            }
            #endregion

            // msgDados, msgRetWS, cStat, msgResultado, nroProtocolo and dhProtocolo are passed by
            // ref, so whatever they hold after the call is what gets serialised. The web service's
            // XML reply is kept in retXMLProtocoloAutorizado.
            _params.retXMLProtocoloAutorizado = util.EnviaAtorInter(_params.siglaWS, _params.tipoAmbiente, _params.nomeCertificado, _params.versao, ref _params.msgDados, ref _params.msgRetWS, ref _params.cStat,
                                                                        ref _params.msgResultado, _params.chaveNFe, _params.CNPJCPFAutor, _params.dhEvento, _params.orgaoAutor, _params.tpAutor, _params.verAplic,
                                                                        _params.CNPJCPFAutorizado, _params.tpAutorizacao, _params.nroSeqEvento, ref _params.nroProtocolo, ref _params.dhProtocolo, _params.proxy,
                                                                        _params.usuario, _params.senha, _params.licenca);

            // Only status 135 triggers a file write; for any other status cStatGravaArq and
            // msgRetResultGravaArq keep the values read from the input XML.
            if (_params.cStat == 135)
            {
                if (!ManipulaArquivo.gravarArquivo(out _params.msgRetResultGravaArq, _params.retXMLProtocoloAutorizado, _params.pathArquivoXML))
                    _params.cStatGravaArq = -1;
                else _params.cStatGravaArq = 1;
            }

            // true comes back whenever the web service call was reached, whatever its status, so
            // callers must read cStat from the returned XML to learn the outcome.
            XmlvParams = ConverteToXML(_params);
            return true;
        }

        /// <summary>
        /// Validar Campos Enviar Ator Interessado
        /// </summary>
        /// <param name="NOME_FUNCAO">Nome da Função</param>
        /// <param name="msgResultado">Mensagem resultado</param>
        /// <param name="versao">Versão</param>
        /// <param name="tipoAmbiente">Tipo do Ambiente</param>
        /// <param name="CNPJCPFAutor">CNPJ CPF do Autor</param>
        /// <param name="chaveNFe">Chave da NF-e</param>
        /// <param name="CNPJCPFAutorizado">CNPJ CPF Autorizado</param>
        /// <param name="tpAutor">Tipo do Autor</param>
        /// <param name="tpAutorizacao">Tipo de Autorizacao</param>
        /// <returns>Retorna True se as validações não retornar erros</returns>
        private bool ValidarEnviarAtorInter(string NOME_FUNCAO, ref string msgResultado, string versao, int tipoAmbiente,
            string CNPJCPFAutor, string chaveNFe, string CNPJCPFAutorizado, int tpAutor, int tpAutorizacao)
        {
            // Checks run in a fixed order and stop at the first failure, so one message is
            // reported per call; an empty version together with a bad environment reports only the
            // version.
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " obrigatório informar a versão.";
                return false;
            }

            if (string.IsNullOrEmpty(chaveNFe))
            {
                msgResultado = NOME_FUNCAO + " obrigatório informar a chave da NF-e.";
                return false;
            }

            // Only 1 or 2 pass. A missing or non-numeric TipoAmbiente parses as 0 and therefore
            // fails here.
            if ((tipoAmbiente < 1) || tipoAmbiente > 2)
            {
                msgResultado = NOME_FUNCAO + " o tipo de ambiente informado não é válido! Os valores possíveis são: 1-Produção ou 2-Homologação.";
                return false;
            }

            // Only emptiness of the normalised value is tested; length and check digits are not
            // verified.
            if (string.IsNullOrEmpty(CNPJCPFAutor))
            {
                msgResultado = NOME_FUNCAO + " CNPJ/CPF do autor informado não é válido.";
                return false;
            }

            if (string.IsNullOrEmpty(CNPJCPFAutorizado))
            {
                msgResultado = NOME_FUNCAO + " CNPJ/CPF do autorizado informado não é válido.";
                return false;
            }

            // Values 1 to 3 pass this check.
            if ((tpAutor < 1) || tpAutor > 3)
            {
                msgResultado = NOME_FUNCAO + " Tipo de autor informado não é válido. As opções são: 1-Geração do Evento pelo Emitente, 2-Geração do Evento pelo Destinatário ou 3-Geração do Evento pelo Transportador Contratado.";
                return false;
            }

            // Only 0 or 1 pass. A missing or non-numeric TpAutorizacao parses as 0 and so is
            // accepted as "does not allow".
            if ((tpAutorizacao < 0) || tpAutorizacao > 1)
            {
                msgResultado = NOME_FUNCAO + " Tipo de autorização informado não é válido. As opções são: 0–Não permite ou 1–Permite o transportador autorizado pelo emitente ou destinatário autorizar outros transportadores para ter acesso ao download da NF-e.";
                return false;
            }

            return true;
        }

        /*Parâmetros do serviço Ator Interessado*/
        private struct tParams
        {
            /// <summary>
            /// Every field maps to an element of the same name in TransformarStringXmlToStruct and
            /// ConverteToXML. A new field needs a case in both to survive the round trip.
            /// </summary>
            public string siglaWS;
            public int tipoAmbiente;
            public string nomeCertificado;
            public string versao;
            public string msgDados;
            public string msgRetWS;
            /// <summary>
            /// Returns the licence or web service status to the caller; 135 is the value that
            /// triggers saving the protocol XML.
            /// </summary>
            public int cStat;
            public string msgResultado;
            public string chaveNFe;
            public string CNPJCPFAutor;
            public string dhEvento;
            public string orgaoAutor;
            public int tpAutor;
            public string verAplic;
            public string CNPJCPFAutorizado;
            public int tpAutorizacao;
            public int nroSeqEvento;
            /// <summary>
            /// Filled through ref by EnviaAtorInter, together with dhProtocolo.
            /// </summary>
            public string nroProtocolo;
            public string dhProtocolo;
            public string proxy;
            public string usuario;
            public string senha;
            public string licenca;
            public string retXMLProtocoloAutorizado;
            /// <summary>
            /// Set to 1 when the protocol XML was written and -1 when writing failed; otherwise it
            /// echoes the input value.
            /// </summary>
            public int cStatGravaArq;
            public string msgRetResultGravaArq;
            /// <summary>
            /// Destination file for the protocol XML; it is used only when cStat is 135 and the
            /// validator does not check it.
            /// </summary>
            public string pathArquivoXML;
        }

        /*Trasforma de String XML para Struct tParams*/
        private tParams TransformarStringXmlToStruct(string paramsXml)
        {
            string Celemento;
            string Cconteudo;
            int tmpInt;
            tParams tDados = new tParams();

            XmlDocument doc = new XmlDocument();
            // With whitespace preserved, whitespace between elements becomes child nodes of the
            // root that the loop visits. Their name, "#whitespace", matches no case, so they are
            // skipped, as comment nodes are.
            doc.PreserveWhitespace = true;
            doc.LoadXml(paramsXml);

            // The root element is read whether or not an XML declaration or whitespace comes
            // before it.
            XmlNode rootNode = doc.DocumentElement;
            for (int I = 0; I < rootNode.ChildNodes.Count; I++)
            {
                Celemento = rootNode.ChildNodes[I].Name;
                // InnerText joins all descendant text, and trimming drops surrounding spaces, so "
                // 2 " becomes "2" before parsing.
                Cconteudo = rootNode.ChildNodes[I].InnerText.Trim();

                // Element names must match exactly, including case. Unknown names are ignored, and
                // a repeated element overwrites the earlier value, so the last one wins.
                switch (Celemento)
                {
                    case "SiglaWS": tDados.siglaWS = Cconteudo; break;
                    // When TryParse fails the field keeps its previous value; for example "abc"
                    // leaves 0.
                    case "TipoAmbiente": if (int.TryParse(Cconteudo, out tmpInt)) tDados.tipoAmbiente = tmpInt; break;
                    case "NomeCertificado": tDados.nomeCertificado = Cconteudo; break;
                    case "Versao": tDados.versao = Cconteudo; break;
                    case "MsgDados": tDados.msgDados = Cconteudo; break;
                    case "MsgRetWS": tDados.msgRetWS = Cconteudo; break;
                    case "cStat": if (int.TryParse(Cconteudo, out tmpInt)) tDados.cStat = tmpInt; break;
                    case "MsgResultado": tDados.msgResultado = Cconteudo; break;
                    case "ChaveNFe": tDados.chaveNFe = Cconteudo; break;
                    case "CNPJCPFAutor": tDados.CNPJCPFAutor = Cconteudo; break;
                    case "DhEvento": tDados.dhEvento = Cconteudo; break;
                    case "OrgaoAutor": tDados.orgaoAutor = Cconteudo; break;
                    case "TpAutor": if (int.TryParse(Cconteudo, out tmpInt)) tDados.tpAutor = tmpInt; break;
                    case "VerAplic": tDados.verAplic = Cconteudo; break;
                    case "CNPJCPFAutorizado": tDados.CNPJCPFAutorizado = Cconteudo; break;
                    case "TpAutorizacao": if (int.TryParse(Cconteudo, out tmpInt)) tDados.tpAutorizacao = tmpInt; break;
                    case "NroSeqEvento": if (int.TryParse(Cconteudo, out tmpInt)) tDados.nroSeqEvento = tmpInt; break;
                    case "NroProtocolo": tDados.nroProtocolo = Cconteudo; break;
                    case "DhProtocolo": tDados.dhProtocolo = Cconteudo; break;
                    case "Proxy": tDados.proxy = Cconteudo; break;
                    case "Usuario": tDados.usuario = Cconteudo; break;
                    case "Senha": tDados.senha = Cconteudo; break;
                    case "Licenca": tDados.licenca = Cconteudo; break;
                    // ConverteToXML stores this value as escaped text, so reading InnerText back
                    // restores the original XML string unchanged.
                    case "RetXMLProtocoloAutorizado": tDados.retXMLProtocoloAutorizado = Cconteudo; break;
                    case "cStatGravaArq": if (int.TryParse(Cconteudo, out tmpInt)) tDados.cStatGravaArq = tmpInt; break;
                    case "MsgRetResultGravaArq": tDados.msgRetResultGravaArq = Cconteudo; break;
                    case "PathArquivoXML": tDados.pathArquivoXML = Cconteudo; break;
                }
            }
            return tDados;
        }

        /*Converte para XML os dados do Struct tParams*/
        private string ConverteToXML(tParams vParams)
        {
            // A null string field becomes an empty element, and ints are written as decimal text.
            // String content containing markup is escaped rather than nested, and no XML
            // declaration is added.
            return new XDocument(
                                new XElement("Param",
                                            new XElement("SiglaWS", vParams.siglaWS),
                                            new XElement("TipoAmbiente", vParams.tipoAmbiente),
                                            new XElement("NomeCertificado", vParams.nomeCertificado),
                                            new XElement("Versao", vParams.versao),
                                            new XElement("MsgDados", vParams.msgDados),
                                            new XElement("MsgRetWS", vParams.msgRetWS),
                                            new XElement("cStat", vParams.cStat),
                                            new XElement("MsgResultado", vParams.msgResultado),
                                            new XElement("ChaveNFe", vParams.chaveNFe),
                                            new XElement("CNPJCPFAutor", vParams.CNPJCPFAutor),
                                            new XElement("DhEvento", vParams.dhEvento),
                                            new XElement("OrgaoAutor", vParams.orgaoAutor),
                                            new XElement("TpAutor", vParams.tpAutor),
                                            new XElement("VerAplic", vParams.verAplic),
                                            new XElement("CNPJCPFAutorizado", vParams.CNPJCPFAutorizado),
                                            new XElement("TpAutorizacao", vParams.tpAutorizacao),
                                            new XElement("NroSeqEvento", vParams.nroSeqEvento),
                                            new XElement("NroProtocolo", vParams.nroProtocolo),
                                            new XElement("DhProtocolo", vParams.dhProtocolo),
                                            new XElement("Proxy", vParams.proxy),
                                            new XElement("Usuario", vParams.usuario),
                                            new XElement("Senha", vParams.senha),
                                            new XElement("Licenca", vParams.licenca),
                                            new XElement("RetXMLProtocoloAutorizado", vParams.retXMLProtocoloAutorizado),
                                            new XElement("cStatGravaArq", vParams.cStatGravaArq),
                                            new XElement("MsgRetResultGravaArq", vParams.msgRetResultGravaArq),
                                            new XElement("PathArquivoXML", vParams.pathArquivoXML))).ToString();
        }
    }
}
