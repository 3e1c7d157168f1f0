// Stand-in for the outside library NFe_Util_2G (class Util): NF-e authorisation, batch result, queries and voiding.
// Only the members that src/ calls, with the signatures its callers need. Each builds the request of the
// public layout from its arguments, signs what the layout signs, hands it to the authority stand-in
// (Autorizador) and maps the reply back: msgDados = the request, msgRetWS = the reply. The certificate
// stands for the client certificate of the connection, so every member resolves it first (its code on failure).
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using static NFe_Util_2G.Autorizador;

namespace NFe_Util_2G
{
    public partial class Util
    {
        private const string Declaracao = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";

        private static string SemDeclaracao(string xml)
        {
            return Regex.Replace(xml, @"^\s*<\?xml[^>]*\?>", "").Trim();
        }

        // Hands the request to the service; cStat and msgResultado come from the reply (or its infCons/infInut).
        private static XElement Chamar(Func<string, string> servico, string pedido, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado)
        {
            msgDados = pedido;
            msgRetWS = servico(pedido);
            XElement retorno = XElement.Parse(msgRetWS);
            XElement status = retorno.Element(Ns + "infCons") ?? retorno.Element(Ns + "infInut") ?? retorno;
            cStat = int.Parse(Valor(status, "cStat"));
            msgResultado = Valor(status, "xMotivo");
            return retorno;
        }

        // The enviNFe batch with the NF-e, signed (infNFe) unless it holds a signature; null when not sent.
        private XElement EnviarLote(string indSinc, string xml, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, ref string NFAssinada)
        {
            if (Certificados.Resolver(ref nomeCertificado, out cStat, out msgResultado) == null)
                return null;
            if (!xml.Contains("<Signature"))
            {
                xml = Assinar(xml, "infNFe", nomeCertificado, ref cStat, ref msgResultado);
                if (cStat != 5300)
                    return null;
            }
            NFAssinada = xml;
            string enviNFe = "<enviNFe versao=\"" + versao + "\" xmlns=\"" + Ns.NamespaceName + "\"><idLote>" + DateTime.Now.ToString("yyMMddHHmmssfff") + "</idLote><indSinc>"
                + indSinc + "</indSinc>" + SemDeclaracao(xml) + "</enviNFe>";
            return Chamar(Autorizacao, enviNFe, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado);
        }

        private static string NfeProc(string nfe, XElement protNFe)
        {
            return Declaracao + "<nfeProc versao=\"4.00\" xmlns=\"" + Ns.NamespaceName + "\">" + SemDeclaracao(nfe) + protNFe.ToString(SaveOptions.DisableFormatting) + "</nfeProc>";
        }

