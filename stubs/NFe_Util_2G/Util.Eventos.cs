// Stand-in for the outside library NFe_Util_2G (class Util): NF-e events.
// Only the members that src/ calls, with the signatures its callers need. Each member builds the
// detEvento of its event per the public layout and sends it through EnviarEvento; unless the layout
// says otherwise, cOrgao is the UF of the key and the author is the emitter in the key.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using static NFe_Util_2G.Autorizador;

namespace NFe_Util_2G
{
    public partial class Util
    {
        private const string CondUsoCCe = "A Carta de Correção é disciplinada pelo § 1º-A do art. 7º do Convênio S/N, de 15 de dezembro de 1970 e pode ser utilizada para "
            + "regularização de erro ocorrido na emissão de documento fiscal, desde que o erro não esteja relacionado com: I - as variáveis que determinam o valor "
            + "do imposto tais como: base de cálculo, alíquota, diferença de preço, quantidade, valor da operação ou da prestação; II - a correção de dados "
            + "cadastrais que implique mudança do remetente ou do destinatário; III - a data de emissão ou de saída.";
        private const string CondUsoAtorInter = "O emitente ou destinatário da NF-e, declara que permite o transportador declarado no campo CNPJ/CPF deste evento a "
            + "autorizar os transportadores subcontratados ou redespachados a terem acesso ao download da NF-e";

        /// <summary>
        /// Sends one event: the envEvento batch with one evento whose infEvento (Id "ID" + tpEvento + key
        /// + two-digit sequence, cOrgao, tpAmb, the author's CNPJ or CPF (11 digits), chNFe, dhEvento
        /// (now when not given), tpEvento, nSeqEvento, verEvento = versao, and detEvento holding
        /// detalhe, inserted as given in the NF-e namespace) is signed with the certificate.
        /// Registered (135, 136, 155): returns the procEventoNFe (evento + retEvento) with nProt and
        /// dhRegEvento. Otherwise "" with the rejection (the retEvento's, or the batch's), Assinar's code
        /// (5301: detalhe is not well-formed) or the certificate's. msgDados = the request, msgRetWS = the reply.
        /// </summary>
        internal string EnviarEvento(string cOrgao, int tpAmb, string nomeCertificado, string autor, string chNFe, string dhEvento, string tpEvento, int nSeqEvento, string versao,
            string detalhe, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, ref string nProt, ref string dhRegEvento)
        {
            msgDados = msgRetWS = nProt = dhRegEvento = "";
            autor = autor ?? "";
            string pedido = "<envEvento" + A("versao", versao) + A("xmlns", Ns.NamespaceName) + ">" + C("idLote", DateTime.Now.ToString("yyMMddHHmmssfff"))
                + "<evento" + A("versao", versao) + "><infEvento" + A("Id", "ID" + tpEvento + chNFe + nSeqEvento.ToString("D2")) + ">" + C("cOrgao", cOrgao) + C("tpAmb", tpAmb)
                + C(autor.Length == 11 ? "CPF" : "CNPJ", autor) + C("chNFe", chNFe) + C("dhEvento", string.IsNullOrEmpty(dhEvento) ? DataHora(DateTime.Now) : dhEvento)
                + C("tpEvento", tpEvento) + C("nSeqEvento", nSeqEvento) + C("verEvento", versao) + "<detEvento" + A("versao", versao) + ">" + detalhe
                + "</detEvento></infEvento></evento></envEvento>";
            pedido = Assinar(pedido, "infEvento", nomeCertificado, ref cStat, ref msgResultado);
            if (cStat != 5300)
                return "";
            XElement infEvento = Chamar(RecepcaoEvento, pedido, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado).Element(Ns + "retEvento")?.Element(Ns + "infEvento");
            if (infEvento == null)
                return "";
            cStat = int.Parse(Valor(infEvento, "cStat"));
            msgResultado = Valor(infEvento, "xMotivo");
            if (cStat != 135 && cStat != 136 && cStat != 155)
                return "";
            nProt = Valor(infEvento, "nProt");
            dhRegEvento = Valor(infEvento, "dhRegEvento");
            return Declaracao + ProcEventoNFe(Carregar(pedido).DocumentElement["evento", Ns.NamespaceName].OuterXml, infEvento.Parent);
        }

