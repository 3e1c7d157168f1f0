/*
 * Takes a request as an XML string of named parameters, sends it through Util.EnviaPedProrrog for
 * one NF-e key, and hands all fields back through the same ref string as XML. EnviarPedProrrog
 * runs these steps in order: it parses the string into a local tParams, validates it, resolves a
 * certificate name when none was given, calls the service and, on cStat 135, writes the returned
 * XML to arquivoRetorno. Each return path rewrites the ref argument with ConverteToXML, so cStat
 * and msgResultado reach the caller. No state is kept on the class between calls.
 */
namespace NFeGarlerex.Servicos
{
    using NFe_Util_2G;
    using NFeGarlerex.Ferramentas;
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;

    internal class EnviaPedProrrog
    {
        /// <summary>
        /// Carries inputs and outputs in one value. The parser fills it from the caller's XML, and
        /// the ref arguments passed to Util write results into the local copy held by
        /// EnviarPedProrrog. The serializer then turns that copy back into XML.
        /// </summary>
        private struct tParams
        {
            public string siglaWS;
            public int tipoAmbiente;
            public string nomeCertificado;
            public string versao;

            //Dados para envio do pedido
            public string msgDados;
            public string msgRetWS;
            public int cStat;
            public string msgResultado;
            /// <summary>
            /// Must be exactly 44 characters to pass validation.
            /// </summary>
            public string chaveNFe;
            /// <summary>
            /// Read from and written to the element named "nProtocolo", not "nProt"; validation
            /// requires exactly 15 characters.
            /// </summary>
            public string nProt;
            /// <summary>
            /// Holds raw markup cut from the request (the itemPedido elements), not element text.
            /// </summary>
            public string itensPedido;
            public string tpEvento;
            public int textoAcentuado;
            public int nroSeq;
            public string dataEvento;

            //Dados de retorno do protocolo de recebimento do pedido
            public string retNroProtocolo;
            public string retDhProtocolo;

            public string xmlRetornoAutorizado;
            public string msgRetGravacao;
            /// <summary>
            /// Becomes -1 only when the saved reply could not be written; otherwise it keeps the
            /// parsed input value, 0 by default.
            /// </summary>
            public int statusGravacao;

            public string arquivoRetorno;
            public string proxy;
            public string usuario;
            public string senha;
            public string licenca;
        }
        /// <summary>
        /// Returns false only when validation or the certificate lookup stops the call before
        /// anything is sent. Once the service has been called it returns true whatever cStat holds,
        /// so callers must read cStat and msgResultado from the rewritten XmlvParams. A malformed
        /// XmlvParams makes LoadXml throw before anything is written back.
        /// </summary>
        internal Boolean EnviarPedProrrog(ref string XmlvParams)
        {
            tParams vParams = TransformarStringXmlToStruct(XmlvParams);

            //Validar algumas variaveis necessarias
            if (ValidarEnviarPedProrrog(ref vParams.msgResultado, vParams.siglaWS, vParams.versao,vParams.tipoAmbiente,vParams.arquivoRetorno, vParams.chaveNFe,  vParams.tpEvento, vParams.nroSeq, vParams.textoAcentuado, vParams.nProt, vParams.itensPedido))
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }
            Util util = new Util();


            // With no certificate name supplied, Util.PegaNomeCertificado fills it in through the
            // ref argument. A returned code up to 5402 lets the send go ahead, and a higher code
            // ends the call with that cStat in the reply.
            if (String.IsNullOrEmpty(vParams.nomeCertificado))
            {
                vParams.cStat = util.PegaNomeCertificado(ref vParams.nomeCertificado, ref vParams.msgResultado);
                if (vParams.cStat > 5402)
                {
                    XmlvParams = ConverteToXML(vParams);
                    return false;
                }
            }