        private static string ConsSitNFe(string tpAmb, string chave, string versao)
        {
            return Mensagem("consSitNFe", versao, E("tpAmb", tpAmb), E("xServ", "CONSULTAR"), E("chNFe", chave));
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/BuscaLoteV3.cs:54
        // Always returns a well-formed retConsReciNFe: the authority's (104 with the protNFe, 106 receipt
        // unknown, 252 other environment); when the certificate cannot be used nothing is sent and the
        // reply carries the certificate's code. cStat is the reply's; cMsg/xMsg: the authority sends none.
        public string BuscaLoteV3(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref int cStat, ref string msgResultado, string nroRecibo, ref string cMsg, ref string xMsg, string proxy, string usuario, string senha)
        {
            cMsg = "";
            xMsg = "";
            msgDados = "";
            if (Certificados.Resolver(ref nomeCertificado, out cStat, out msgResultado) == null)
                return Mensagem("retConsReciNFe", versao, E("tpAmb", tipoAmbiente), E("nRec", nroRecibo), Status(cStat, msgResultado));
            string msgRetWS = "";
            Chamar(RetAutorizacao, Mensagem("consReciNFe", versao, E("tpAmb", tipoAmbiente), E("nRec", nroRecibo)), ref msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            return msgRetWS;
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/ConsultaCadastro.cs:50
        // tpDoc 0 IE, 2 CPF, otherwise CNPJ; the UF is siglaWS. Returns 111 (infCad in the reply) or the
        // authority's rejection (259/261/264 not registered), or the certificate's code.
        public int ConsultaCad2G(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref string msgResultado, string tpDoc, string documento, string proxy, string usuario, string senha)
        {
            msgDados = "";
            msgRetWS = "";
            string tipo = tpDoc == "0" ? "IE" : tpDoc == "2" ? "CPF" : "CNPJ";
            if (Certificados.Resolver(ref nomeCertificado, out int cStat, out msgResultado) != null)
                Chamar(ConsultaCadastro, Mensagem("ConsCad", versao, new XElement(Ns + "infCons", E("xServ", "CONS-CAD"), E("UF", siglaWS), E(tipo, documento))),
                    ref msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            return cStat;
        }

        // 2 call site(s): src/NFeGarlerex/Servicos/ConsultaNFe.cs:45, src/NFeGarlerex/Servicos/ConsultaNFe.cs:55
        // Returns the authority's cStat (100 authorised, 101 cancelled, 217 unknown, 236, 252) or the certificate's code.
        public int ConsultaNF2G(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref string msgResultado, string chaveNFe, string proxy, string usuario, string senha)
        {
            msgDados = "";
            msgRetWS = "";
            if (Certificados.Resolver(ref nomeCertificado, out int cStat, out msgResultado) != null)
                Chamar(ConsultaProtocolo, ConsSitNFe(tipoAmbiente.ToString(), chaveNFe, versao), ref msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            return cStat;
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/ConsultaStatus.cs:42
        // Returns 107 (in operation), 215 for an unknown siglaUF, or the certificate's code.
        public int ConsultaStatus2G(string siglaWS, string siglaUF, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref string msgResultado, string proxy, string usuario, string senha)
        {
            msgDados = "";
            msgRetWS = "";
            if (Certificados.Resolver(ref nomeCertificado, out int cStat, out msgResultado) != null)
                Chamar(StatusServico, Mensagem("consStatServ", versao, E("tpAmb", tipoAmbiente), E("cUF", CodigoUF(siglaUF)), E("xServ", "STATUS")),
                    ref msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            return cStat;
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/CriaProcNFe.cs:69
        // Looks the NF-e up (consSitNFe) and returns its nfeProc: 6201 authorised, 6216 cancelled
        // (retCancNFe = the cancellation's procEventoNFe), 6217 denied; the authority's code (217, 236, 252)
        // or the certificate's when there is none; 6202 when the XML is not a signed NF-e whose signature
        // verifies, or differs from the one authorised (its DigestValue is not the protocol's digVal).
        public string CriaProcNFe2G(string siglaWS, ref string conteudoArqXML, ref string protocolo, ref string retCancNFe, ref int cStat, string nomeCertificado, ref string msgResultado, string proxy, string usuario, string senha)
        {
            protocolo = "";
            retCancNFe = "";
            if (Certificados.Resolver(ref nomeCertificado, out cStat, out msgResultado) == null)
                return "";
            XmlDocument documento = Carregar(conteudoArqXML);
            XElement inf = documento == null ? null : XElement.Parse(documento.DocumentElement.OuterXml).Element(Ns + "infNFe");
            string digest = inf?.Parent.Descendants(Dsig + "DigestValue").FirstOrDefault()?.Value, id = (string)inf?.Attribute("Id") ?? "";
            if (digest == null || ConfereAssinatura(documento) != 0)
            {
                cStat = 6202;
                msgResultado = "O XML informado não é uma NF-e assinada, ou sua assinatura não confere.";
                return "";
            }
            string msgDados = "", msgRetWS = "";
            XElement protNFe = Chamar(ConsultaProtocolo, ConsSitNFe(Valor(inf, "ide", "tpAmb"), id.Replace("NFe", ""), "4.00"), ref msgDados, ref msgRetWS, ref cStat, ref msgResultado)
                .Element(Ns + "protNFe");
            if (protNFe == null)
                return "";
            if (Valor(protNFe, "infProt", "digVal") != digest)
            {
                cStat = 6202;
                msgResultado = "O XML informado difere do XML autorizado (DigestValue diferente do digVal do protocolo).";
                return "";
            }
            protocolo = Valor(protNFe, "infProt", "nProt");
            if (cStat == 101)
                retCancNFe = XElement.Parse(msgRetWS).Element(Ns + "procEventoNFe")?.ToString(SaveOptions.DisableFormatting) ?? "";
            cStat = cStat == 100 ? 6201 : cStat == 101 ? 6216 : 6217;
            return NfeProc(conteudoArqXML, protNFe);
        }

        // 1 call site(s): src/NFe_DLL/Dll/NFeDLL.cs:174
        // 103: returns the signed NF-e (also in NFAssinada), with nroRecibo and dhRecbto; otherwise "" with
        // the batch's rejection, Assinar's code (5301-5303) or the certificate's code.
        public string EnviaNFe2G(string siglaWS, ref string arquivoXML, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, ref string nroRecibo, ref string dhRecbto, ref string NFAssinada, string proxy, string usuario, string senha, string licenca)
        {
            msgDados = msgRetWS = nroRecibo = dhRecbto = NFAssinada = "";
            XElement retorno = EnviarLote("0", arquivoXML, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref NFAssinada);
            if (retorno == null || cStat != 103)
                return "";
            nroRecibo = Valor(retorno, "infRec", "nRec");
            dhRecbto = Valor(retorno, "dhRecbto");
            return NFAssinada;
        }

        // 1 call site(s): src/NFe_DLL/Dll/NFeDLL.cs:157
        // The NF-e got a protocol: returns the nfeProc (NFe + protNFe), also in NFAssinada (the caller writes it
        // to the authorised file and over the input for 100/110/150/301/302), cStat, msgResultado and
        // dhProtocolo from the protNFe. Rejected: "" with NFAssinada = the signed NF-e, the rejection's cStat
        // and xMotivo (the NF-e's or the batch's), Assinar's code (5301-5303) or the certificate's code.
        // nroRecibo: none.
        public string EnviaNFSincrono(string siglaWS, string arquivoXML, string nomeCertificado, string versao, out string msgDados, out string msgRetWS, out int cStat, out string msgResultado, out string nroRecibo, out string dhProtocolo, out string NFAssinada, string proxy, string usuarioProxy, string senha, string licenca)
        {
            msgDados = msgRetWS = msgResultado = nroRecibo = dhProtocolo = NFAssinada = "";
            cStat = 0;
            XElement infProt = EnviarLote("1", arquivoXML, nomeCertificado, versao, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref NFAssinada)
                ?.Element(Ns + "protNFe")?.Element(Ns + "infProt");
            if (infProt == null)
                return "";
            cStat = int.Parse(Valor(infProt, "cStat"));
            msgResultado = Valor(infProt, "xMotivo");
            dhProtocolo = Valor(infProt, "dhRecbto");
            if (Valor(infProt, "nProt") == "")
                return "";
            NFAssinada = NfeProc(NFAssinada, infProt.Parent);
            return NFAssinada;
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/InutilizaNroNF.cs:98
        // inutNFe with infInut signed. 102: returns the procInutNFe (inutNFe + retInutNFe), nProt and its
        // dhRecbto; otherwise "" with the authority's rejection, Assinar's code or the certificate's code.
        // cUF is cdEstado, or the code of siglaWS when cdEstado is not given.
        public string InutilizaNroNF2G(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string cdEstado, string ano, string cnpj, string modelo, string serie, string nrNFIni, string nrNFFim, string justificativa, ref string nProtocoloInut, ref string dProtocoloInut, string proxy, string usuario, string senha, string licenca)
        {
            msgDados = msgRetWS = nProtocoloInut = dProtocoloInut = "";
            string cUF = string.IsNullOrEmpty(cdEstado) ? CodigoUF(siglaWS) : cdEstado, documento = cnpj ?? "";
            string id = "ID" + cUF + ano + documento.PadLeft(14, '0') + modelo + (serie ?? "").PadLeft(3, '0') + (nrNFIni ?? "").PadLeft(9, '0') + (nrNFFim ?? "").PadLeft(9, '0');
            string pedido = Mensagem("inutNFe", versao, new XElement(Ns + "infInut", new XAttribute("Id", id), E("tpAmb", tipoAmbiente), E("xServ", "INUTILIZAR"), E("cUF", cUF),
                E("ano", ano), E(documento.Length == 11 ? "CPF" : "CNPJ", documento), E("mod", modelo), E("serie", serie), E("nNFIni", nrNFIni), E("nNFFin", nrNFFim), E("xJust", justificativa)));
            pedido = Assinar(pedido, "infInut", nomeCertificado, ref cStat, ref msgResultado);
            if (cStat != 5300)
                return "";
            XElement retorno = Chamar(Inutilizacao, pedido, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado);
            if (cStat != 102)
                return "";
            nProtocoloInut = Valor(retorno, "infInut", "nProt");
            dProtocoloInut = Valor(retorno, "infInut", "dhRecbto");
            return Declaracao + "<procInutNFe versao=\"" + versao + "\" xmlns=\"" + Ns.NamespaceName + "\">" + pedido + msgRetWS + "</procInutNFe>";
        }
    }
}
