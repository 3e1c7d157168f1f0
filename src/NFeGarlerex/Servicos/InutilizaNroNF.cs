/*
 * Handles a request to void a range of NF-e numbers, passed as an XML string. The parameters are
 * parsed into tParams, validated, checked against the license, given a certificate name if none
 * was supplied, and sent through Util.InutilizaNroNF2G. When diretorioXML is set, it is expanded
 * into a full file path built from the request fields, and on cStat 102 the service reply is
 * written there. Each return path rewrites the ref string with ConverteToXML so cStat and
 * msgResultado reach the caller.
 */
namespace NFeGarlerex.Servicos
{
    using NFe_Util_2G;
    using NFeGarlerex.Ferramentas;
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    internal class InutilizaNroNF
    {
        
        /// <summary>
        /// Holds inputs and outputs in one value. ConverteToXML writes xmlRetorno, statusGravacao
        /// and msgRetGravacao, but the parser has no case for them, so they only flow outward.
        /// </summary>
        private struct tParams
        {
            public string siglaWS;
            public int tipoAmbiente;
            public string nomeCertificado;
            public string cdEstado;
            public string ano;
            public string cnpj;
            public string modelo;
            public string serie;
            public string nrNFIni;
            public string nrNFFim;
            public string justificativa;
            public string proxy;
            public string usuario;
            public string senha;
            public string licenca;
            /// <summary>
            /// Arrives as a folder and, once validation and the license check pass, is replaced by
            /// the full path of the file to write.
            /// </summary>
            public string diretorioXML;
            public string versao;
            public string msgCabec;
            public string msgDados;
            public string msgRetWS;
            public string msgResultado;
            public string nProtocoloInut;
            public string dProtocoloInut;
            public int cStat;
            public string xmlRetorno;
            public int statusGravacao;
            public string msgRetGravacao;
        }
        /// <summary>
        /// Returns false when validation, the license check or the certificate lookup stops the
        /// call, and true once the service has been called, whatever cStat holds.
        /// </summary>
        internal Boolean InutilizarNroNF(ref string XmlvParams)
        {
            tParams vParams = TransformarStringXmlToStruct(XmlvParams);

            // On failure the validator sets cStat to -1; on success it sets 0, which the license
            // check then overwrites.
            if (ValidarInutilizarNroNF(ref vParams.msgResultado,
                        vParams.siglaWS, vParams.tipoAmbiente,
                        vParams.diretorioXML, vParams.justificativa, vParams.ano, vParams.serie, vParams.cnpj, vParams.versao, out vParams.cStat, "NFeInutilizar:"))
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }

            // The license check takes the parsed cnpj and overwrites msgResultado and cStat
            // through its out parameters, even when it passes.
            if (!ValidaLicenca.ValidarLicenca(vParams.licenca, vParams.tipoAmbiente, ValidaLicenca.Produto.NFeLibrary, out vParams.msgResultado, out vParams.cStat, true, vParams.cnpj))
            {
                XmlvParams = ConverteToXML(vParams);
                return false;
            }
            if (!string.IsNullOrEmpty(vParams.diretorioXML))
            {
                // Last() cannot meet an empty string here because of the check above; a backslash
                // is added unless one is already at the end.
                if (vParams.diretorioXML.Last() != '\\')
                {
                    vParams.diretorioXML += @"\";

                }
                // The name is ano, cnpj, modelo and serie joined as given, then both numbers
                // left-padded with zeros to 9 characters, then "-inu.xml". For nrNFIni "15" and
                // nrNFFim "20" the tail is "000000015000000020-inu.xml". PadLeft never truncates,
                // so longer numbers keep their full length. Both numbers must be present, since
                // PadLeft is called on them.
                vParams.diretorioXML += vParams.ano+vParams.cnpj+vParams.modelo+vParams.serie+vParams.nrNFIni.PadLeft(9, '0') + vParams.nrNFFim.PadLeft(9, '0') + "-inu.xml";
            }

            Util util = new Util();

            // With no certificate name, PegaNomeCertificado fills one in. Any code up to 5402 lets
            // the send proceed, and a higher code ends the call with that cStat.
            if (string.IsNullOrEmpty(vParams.nomeCertificado))
            {
                vParams.cStat = util.PegaNomeCertificado(ref vParams.nomeCertificado, ref vParams.msgResultado);
                if (vParams.cStat > 5402)
                {
                    XmlvParams = ConverteToXML(vParams);
                    return false;
                }
            }

            vParams.xmlRetorno = util.InutilizaNroNF2G(vParams.siglaWS, vParams.tipoAmbiente, vParams.nomeCertificado, vParams.versao,
                                                                ref vParams.msgDados, ref vParams.msgRetWS, ref vParams.cStat, ref vParams.msgResultado,
                                                                vParams.cdEstado, vParams.ano, vParams.cnpj, vParams.modelo, vParams.serie, vParams.nrNFIni,
                                                                vParams.nrNFFim, vParams.justificativa, ref vParams.nProtocoloInut, ref vParams.dProtocoloInut,
                                                                vParams.proxy, vParams.usuario, vParams.senha, vParams.licenca);

            // A failed write puts its reason in msgRetGravacao and sets statusGravacao to -1, and
            // the method still returns true.
            if (vParams.cStat == 102 && !ManipulaArquivos.GravarArquivo(out vParams.msgRetGravacao, vParams.xmlRetorno, vParams.diretorioXML))
                vParams.statusGravacao = -1;


            XmlvParams = ConverteToXML(vParams);
            return true;
        }
        /// <summary>
        /// Returns true on the first failed rule, with cStat -1 and msgResultado prefixed by
        /// NOME_FUNCAO. diretorioXMLRet is optional, but when given it must name an existing
        /// folder. justificativa and ano are read through Length, so both must be present in the
        /// request.
        /// </summary>
        private bool ValidarInutilizarNroNF(ref string msgResultado, string siglaWS, int tipoAmbiente,
                                         string diretorioXMLRet, string justificativa, string ano, string serie, string CNPJAutor, string versao, out int cStat, string NOME_FUNCAO)
        {
            cStat = 0;
            if (System.String.IsNullOrEmpty(siglaWS))
            {
                msgResultado = NOME_FUNCAO + " a sigla do WS (SP, SVRS, SCAN, SVAN, MG, etc) é obrigatória! Note que a sigla do WS não é necessariamente a sigla da UF. Se a UF não tiver servidor próprio, por exemplo a sigla será SVAN ou SVRS.";
                cStat = -1;
                return true;
            }
            if (tipoAmbiente != 1 && tipoAmbiente != 2)
            {
                msgResultado = NOME_FUNCAO + " o código de tipo de ambiente não é válida.";
                cStat = -1;
                return true;
            }
            if (!string.IsNullOrEmpty(diretorioXMLRet) && !Directory.Exists(diretorioXMLRet))
            {
                msgResultado = NOME_FUNCAO + " o diretorio informado no parâmetro 'sDiretorioXML' não é válido.";
                cStat = -1;
                return true;
            }
            // Counted after the parser's trimming, so outer spaces do not count toward the 15.
            if (justificativa.Length < 15)
            {
                msgResultado = NOME_FUNCAO + " a justificativa da inutilização deve ter pelo menos 15 caracteres.";
                cStat = -1;
                return true;
            }
            // Only the length is tested: exactly two characters.
            if (ano.Length != 2)
            {
                msgResultado = NOME_FUNCAO + " o ano deve ser passado com 2 dígitos.";
                cStat = -1;
                return true;
            }
            if (System.String.IsNullOrEmpty(serie))
            {
                msgResultado = NOME_FUNCAO + " a série é obrigatória. Informe '0' caso não haja série.";
                cStat = -1;
                return true;
            }
            // The value checked is the one the parser already passed through
            // TrataDados.TratarCNPJCPF.
            if (System.String.IsNullOrEmpty(CNPJAutor))
            {
                msgResultado = NOME_FUNCAO + " o CNPJ/CPF é inválido, ou está em branco.";
                cStat = -1;
                return true;
            }
            if (string.IsNullOrEmpty(versao))
            {
                msgResultado = NOME_FUNCAO + " parâmetro 'versão' é obrigatório.";
                cStat = -1;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks the root element's direct children by exact name; unknown names and whitespace
        /// nodes fall through, a repeated name keeps its last value, and unparsable integers stay
        /// 0. cnpj is the only field passed through TrataDados.TratarCNPJCPF instead of plain
        /// trimming.
        /// </summary>
        private tParams TransformarStringXmlToStruct(string paramsXml)
        {
            tParams vParams = new tParams();
            string nomeXML, valorXML;
            int iTemp;
            XmlDocument dadosXML = new XmlDocument() { PreserveWhitespace = true };
            dadosXML.LoadXml(paramsXml);

            XmlNode no = dadosXML.DocumentElement;

            for (int i = 0; i < no.ChildNodes.Count; i++)
            {
                nomeXML = no.ChildNodes[i].Name;
                valorXML = no.ChildNodes[i].InnerText.Trim();
                switch (nomeXML)
                {
                    case "siglaWS": vParams.siglaWS = valorXML.Trim(); break;
                    case "tipoAmbiente":
                        if (int.TryParse(valorXML, out iTemp))
                            vParams.tipoAmbiente = iTemp;
                        break;
                    case "nomeCertificado": vParams.nomeCertificado = valorXML.Trim(); break;
                    case "cdEstado": vParams.cdEstado = valorXML.Trim(); break;
                    case "ano": vParams.ano = valorXML.Trim(); break;
                    case "cnpj":
                        vParams.cnpj = TrataDados.TratarCNPJCPF(valorXML);
                        break;
                    case "modelo": vParams.modelo = valorXML.Trim(); break;
                    case "serie": vParams.serie = valorXML.Trim(); break;
                    case "nrNFIni": vParams.nrNFIni = valorXML.Trim(); break;
                    case "nrNFFim": vParams.nrNFFim = valorXML.Trim(); break;
                    case "justificativa": vParams.justificativa = valorXML.Trim(); break;
                    case "proxy": vParams.proxy = valorXML.Trim(); break;
                    case "usuarioProxy": vParams.usuario = valorXML.Trim(); break;
                    case "senha": vParams.senha = valorXML.Trim(); break;
                    case "licenca": vParams.licenca = valorXML.Trim(); break;
                    case "diretorioXML": vParams.diretorioXML = valorXML.Trim(); break;
                    case "versao": vParams.versao = valorXML.Trim(); break;
                    case "msgCabec": vParams.msgCabec = valorXML.Trim(); break;
                    case "msgDados": vParams.msgDados = valorXML.Trim(); break;
                    case "msgRetWS": vParams.msgRetWS = valorXML.Trim(); break;
                    case "msgResultado": vParams.msgResultado = valorXML.Trim(); break;
                    case "nProtocoloInut": vParams.nProtocoloInut = valorXML.Trim(); break;
                    case "dProtocoloInut": vParams.dProtocoloInut = valorXML.Trim(); break;
                    case "cStat":
                        if (int.TryParse(valorXML, out iTemp))
                            vParams.cStat = iTemp;
                        break;
                }
            }

            return vParams;
        }
        /// <summary>
        /// After the path step, diretorioXML here holds the full file path rather than the folder
        /// that was passed in. Null strings become empty elements, and the text has no XML
        /// declaration.
        /// </summary>
        private string ConverteToXML(tParams vParams)
        {
            var xml = new XDocument(
                        new XElement("Param"
                            , new XElement("siglaWS", vParams.siglaWS)
                            , new XElement("tipoAmbiente", vParams.tipoAmbiente)
                            , new XElement("nomeCertificado", vParams.nomeCertificado)
                            , new XElement("cdEstado", vParams.cdEstado)
                            , new XElement("ano", vParams.ano)
                            , new XElement("cnpj", vParams.cnpj)
                            , new XElement("modelo", vParams.modelo)
                            , new XElement("serie", vParams.serie)
                            , new XElement("nrNFIni", vParams.nrNFIni)
                            , new XElement("nrNFFim", vParams.nrNFFim)
                            , new XElement("justificativa", vParams.justificativa)
                            , new XElement("proxy", vParams.proxy)
                            , new XElement("usuarioProxy", vParams.usuario)
                            , new XElement("senha", vParams.senha)
                            , new XElement("licenca", vParams.licenca)
                            , new XElement("diretorioXML", vParams.diretorioXML)
                            , new XElement("versao", vParams.versao)
                            , new XElement("msgCabec", vParams.msgCabec)
                            , new XElement("msgDados", vParams.msgDados)
                            , new XElement("msgRetWS", vParams.msgRetWS)
                            , new XElement("msgResultado", vParams.msgResultado)
                            , new XElement("nProtocoloInut", vParams.nProtocoloInut)
                            , new XElement("dProtocoloInut", vParams.dProtocoloInut)
                            , new XElement("cStat", vParams.cStat)
                            , new XElement("xmlRetorno", vParams.xmlRetorno)
                            , new XElement("statusGravacao", vParams.statusGravacao)
                            , new XElement("msgRetGravacao", vParams.msgRetGravacao)
                            )
                        );
            return xml.ToString();
        }
        
    }
}