        // An attribute and an element as text ("" for an element without value).
        private static string A(string nome, string valor) => " " + nome + "=\"" + new XText(valor ?? "").ToString().Replace("\"", "&quot;") + "\"";
        private static string C(string nome, object valor) => valor == null || "".Equals(valor) ? "" : new XElement(nome, valor).ToString(SaveOptions.DisableFormatting);

        private static string OrgaoDaChave(string chave) => (chave ?? "").Length >= 2 ? chave.Substring(0, 2) : "";
        private static string EmitenteDaChave(string chave) => (chave ?? "").Length >= 20 ? chave.Substring(6, 14) : "";
        private static string Gps(double valor) => valor.ToString("0.000000", CultureInfo.InvariantCulture);

        // The text without accents (and § spelt out), for textoAcentuado 0.
        private static string SemAcento(string texto)
        {
            return new string((texto ?? "").Normalize(NormalizationForm.FormKD).Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray())
                .Replace("§", "paragrafo");
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/CancelaNFeEv.cs:63
        // Cancellation 110111 (nSeqEvento 1). The authority needs the NF-e authorised with that protocol
        // (494 unknown, 222 another protocol, 573 already cancelled) and then answers 101 for it.
        public string CancelaNFEvento(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveNFe, string nProtocolo, string justificativa, string dhEvento, ref string nProtocoloCanc, ref string dProtocoloCanc, string proxy, string usuario, string senha, string licenca)
        {
            return EnviarEvento(OrgaoDaChave(chaveNFe), tipoAmbiente, nomeCertificado, EmitenteDaChave(chaveNFe), chaveNFe, dhEvento, "110111", 1, versao,
                C("descEvento", "Cancelamento") + C("nProt", nProtocolo) + C("xJust", justificativa), ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nProtocoloCanc, ref dProtocoloCanc);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeEnviaAtorInter.cs:54
        // Interested actor 110150: autXML with the authorised CNPJ/CPF; xCondUso only with tpAutorizacao 1.
        public string EnviaAtorInter(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveNFe, string CNPJCPFAutor, string dhEvento, string orgaoAutor, int tpAutor, string verAplic, string CNPJCPFAutorizado, int tpAutorizacao, int nroSeqEvento, ref string nroProtocolo, ref string dhProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            string autorizado = C((CNPJCPFAutorizado ?? "").Length == 11 ? "CPF" : "CNPJ", CNPJCPFAutorizado);
            return EnviarEvento(OrgaoDaChave(chaveNFe), tipoAmbiente, nomeCertificado, CNPJCPFAutor, chaveNFe, dhEvento, "110150", nroSeqEvento, versao,
                C("descEvento", "Ator interessado na NF-e") + C("cOrgaoAutor", orgaoAutor) + C("tpAutor", tpAutor) + C("verAplic", verAplic) + "<autXML>" + autorizado + "</autXML>"
                + C("tpAutorizacao", tpAutorizacao) + (tpAutorizacao == 1 ? C("xCondUso", CondUsoAtorInter) : ""),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nroProtocolo, ref dhProtocolo);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeEnviaCancCENFe.cs:48
        // Cancellation of a delivery proof 110131; the authority needs the 110130 with protocol nProtEvento (650).
        public string EnviaCancCENFe(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveNFe, string dhEvento, int nroCENFe, string verAplic, string nProtEvento, ref string nroProtocolo, ref string dhProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            return EnviarEvento(OrgaoDaChave(chaveNFe), tipoAmbiente, nomeCertificado, EmitenteDaChave(chaveNFe), chaveNFe, dhEvento, "110131", nroCENFe, versao,
                C("descEvento", "Cancelamento Comprovante de Entrega da NF-e") + C("cOrgaoAutor", OrgaoDaChave(chaveNFe)) + C("tpAutor", 1) + C("verAplic", verAplic)
                + C("nProtEvento", nProtEvento), ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nroProtocolo, ref dhProtocolo);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/CancelaECONFNFe.cs:72
        // Cancellation of a payment conciliation 110751; the authority needs the 110750 with protocol nProtECONF (650).
        public string EnviaCancECONF(string siglaWS, int tpAmb, string nmCertificado, string versao, ref string retMsgDados, ref string retMsgRetWS, ref int cStat, ref string retMsgResultado, string chNFe, string nProtECONF, string dhEvento, int nSeqCancelaECONF, string verAplic, ref string nProtocolo, ref string dProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            return EnviarEvento(OrgaoDaChave(chNFe), tpAmb, nmCertificado, EmitenteDaChave(chNFe), chNFe, dhEvento, "110751", nSeqCancelaECONF, versao,
                C("descEvento", "Cancelamento Conciliação Financeira") + C("verAplic", verAplic) + C("nProtEvento", nProtECONF),
                ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado, ref nProtocolo, ref dProtocolo);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/CancelaEnvioIENFe.cs:49
        // Cancellation of a failed delivery 110193; the authority needs the 110192 with protocol nrProtEventoIE (650).
        public string EnviaCancIENFe(string siglaWS, int tpAmb, string nmCertificado, string versao, ref string retMsgDados, ref string retMsgRetWS, ref int cStat, ref string retMsgResultado, string CNPJCPFAutor, string chNFe, string dhEvento, int nSeqCancIENFe, string verAplic, string nrProtEventoIE, ref string retNroProtocolo, ref string dProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            return EnviarEvento(OrgaoDaChave(chNFe), tpAmb, nmCertificado, CNPJCPFAutor, chNFe, dhEvento, "110193", nSeqCancIENFe, versao,
                C("descEvento", "Cancelamento Insucesso na Entrega da NF-e") + C("cOrgaoAutor", OrgaoDaChave(chNFe)) + C("tpAutor", 1) + C("verAplic", verAplic)
                + C("nProtEvento", nrProtEventoIE), ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado, ref retNroProtocolo, ref dProtocolo);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/EnviaCancPedProrrog.cs:82
        // Cancellation of an extension request, TpEvento 111502/111503: the authority needs the
        // 111500/111501 with that Id (IdPedidoCancelado) and protocol (nProt) (650).
        public string EnviaCancPedProrrog(string SiglaWS, int TipoAmbiente, string NomeCertificado, string Versao, ref string MsgDados, ref string MsgRetWS, ref int cStat, ref string MsgResultado, string ChaveNFe, string TpEvento, string IdPedidoCancelado, string nProt, int TextoAcentuado, int NroSeq, string DataEvento, ref string RetNroProtocolo, ref string RetDhProtocolo, string Proxy, string Usuario, string Senha, string Licenca)
        {
            string descricao = "Cancelamento de Pedido de Prorrogação";
            return EnviarEvento(OrgaoDaChave(ChaveNFe), TipoAmbiente, NomeCertificado, EmitenteDaChave(ChaveNFe), ChaveNFe, DataEvento, TpEvento, NroSeq, Versao,
                C("descEvento", TextoAcentuado == 0 ? SemAcento(descricao) : descricao) + C("idPedidoCancelado", IdPedidoCancelado) + C("nProt", nProt),
                ref MsgDados, ref MsgRetWS, ref cStat, ref MsgResultado, ref RetNroProtocolo, ref RetDhProtocolo);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/EnviaCCe.cs:49
        // Correction letter 110110 (dhEvento = dataCorrecao): xCorrecao and the layout's xCondUso,
        // without accents when textoAcentuado is 0.
        public string EnviaCCe2G(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveNFe, string textoCorrecao, int textoAcentuado, int nSeqEvento, string dataCorrecao, ref string nroProtocolo, ref string dhProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            string detalhe = C("descEvento", "Carta de Correção") + C("xCorrecao", textoCorrecao) + C("xCondUso", CondUsoCCe);
            return EnviarEvento(OrgaoDaChave(chaveNFe), tipoAmbiente, nomeCertificado, EmitenteDaChave(chaveNFe), chaveNFe, dataCorrecao, "110110", nSeqEvento, versao,
                textoAcentuado == 0 ? SemAcento(detalhe) : detalhe, ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nroProtocolo, ref dhProtocolo);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/NFeEnviaCENFe.cs:101
        // Delivery proof 110130: chave is hashComprovante, dhEvento is dhHashComprovante.
        public string EnviaCENFE(string SiglaWS, int TipoAmbiente, string NomeCertificado, string Versao, ref string MsgDados, ref string MsgRetWS, ref int cStat, ref string MsgResultado, string ChaveNFe, string DhEvento, int NroCENFe, string VerAplic, string DhEntrega, string NDoc, string xNome, double LatGPS, double LongGPS, string chave, string dhEvento, ref string NroProtocolo, ref string DhProtocolo, string Proxy, string Usuario, string Senha, string Licenca)
        {
            return EnviarEvento(OrgaoDaChave(ChaveNFe), TipoAmbiente, NomeCertificado, EmitenteDaChave(ChaveNFe), ChaveNFe, DhEvento, "110130", NroCENFe, Versao,
                C("descEvento", "Comprovante de Entrega da NF-e") + C("cOrgaoAutor", OrgaoDaChave(ChaveNFe)) + C("tpAutor", 1) + C("verAplic", VerAplic) + C("dhEntrega", DhEntrega)
                + C("nDoc", NDoc) + C("xNome", xNome) + C("latGPS", Gps(LatGPS)) + C("longGPS", Gps(LongGPS)) + C("hashComprovante", chave) + C("dhHashComprovante", dhEvento),
                ref MsgDados, ref MsgRetWS, ref cStat, ref MsgResultado, ref NroProtocolo, ref DhProtocolo);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/EnviaECONFNFe.cs:67
        // Payment conciliation 110750: the caller's detPag inserted as given.
        public string EnviaECONF(string siglaWS, int tpAmb, string nmCertificado, string versao, ref string retMsgDados, ref string retMsgRetWS, ref int cStat, ref string retMsgResultado, string chNFe, string detPag, string dhEvento, int nSeqECONF, string verAplic, ref string nProtocolo, ref string dProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            return EnviarEvento(OrgaoDaChave(chNFe), tpAmb, nmCertificado, EmitenteDaChave(chNFe), chNFe, dhEvento, "110750", nSeqECONF, versao,
                C("descEvento", "ECONF") + C("verAplic", verAplic) + detPag, ref retMsgDados, ref retMsgRetWS, ref cStat, ref retMsgResultado, ref nProtocolo, ref dProtocolo);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/EnviaEPEC.cs:76
        // EPEC 110140 to the national environment (cOrgao 91), with the fields the layout takes from the
        // NF-e given (its content): 136 registered without the NF-e. listaChaveNFePendentes: the author's
        // other EPEC keys still without an NF-e (chNFePend), comma-separated. 5301: not an NF-e XML.
        public string EnviaEPEC(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string arquivoXMLOrigem, string dhEvento, ref string nProtocoloEPEC, ref string dhProtocoloEPEC, ref string listaChaveNFePendentes, string proxy, string usuario, string senha, string licenca)
        {
            msgDados = msgRetWS = nProtocoloEPEC = dhProtocoloEPEC = listaChaveNFePendentes = "";
            XmlDocument documento = Carregar(arquivoXMLOrigem ?? "");
            XElement inf = documento == null ? null : XElement.Parse(documento.DocumentElement.OuterXml).DescendantsAndSelf(Ns + "infNFe").FirstOrDefault();
            if (inf == null)
            {
                cStat = 5301;
                msgResultado = "O XML informado não é uma NF-e.";
                return "";
            }
            XElement emit = inf.Element(Ns + "emit"), dest = inf.Element(Ns + "dest");
            string[] total = { "vNF", "vICMS", "vST" };
            string proc = EnviarEvento("91", tipoAmbiente, nomeCertificado, Valor(emit, "CNPJ") + Valor(emit, "CPF"), ((string)inf.Attribute("Id") ?? "").Replace("NFe", ""), dhEvento,
                "110140", 1, versao, C("descEvento", "EPEC") + C("cOrgaoAutor", Valor(inf, "ide", "cUF")) + C("tpAutor", 1) + C("verAplic", Valor(inf, "ide", "verProc"))
                + C("dhEmi", Valor(inf, "ide", "dhEmi")) + C("tpNF", Valor(inf, "ide", "tpNF")) + C("IE", Valor(emit, "IE")) + "<dest>" + C("UF", Valor(dest, "enderDest", "UF"))
                + string.Concat(new[] { "CNPJ", "CPF", "idEstrangeiro", "IE" }.Select(campo => C(campo, Valor(dest, campo))))
                + string.Concat(total.Select(campo => C(campo, Valor(inf, "total", "ICMSTot", campo)))) + "</dest>",
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref nProtocoloEPEC, ref dhProtocoloEPEC);
            if (proc != "")
                listaChaveNFePendentes = string.Join(",", XElement.Parse(msgRetWS).Descendants(Ns + "chNFePend").Select(e => e.Value));
            return proc;
        }

        // 1 call site(s): src/Garlerex/Servicos/NFe/EnviaIENFe.cs:102
        // Failed delivery 110192: s is hashTentativaEntrega, time is dhHashTentativaEntrega.
        public string EnviaIENFe(string SiglaWS, int TipoAmbiente, string NomeCertificado, string Versao, ref string MsgDados, ref string MsgRetWS, ref int cStat, ref string MsgResultado, string CNPJAutor, string ChaveNFe, string DhEvento, int NSeqIENFe, string VerAplic, string DhTentativaEntrega, int NroTentativa, int TpMotivo, string Justificativa, double LatGPS, double LongGPS, string s, string time, ref string NroProtocolo, ref string DhProtocolo, string Proxy, string Usuario, string Senha, string Licenca)
        {
            return EnviarEvento(OrgaoDaChave(ChaveNFe), TipoAmbiente, NomeCertificado, CNPJAutor, ChaveNFe, DhEvento, "110192", NSeqIENFe, Versao,
                C("descEvento", "Insucesso na Entrega da NF-e") + C("cOrgaoAutor", OrgaoDaChave(ChaveNFe)) + C("tpAutor", 1) + C("verAplic", VerAplic)
                + C("dhTentativaEntrega", DhTentativaEntrega) + C("nTentativa", NroTentativa) + C("tpMotivo", TpMotivo) + C("xJustMotivo", Justificativa)
                + C("latGPS", Gps(LatGPS)) + C("longGPS", Gps(LongGPS)) + C("hashTentativaEntrega", s) + C("dhHashTentativaEntrega", time),
                ref MsgDados, ref MsgRetWS, ref cStat, ref MsgResultado, ref NroProtocolo, ref DhProtocolo);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/EnviaManDest.cs:71
        // Recipient's acknowledgement to the national environment (cOrgao 91): tpEvent 0 confirmation
        // 210200, 1 awareness 210210, 2 unknown operation 210220, 3 operation not carried out 210240
        // (with xJust). 136 when the NF-e is unknown there; another tpEvent is refused by the authority (215).
        public string EnviaManDest2(string siglaWS, int tpAmb, string nmCertif, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResul, string chNFe, string CNPJAutor, string dhEvent, int tpEvent, int seqEvent, string justific, ref string numProt, ref string dataHoraProt, string proxy, string usu, string pw, string lic)
        {
            string[] tipos = { "210200", "210210", "210220", "210240" };
            string[] descricoes = { "Confirmacao da Operacao", "Ciencia da Operacao", "Desconhecimento da Operacao", "Operacao nao Realizada" };
            bool conhecido = tpEvent >= 0 && tpEvent < tipos.Length;
            return EnviarEvento("91", tpAmb, nmCertif, CNPJAutor, chNFe, dhEvent, conhecido ? tipos[tpEvent] : tpEvent.ToString(), seqEvent, versao,
                (conhecido ? C("descEvento", descricoes[tpEvent]) : "") + (tpEvent == 3 ? C("xJust", justific) : ""),
                ref msgDados, ref msgRetWS, ref cStat, ref msgResul, ref numProt, ref dataHoraProt);
        }

        // 1 call site(s): src/NFeGarlerex/Servicos/EnviaPedProrrog.cs:88
        // Extension request, tpEvento 111500 (first term) or 111501 (second): nProt (the NF-e's
        // protocol, else 222) and the itemPedido list inserted as given.
        public string EnviaPedProrrog(string siglaWS, int tipoAmbiente, string nomeCertificado, string versao, ref string msgDados, ref string msgRetWS, ref int cStat, ref string msgResultado, string chaveNFe, string nProt, string itensPedido, string tpEvento, int textoAcentuado, int nroSeq, string dataEvento, ref string retNroProtocolo, ref string retDhProtocolo, string proxy, string usuario, string senha, string licenca)
        {
            string descricao = "Pedido de Prorrogação";
            return EnviarEvento(OrgaoDaChave(chaveNFe), tipoAmbiente, nomeCertificado, EmitenteDaChave(chaveNFe), chaveNFe, dataEvento, tpEvento, nroSeq, versao,
                C("descEvento", textoAcentuado == 0 ? SemAcento(descricao) : descricao) + C("nProt", nProt) + itensPedido,
                ref msgDados, ref msgRetWS, ref cStat, ref msgResultado, ref retNroProtocolo, ref retDhProtocolo);
        }
    }
}
