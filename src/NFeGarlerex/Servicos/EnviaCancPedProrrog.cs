/*
 * Sends an NF-e event made from a key, an event type, a cancelled request id and a 15-character
 * protocol, carrying every input and output in one XML string. EnviarCancPedProrrog parses that
 * string into a tParams struct and validates it. It then looks up a certificate name if needed,
 * calls EnviaCancPedProrrog on NFe_Util_2G.Util, and writes the returned XML to ArquivoRetorno
 * when cStat is 135. On each path out, the struct is serialised back into the same ref string, so
 * the caller reads cStat, MsgResultado, StatusGravacao and the rest from elements of the same
 * names.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using NFeGarlerex.Ferramentas;

namespace NFeGarlerex.Servicos
{
    class EnviaCancPedProrrog
    {
        /// <summary>
        /// Field set mirrors the elements written by ConverteToXML and read by
        /// TransformarStringXmlToStruct; adding a field needs both changed.
        /// </summary>
        private struct tParams
        {
            public string SiglaWS;
            public int TipoAmbiente;
            public string NomeCertificado;
            public string Versao;
            public string MsgDados;
            public string MsgRetWS;
            /// <summary>
            /// Read from the input like any other element, so when validation fails the caller gets
            /// back whatever cStat it sent.
            /// </summary>
            public int cStat;
            public string MsgResultado;

            public string ChaveNFe;
            public string TpEvento;
            public string IdPedidoCancelado;
            /// <summary>
            /// Travels in the XML as the element nProtocolo, not nProt.
            /// </summary>
            public string nProt;
            /// <summary>
            /// Must end up 0 or 1; a missing or non-numeric element leaves 0, which passes.
            /// </summary>
            public int TextoAcentuado;
            /// <summary>
            /// Must be 1 to 20; a missing or non-numeric element leaves 0, which fails validation.
            /// </summary>
            public int NroSeq;
            public string DataEvento;

            public string RetNroProtocolo;
            public string RetDhProtocolo;
            public string XMLRetorno;
            public string MsgRetGravacao;
            /// <summary>
            /// Set to -1 after a failed write on a 135 reply; otherwise it keeps the value read
            /// from the input, 0 when absent.
            /// </summary>
            public int StatusGravacao;
            /// <summary>
            /// Required: its directory must exist, and the returned XML is written to this path on
            /// a 135 reply.
            /// </summary>
            public string ArquivoRetorno;

            public string Proxy;
            public string Usuario;
            public string Senha;
            public string Licenca;
        }

        /// <summary>
        /// The same string is both the request and the reply, and it is overwritten on each return
        /// path.
        /// </summary>
        internal bool EnviarCancPedProrrog(ref string XmlvParams)
        {
            // Elements absent from the input leave string fields null; the validator below
            // rejects a null ChaveNFe or nProt with its message.
            tParams vParams = this.TransformarStringXmlToStruct(XmlvParams);

            //Valida parâmetros passados
            if (ValidarEnviarCancPedProrrog(ref vParams.MsgResultado, vParams.SiglaWS, vParams.Versao, vParams.TipoAmbiente
                                           , vParams.ArquivoRetorno, vParams.ChaveNFe, vParams.TpEvento, vParams.NroSeq
                                           , vParams.IdPedidoCancelado, vParams.TextoAcentuado, vParams.nProt))
            {
                // The validation message goes back inside the MsgResultado element, together with
                // every other field as it was parsed.
                XmlvParams = this.ConverteToXML(vParams);
                return false;
            }            

            NFe_Util_2G.Util util = new NFe_Util_2G.Util();

            if (string.IsNullOrEmpty(vParams.NomeCertificado))
            {
                // A code above 5402 is returned as cStat in the reply XML; a lower one is later
                // overwritten by the web call.
                vParams.cStat = util.PegaNomeCertificado(ref vParams.NomeCertificado, ref vParams.MsgResultado);
                if (vParams.cStat > 5402)
                {
                    XmlvParams = this.ConverteToXML(vParams);
                    return false;
                }
            }


            // cStat, MsgDados, MsgRetWS, MsgResultado and the returned protocol number and date
            // are filled through ref fields of the struct, which works because vParams is a local
            // variable.
            vParams.XMLRetorno = util.EnviaCancPedProrrog(vParams.SiglaWS, vParams.TipoAmbiente, vParams.NomeCertificado, vParams.Versao
                                  , ref vParams.MsgDados, ref vParams.MsgRetWS, ref vParams.cStat, ref vParams.MsgResultado
                                  , vParams.ChaveNFe, vParams.TpEvento, vParams.IdPedidoCancelado, vParams.nProt, vParams.TextoAcentuado, vParams.NroSeq, vParams.DataEvento
                                  , ref vParams.RetNroProtocolo, ref vParams.RetDhProtocolo, vParams.Proxy, vParams.Usuario, vParams.Senha, vParams.Licenca);

            // The file is written only on 135 with a non-empty reply; a failed write sets
            // StatusGravacao to -1 and still returns true, since the event was sent.
            if (vParams.cStat == 135)
            {
                if (vParams.XMLRetorno != "")
                {
                    if (!ManipulaArquivos.GravarArquivo(out vParams.MsgRetGravacao
                                                       , vParams.XMLRetorno
                                                       , vParams.ArquivoRetorno))
                    {
                        vParams.StatusGravacao = -1;
                    }
                }
            }

            XmlvParams = this.ConverteToXML(vParams);
            return true;
        }
        
        /// <summary>
        /// Returns true when a check fails and stops at the first failure, so the reply carries one
        /// message.
        /// </summary>
        private bool ValidarEnviarCancPedProrrog(ref string msgResultado, string siglaWS, string versao, int tipoAmbiente
                                            , string arquivoRetorno, string chaveNFe, string tpEvento, int nSeqEvento
                                            , string idPedidoCancelado, int textoAcentuado, string nProt)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeEnviaCancPedProrrog: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeEnviaCancPedProrrog: parâmetro 'versão' é obrigatório.";
                return true;
            }
            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = "NFeEnviaCancPedProrrog: o código de tipo de ambiente não é válida.";
                return true;
            }
            // Unlike EnviarCCe, the return path here is mandatory and its directory must exist.
            if (string.IsNullOrEmpty(arquivoRetorno) || !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(arquivoRetorno)))
            {
                msgResultado = "NFeEnviaCancPedProrrog: o diretorio informado no parâmetro 'sArquivoRetorno' não é válido ou não foi informado.";
                return true;
            }
            // The null check matters here because a missing ChaveNFe element leaves the field
            // null; Length alone would throw.
            if (string.IsNullOrEmpty(chaveNFe) || chaveNFe.Length != 44)
            {
                msgResultado = "NFeEnviaCancPedProrrog: a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }
            if (string.IsNullOrEmpty(tpEvento))
            {
                msgResultado = "NFeEnviaCancPedProrrog:o parâmetro sTpEvento não foi informado.";
                return true;
            }
            if (nSeqEvento < 1 || nSeqEvento > 20)
            {
                msgResultado = "NFeEnviaCancPedProrrog: o número da sequência da CC-e deve estar entre 1 e 20!";
                return true;
            }
            if (string.IsNullOrEmpty(idPedidoCancelado))
            {
                msgResultado = "NFeEnviaCancPedProrrog: o parâmetro sIdPedidoCancelado não foi informado.";
                return true;
            }
            if (textoAcentuado < 0 || textoAcentuado > 1)
            {
                msgResultado = "NFeEnviaCancPedProrrog: o parâmetro iTextoAcentuado deve ser 0 (texto não acentuado) ou 1 (texto acentuado).";
                return true;
            }
            // nProt comes from the nProtocolo element, and a null or empty value fails before the
            // length test.
            if (string.IsNullOrEmpty(nProt) || nProt.Length != 15)
            {
                msgResultado = "NFeEnviaCancPedProrrog: a parâmetro snProt está em branco, ou não possui 15 caracteres.";
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Walks the root's direct children and copies each known element into the matching field.
        /// Unknown names are ignored, a repeated element keeps its last value, and malformed XML
        /// throws from LoadXml, leaving the caller's string unchanged.
        /// </summary>
        private tParams TransformarStringXmlToStruct(string paramsXml)
        {
            tParams result = new tParams();
            XmlDocument doc = new XmlDocument();
            // With whitespace preserved, the indentation between elements becomes extra child
            // nodes named "#whitespace"; they match no case and are skipped.
            doc.PreserveWhitespace = true;
            doc.LoadXml(paramsXml);
            // The root element is read whether or not an XML declaration comes before it.
            XmlNode rootNode = doc.DocumentElement;
            string nodeName, nodeValue;
            int nodeValueAux;
            for (int i = 0; i < rootNode.ChildNodes.Count; i++)
            {
                nodeName = rootNode.ChildNodes[i].Name;
                // The value is trimmed once here, so every field below, Senha included, arrives
                // trimmed, and the later Trim calls change nothing.
                nodeValue = rootNode.ChildNodes[i].InnerText.Trim();
                switch (nodeName)
                {
                    case "SiglaWS":
                        result.SiglaWS = nodeValue.Trim();
                        break;
                    case "TipoAmbiente":
                        // A value that does not parse as an int leaves the field at its default of
                        // 0, for example "1a" gives 0.
                        if (int.TryParse(nodeValue, out nodeValueAux))
                            result.TipoAmbiente = nodeValueAux;
                        break;
                    case "NomeCertificado":
                        result.NomeCertificado = nodeValue.Trim();
                        break;
                    case "Versao":
                        result.Versao = nodeValue.Trim();
                        break;
                    case "MsgDados":
                        result.MsgDados = nodeValue.Trim();
                        break;
                    case "MsgRetWS":
                        result.MsgRetWS = nodeValue.Trim();
                        break;
                    case "cStat":
                        if (int.TryParse(nodeValue, out nodeValueAux))
                            result.cStat = nodeValueAux;
                        break;
                    case "MsgResultado":
                        result.MsgResultado = nodeValue.Trim();
                        break;
                    case "ChaveNFe":
                        result.ChaveNFe = nodeValue.Trim();
                        break;
                    case "TpEvento":
                        result.TpEvento = nodeValue.Trim();
                        break;
                    case "IdPedidoCancelado":
                        result.IdPedidoCancelado = nodeValue.Trim();
                        break;
                    // The element name differs from the field name; ConverteToXML writes nProt
                    // back under nProtocolo, so the pair stays in step.
                    case "nProtocolo":
                        result.nProt = nodeValue.Trim();
                        break;
                    case "TextoAcentuado":
                        if (int.TryParse(nodeValue, out nodeValueAux))
                            result.TextoAcentuado = nodeValueAux;
                        break;
                    case "NroSeq":
                        if (int.TryParse(nodeValue, out nodeValueAux))
                            result.NroSeq = nodeValueAux;
                        break;
                    case "DataEvento":
                        result.DataEvento = nodeValue.Trim();
                        break;
                    case "RetNroProtocolo":
                        result.RetNroProtocolo = nodeValue.Trim();
                        break;
                    case "RetDhProtocolo":
                        result.RetDhProtocolo = nodeValue.Trim();
                        break;
                    case "XMLRetorno":
                        result.XMLRetorno = nodeValue.Trim();
                        break;
                    case "MsgRetGravacao":
                        result.MsgRetGravacao = nodeValue.Trim();
                        break;
                    case "StatusGravacao":
                        if (int.TryParse(nodeValue, out nodeValueAux))
                            result.StatusGravacao = nodeValueAux;
                        break;
                    case "ArquivoRetorno":
                        result.ArquivoRetorno = nodeValue.Trim();
                        break;
                    case "Proxy":
                        result.Proxy = nodeValue.Trim();
                        break;
                    case "Usuario":
                        result.Usuario = nodeValue.Trim();
                        break;
                    case "Senha":
                        result.Senha = nodeValue;
                        break;
                    case "Licenca":
                        result.Licenca = nodeValue.Trim();
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// A null string field becomes an empty element, which reads back as "" rather than null,
        /// and int fields are written as decimal text. The default ToString output is indented, and
        /// that indentation is what produces the whitespace nodes skipped when the reply is read
        /// back.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            // XDocument.ToString emits no XML declaration; TransformarStringXmlToStruct reads this
            // output back all the same.
            return new XDocument(
                       new XElement("Param",
                           new XElement("SiglaWS", vParams.SiglaWS),
                           new XElement("TipoAmbiente", vParams.TipoAmbiente),
                           new XElement("NomeCertificado", vParams.NomeCertificado),
                           new XElement("Versao", vParams.Versao),
                           new XElement("MsgDados", vParams.MsgDados),
                           new XElement("MsgRetWS", vParams.MsgRetWS),
                           new XElement("cStat", vParams.cStat),
                           new XElement("MsgResultado", vParams.MsgResultado),
                           new XElement("ChaveNFe", vParams.ChaveNFe),
                           new XElement("TpEvento", vParams.TpEvento),
                           new XElement("IdPedidoCancelado", vParams.IdPedidoCancelado),
                           new XElement("nProtocolo", vParams.nProt),
                           new XElement("TextoAcentuado", vParams.TextoAcentuado),
                           new XElement("NroSeq", vParams.NroSeq),
                           new XElement("DataEvento", vParams.DataEvento),
                           new XElement("RetNroProtocolo", vParams.RetNroProtocolo),
                           new XElement("RetDhProtocolo", vParams.RetDhProtocolo),
                           new XElement("XMLRetorno", vParams.XMLRetorno),
                           new XElement("MsgRetGravacao", vParams.MsgRetGravacao),
                           new XElement("StatusGravacao", vParams.StatusGravacao),
                           new XElement("ArquivoRetorno", vParams.ArquivoRetorno),
                           new XElement("Proxy", vParams.Proxy),
                           new XElement("Usuario", vParams.Usuario),
                           new XElement("Senha", vParams.Senha),
                           new XElement("Licenca", vParams.Licenca)
                           )).ToString();
        }
    }
}