            //Faz o envio do pedido
            vParams.xmlRetornoAutorizado = util.EnviaPedProrrog(vParams.siglaWS, vParams.tipoAmbiente, vParams.nomeCertificado,vParams.versao, ref vParams.msgDados, ref vParams.msgRetWS,ref vParams.cStat, ref vParams.msgResultado, vParams.chaveNFe, vParams.nProt, vParams.itensPedido, vParams.tpEvento, vParams.textoAcentuado, vParams.nroSeq, vParams.dataEvento,ref vParams.retNroProtocolo, ref vParams.retDhProtocolo, vParams.proxy, vParams.usuario, vParams.senha, vParams.licenca);

            if (vParams.cStat == 135)//Evento registrado e vinculado a NF-e
            {
                // The reply is saved only for cStat 135 and only when it is non-empty. A failed
                // write leaves its reason in msgRetGravacao and sets statusGravacao to -1, yet the
                // method still returns true.
                if (vParams.xmlRetornoAutorizado != "" && !ManipulaArquivos.GravarArquivo(out vParams.msgRetGravacao, vParams.xmlRetornoAutorizado, vParams.arquivoRetorno))
                    vParams.statusGravacao = -1;
            }

            XmlvParams = ConverteToXML(vParams);
            return true;
            
        }
        /// <summary>
        /// The result is inverted: true means invalid. Only the first failing rule sets
        /// msgResultado. A null chaveNFe or nProt is rejected like a blank one.
        /// </summary>
        private Boolean ValidarEnviarPedProrrog(ref string msgResultado, string siglaWS, string versao, Int32 tipoAmbiente, string arquivoRetorno, string chaveNFe,  string tpEvento, Int32 nSeqEvento, Int32 textoAcentuado, string nProt, string itensPedido)
        {
            if (string.IsNullOrEmpty(siglaWS))
            {
                msgResultado = "NFeEnviaPedProrrog: a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                return true;
            }
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = "NFeEnviaPedProrrog: parâmetro 'versão' é obrigatório.";
                return true;
            }
            // A missing or unparsable tipoAmbiente stays at the default 0 and is rejected here.
            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = "NFeEnviaPedProrrog: o código de tipo de ambiente não é válida.";
                return true;
            }
            // Path.GetDirectoryName of a bare file name such as "ret.xml" returns an empty string,
            // which Directory.Exists rejects, so arquivoRetorno must include an existing folder.
            if (string.IsNullOrEmpty(arquivoRetorno) || !Directory.Exists(Path.GetDirectoryName(arquivoRetorno)))
            {
                msgResultado = "NFeEnviaPedProrrog: o diretorio informado no parâmetro 'sArquivoRetorno' não é válido ou não foi informado.";
                return true;
            }
            if (string.IsNullOrEmpty(chaveNFe) || chaveNFe.Length != 44)
            {
                msgResultado = "NFeEnviaPedProrrog: a chave da NF-e está em branco, ou não possui 44 caracteres.";
                return true;
            }
            if (String.IsNullOrEmpty(tpEvento))
            {
                msgResultado = "NFeEnviaPedProrrog:o parâmetro sTpEvento não foi informado.";
                return true;
            }
            // A missing nroSeq element leaves the parsed value at 0, which fails this 1 to 20
            // range; a missing textoAcentuado also defaults to 0 but passes the next check.
            if (nSeqEvento < 1 || nSeqEvento > 20)
            {
                msgResultado = "NFeEnviaPedProrrog: o número da sequência da CC-e deve estar entre 1 e 20!";
                return true;
            }
            if (textoAcentuado < 0 || textoAcentuado > 1)
            {
                msgResultado = "NFeEnviaPedProrrog: o parâmetro iTextoAcentuado deve ser 0 (texto não acentuado) ou 1 (texto acentuado).";
                return true;
            }
            if (string.IsNullOrEmpty(nProt) || nProt.Length != 15)
            {
                msgResultado = "NFeEnviaPedProrrog: a parâmetro snProt está em branco, ou não possui 15 caracteres.";
                return true;
            }
            // The parser sets itensPedido to "" when it finds no "<itemPedido " tag, so a present
            // but item-less itensPedido element is also rejected here.
            if (string.IsNullOrEmpty(itensPedido))
            {
                msgResultado = "NFeEnviaPedProrrog: nenhum item informado para prorrogação.";
                return true;
            }
            
            return false;
        }
        /// <summary>
        /// Delegates to a new Util instance and reads no other state of this class.
        /// </summary>
        internal string itemPedido(string numItem, string qtdeItens)
        {
            var util = new Util();

            return util.itemPedido(numItem, qtdeItens);
        }
        /// <summary>
        /// Walks only the direct children of the root element and matches them by exact,
        /// case-sensitive name. Unknown names, comments and the #whitespace nodes kept by
        /// PreserveWhitespace fall through the switch. When a name repeats, the last occurrence
        /// wins. Integer fields whose text does not parse keep their previous value, 0 by default.
        /// </summary>
        private tParams TransformarStringXmlToStruct(string paramsXml)
        {
            tParams vParams = new tParams();
            string nomeXML, valorXML;
            Int32 iTemp;
            var dadosXML = new XmlDocument();
            dadosXML.PreserveWhitespace = true;
            dadosXML.LoadXml(paramsXml);

            // The root element is read whether or not an XML declaration comes before it.
            XmlNode no = dadosXML.DocumentElement;

            for (int i = 0; i < no.ChildNodes.Count; i++)
            {
                nomeXML = no.ChildNodes[i].Name;
                // Every value is trimmed here, so the later Trim calls change nothing, and senha
                // also loses its outer spaces.
                valorXML = no.ChildNodes[i].InnerText.Trim();
                switch (nomeXML)
                {
                    case "siglaWS":
                        vParams.siglaWS = valorXML.Trim();
                        break;
                    case "tipoAmbiente":
                        if (Int32.TryParse(valorXML, out iTemp))
                            vParams.tipoAmbiente = iTemp;
                        break;
                    case "nomeCertificado":
                        vParams.nomeCertificado = valorXML.Trim();
                        break;
                    case "versao":
                        vParams.versao = valorXML.Trim();
                        break;

                    //Dados para envio do pedido
                    case "msgDados":
                        vParams.msgDados = valorXML.Trim();
                        break;
                    case "msgRetWS":
                        vParams.msgRetWS = valorXML.Trim();
                        break;
                    case "cStat":
                        if (Int32.TryParse(valorXML, out iTemp))
                            vParams.cStat = iTemp;
                        break;
                    case "msgResultado":
                        vParams.msgResultado = valorXML.Trim();
                        break;
                    case "chaveNFe":
                        vParams.chaveNFe = valorXML.Trim();
                        break;
                    case "nProtocolo":
                        vParams.nProt = valorXML.Trim();
                        break;
                    case "itensPedido":
                        // The slice runs from the first "<itemPedido " to the end of the last
                        // "</itemPedido>", and +13 is that closing tag's length. Example: for
                        // "<itensPedido><itemPedido n="1">x</itemPedido></itensPedido>" the start
                        // is 13 and the closing tag is at 32, so the length is 32-13+13=32, giving
                        // "<itemPedido n="1">x</itemPedido>". An item tag with no attributes has
                        // no space after its name, is not found, and yields "".
                        vParams.itensPedido = no.ChildNodes[i].OuterXml;
                        int iIndexInicio = vParams.itensPedido.IndexOf("<itemPedido ");
                        int iIndexFim = vParams.itensPedido.LastIndexOf("</itemPedido>");
                        if (iIndexInicio >= 0 && iIndexFim > iIndexInicio)
                            vParams.itensPedido = vParams.itensPedido.Substring(iIndexInicio, ((iIndexFim - iIndexInicio) + 13));
                        else
                            vParams.itensPedido = "";
                        break;
                    case "tpEvento":
                        vParams.tpEvento = valorXML.Trim();
                        break;
                    case "textoAcentuado":
                        if (Int32.TryParse(valorXML, out iTemp))
                            vParams.textoAcentuado = iTemp;
                        break;
                    case "nroSeq":
                        if (Int32.TryParse(valorXML, out iTemp))
                            vParams.nroSeq = iTemp;
                        break;
                    case "dataEvento":
                        vParams.dataEvento = valorXML.Trim();
                        break;

                    //Dados de retorno do protocolo de recebimento do pedido                        
                    case "retNroProtocolo":
                        vParams.retNroProtocolo = valorXML.Trim();
                        break;
                    case "retDhProtocolo":
                        vParams.retDhProtocolo = valorXML.Trim();
                        break;

                    case "xmlRetornoAutorizado":
                        vParams.xmlRetornoAutorizado = valorXML.Trim();
                        break;
                    case "msgRetGravacao":
                        vParams.msgRetGravacao = valorXML.Trim();
                        break;
                    case "statusGravacao":
                        if (Int32.TryParse(valorXML, out iTemp))
                            vParams.statusGravacao = iTemp;
                        break;
                    case "arquivoRetorno":
                        vParams.arquivoRetorno = valorXML.Trim();
                        break;
                    case "proxy":
                        vParams.proxy = valorXML.Trim();
                        break;
                    case "usuarioProxy":
                        vParams.usuario = valorXML.Trim();
                        break;
                    case "senha":
                        vParams.senha = valorXML;
                        break;
                    case "licenca":
                        vParams.licenca = valorXML.Trim();
                        break;

                }
            }

            return vParams;
        }
        /// <summary>
        /// Element names match those read by TransformarStringXmlToStruct, so the output can be fed
        /// back in as input. The password is written back too.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            // A null content argument gives an empty element and ints are written as decimal text,
            // so a round trip turns null strings into "" and unset numbers into 0. itensPedido is
            // added as a string, so its markup is escaped as text rather than nested as elements.
            // XDocument.ToString() yields indented output without an XML declaration.
            var xml = new XDocument(
                        new XElement("Param"
                            , new XElement("siglaWS", vParams.siglaWS)
                            , new XElement("tipoAmbiente", vParams.tipoAmbiente)
                            , new XElement("nomeCertificado", vParams.nomeCertificado)
                            , new XElement("versao", vParams.versao)

                            // Dados para envio do pedido
                            , new XElement("msgDados", vParams.msgDados)
                            , new XElement("msgRetWS", vParams.msgRetWS)
                            , new XElement("cStat", vParams.cStat)
                            , new XElement("msgResultado", vParams.msgResultado)
                            , new XElement("chaveNFe", vParams.chaveNFe)
                            , new XElement("nProtocolo", vParams.nProt)
                            , new XElement("itensPedido", vParams.itensPedido)
                            , new XElement("tpEvento", vParams.tpEvento)
                            , new XElement("textoAcentuado", vParams.textoAcentuado)
                            , new XElement("nroSeq", vParams.nroSeq)
                            , new XElement("dataEvento", vParams.dataEvento)

                            //Dados de retorno do protocolo de recebimento do pedido
                            , new XElement("retNroProtocolo", vParams.retNroProtocolo)
                            , new XElement("retDhProtocolo", vParams.retDhProtocolo)

                            , new XElement("xmlRetornoAutorizado", vParams.xmlRetornoAutorizado)
                            , new XElement("msgRetGravacao", vParams.msgRetGravacao)
                            , new XElement("statusGravacao", vParams.statusGravacao)
                            , new XElement("arquivoRetorno", vParams.arquivoRetorno)
                            , new XElement("proxy", vParams.proxy)
                            , new XElement("usuarioProxy", vParams.usuario)
                            , new XElement("senha", vParams.senha)
                            , new XElement("licenca", vParams.licenca)
                            )
                        );
            return xml.ToString();
        }
    }

}
