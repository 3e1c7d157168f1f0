// Stand-in for the tax authority's web services behind NFe_Util_2G: in-process, with in-memory
// state for the life of the process. Each service takes the request message of the public layout
// and answers with the layout's reply message.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace NFe_Util_2G
{
    internal static partial class Autorizador
    {
        private static readonly object trava = new object();
        internal static readonly XNamespace Ns = "http://www.portalfiscal.inf.br/nfe";
        internal static readonly XNamespace Dsig = "http://www.w3.org/2000/09/xmldsig#";
        internal const string VerAplic = "AUTORIZADOR-SIMULADO_4.00";
        private static readonly Dictionary<string, string> ufs = "RO11 AC12 AM13 RR14 PA15 AP16 TO17 MA21 PI22 CE23 RN24 PB25 PE26 AL27 SE28 BA29 MG31 ES32 RJ33 SP35 PR41 SC42 RS43 MS50 MT51 GO52 DF53"
            .Split(' ').ToDictionary(u => u.Substring(0, 2), u => u.Substring(2));
        private static long sequencia;

        /// <summary>An NF-e the authority has authorised (kept by access key in NFes).</summary>
        internal sealed class NFeAutorizada
        {
            /// <summary>NFe: the signed NFe element as received; ProtNFe: its protNFe; Emitente, Destinatario and AutXML: CNPJ or CPF; UF: the emitter's.</summary>
            internal string Chave, NFe, ProtNFe, Protocolo, Recibo, TpAmb, Emitente, UF, Destinatario;
            internal List<string> AutXML;
            /// <summary>100 authorised; the cancellation event sets 101 and Cancelamento (its procEventoNFe).</summary>
            internal int Situacao = 100;
            internal string Cancelamento = "";
        }

        private sealed class Lote { internal string TpAmb, CUF, DhRecbto; internal List<XElement> Protocolos; }
        private sealed class Faixa { internal string Prefixo; internal long Inicio, Fim; }

        internal static readonly Dictionary<string, NFeAutorizada> NFes = new Dictionary<string, NFeAutorizada>();
        private static readonly Dictionary<string, Lote> lotes = new Dictionary<string, Lote>();
        private static readonly List<Faixa> inutilizadas = new List<Faixa>();

        /// <summary>Called (under trava) for each NF-e just authorised.</summary>
        static partial void AoAutorizar(NFeAutorizada nota);

        private static readonly Dictionary<int, string> motivos = new Dictionary<int, string>
        {
            [100] = "Autorizado o uso da NF-e", [101] = "Cancelamento de NF-e homologado", [102] = "Inutilização de número homologado",
            [103] = "Lote recebido com sucesso", [104] = "Lote processado", [106] = "Lote não localizado", [107] = "Serviço em Operação",
            [111] = "Consulta cadastro com uma ocorrência", [204] = "Rejeição: Duplicidade de NF-e",
            [206] = "Rejeição: NF-e já está inutilizada na Base de dados da SEFAZ", [215] = "Rejeição: Falha no schema XML",
            [217] = "Rejeição: NF-e não consta na base de dados da SEFAZ", [236] = "Rejeição: Chave de Acesso com dígito verificador inválido",
            [241] = "Rejeição: Um número da faixa já foi utilizado", [252] = "Rejeição: Ambiente informado diverge do Ambiente de recebimento",
            [256] = "Rejeição: Uma NF-e da faixa já está inutilizada na Base de dados da SEFAZ",
            [259] = "Rejeição: CNPJ da consulta não cadastrado como contribuinte na UF", [261] = "Rejeição: IE da consulta não cadastrada como contribuinte na UF",
            [264] = "Rejeição: CPF da consulta não cadastrado como contribuinte na UF", [297] = "Rejeição: Assinatura difere do calculado",
        };

        /// <summary>A date and time as the public layouts write them (AAAA-MM-DDThh:mm:ssTZD).</summary>
        internal static string DataHora(DateTime momento)
        {
            return momento.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
        }

        /// <summary>The next protocol number: kind of authority (1 state authority, 2 federal), UF code, year, 10-digit sequence.</summary>
        internal static string NovoProtocolo(int tipoAutorizador, string cUF)
        {
            return tipoAutorizador + cUF.PadLeft(2, '0') + DateTime.Now.ToString("yy") + Interlocked.Increment(ref sequencia).ToString("D10");
        }

        /// <summary>The UF's code ("SP" gives "35"); "" for an unknown sigla.</summary>
        internal static string CodigoUF(string sigla)
        {
            return ufs.TryGetValue((sigla ?? "").ToUpperInvariant(), out string codigo) ? codigo : "";
        }

        /// <summary>297 when the document holds no signature or one that does not verify; 0 otherwise.</summary>
        internal static int ConfereAssinatura(XmlDocument documento)
        {
            return AssinaturaXml.Verificar(documento, out _) == AssinaturaXml.Situacao.Valida ? 0 : 297;
        }

        /// <summary>236 when the access key is not 44 digits ending in its mod-11 check digit; 0 otherwise.</summary>
        internal static int ConfereChave(string chave)
        {
            if (chave == null || chave.Length != 44 || chave.Any(c => c < '0' || c > '9'))
                return 236;
            return chave[43] - '0' == DigitoChave(chave) ? 0 : 236;
        }

        /// <summary>The access key's mod-11 check digit over its first 43 digits (weights 2 to 9 from the right).</summary>
        internal static int DigitoChave(string chave)
        {
            int soma = 0;
            for (int i = 0; i < 43; i++)
                soma += (chave[42 - i] - '0') * (2 + i % 8);
            return soma % 11 < 2 ? 0 : 11 - soma % 11;
        }

        /// <summary>252 when the request's tpAmb differs from the environment of the document it refers to; 0 otherwise.</summary>
        internal static int ConfereAmbiente(string tpAmbPedido, string tpAmbDocumento)
        {
            return tpAmbPedido == tpAmbDocumento ? 0 : 252;
        }

        /// <summary>cStat and xMotivo (the public text for the codes of this file unless given).</summary>
        internal static object[] Status(int cStat, string xMotivo = null)
        {
            return new object[] { E("cStat", cStat), E("xMotivo", xMotivo ?? (motivos.TryGetValue(cStat, out string texto) ? texto : "")) };
        }

        /// <summary>An element of the NF-e namespace; null (left out) when the value is null or "".</summary>
        internal static XElement E(string nome, object valor)
        {
            return valor == null || "".Equals(valor) ? null : new XElement(Ns + nome, valor);
        }

        /// <summary>A message of the public layouts: root with versao, in the NF-e namespace.</summary>
        internal static string Mensagem(string raiz, string versao, params object[] conteudo)
        {
            return new XElement(Ns + raiz, new XAttribute("versao", versao ?? ""), conteudo).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>The text found along caminho (NF-e namespace) under no; "" when absent.</summary>
        internal static string Valor(XElement no, params string[] caminho)
        {
            foreach (string nome in caminho)
                no = no?.Element(Ns + nome);
            return no?.Value ?? "";
        }

        internal static XmlDocument Carregar(string xml)
        {
            var documento = new XmlDocument { PreserveWhitespace = true };
            try
            {
                documento.LoadXml(xml);
                return documento;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        private static XElement Ler(string xml)
        {
            XmlDocument documento = Carregar(xml);
            return documento == null ? null : XElement.Parse(documento.DocumentElement.OuterXml);
        }

        // The key's year, emitter, model and series (as a voided range is kept) and its number.
        private static string Prefixo(string chave) => chave.Substring(2, 2) + chave.Substring(6, 19);
        private static long Numero(string chave) => long.Parse(chave.Substring(25, 9));

        /// <summary>
        /// NFeAutorizacao4: enviNFe → retEnviNFe. Each NF-e is checked and authorised at once; indSinc 1
        /// answers 104 with the protNFe, indSinc 0 answers 103 with the receipt (its result kept for
        /// retConsReciNFe). The receipt (nRec): the UF code and a 13-digit sequence.
        /// </summary>
        internal static string Autorizacao(string enviNFe)
        {
            XmlDocument lote = Carregar(enviNFe);
            List<XmlElement> nfes = lote?.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "NFe").ToList() ?? new List<XmlElement>();
            string dh = DataHora(DateTime.Now), ns = Ns.NamespaceName;
            if (nfes.Count == 0)
                return Mensagem("retEnviNFe", "4.00", E("verAplic", VerAplic), Status(215), E("dhRecbto", dh));
            string tpAmb = nfes[0]["infNFe", ns]?["ide", ns]?["tpAmb", ns]?.InnerText, cUF = nfes[0]["infNFe", ns]?["ide", ns]?["cUF", ns]?.InnerText ?? "";
            bool sincrono = lote.DocumentElement["indSinc", ns]?.InnerText == "1";
            lock (trava)
            {
                string nRec = cUF.PadLeft(2, '0') + Interlocked.Increment(ref sequencia).ToString("D13");
                List<XElement> protocolos = nfes.Select(nfe => Autorizar(nfe, nRec, dh)).ToList();
                lotes[nRec] = new Lote { TpAmb = tpAmb, CUF = cUF, DhRecbto = dh, Protocolos = protocolos };
                return Mensagem("retEnviNFe", "4.00", E("tpAmb", tpAmb), E("verAplic", VerAplic), Status(sincrono ? 104 : 103), E("cUF", cUF), E("dhRecbto", dh),
                    sincrono ? (object)protocolos : new XElement(Ns + "infRec", E("nRec", nRec), E("tMed", 1)));
            }
        }

        // One NF-e of a batch: the checks in the order of the public rules, then the protocol.
        private static XElement Autorizar(XmlElement elemento, string nRec, string dh)
        {
            var documento = new XmlDocument { PreserveWhitespace = true };
            documento.AppendChild(documento.ImportNode(elemento, true));
            XElement nfe = XElement.Parse(elemento.OuterXml, LoadOptions.PreserveWhitespace), inf = nfe.Element(Ns + "infNFe");
            string id = (string)inf?.Attribute("Id") ?? "", chave = id.StartsWith("NFe") ? id.Substring(3) : id;
            string tpAmb = Valor(inf, "ide", "tpAmb"), xMotivo = null, nProt = null;
            int cStat = inf == null ? 215 : ConfereAssinatura(documento);
            if (cStat == 0)
                cStat = ConfereChave(chave);
            if (cStat == 0 && NFes.TryGetValue(chave, out NFeAutorizada anterior))
            {
                cStat = 204;
                xMotivo = motivos[204] + " [nRec:" + anterior.Recibo + "]";
            }
            if (cStat == 0 && inutilizadas.Any(f => f.Prefixo == Prefixo(chave) && f.Inicio <= Numero(chave) && Numero(chave) <= f.Fim))
                cStat = 206;
            if (cStat == 0)
            {
                cStat = 100;
                nProt = NovoProtocolo(1, Valor(inf, "ide", "cUF"));
            }
            var protNFe = new XElement(Ns + "protNFe", new XAttribute("versao", "4.00"),
                new XElement(Ns + "infProt", nProt == null ? null : new XAttribute("Id", "ID" + nProt), E("tpAmb", tpAmb), E("verAplic", VerAplic), E("chNFe", chave),
                    E("dhRecbto", dh), E("nProt", nProt), E("digVal", nfe.Descendants(Dsig + "DigestValue").FirstOrDefault()?.Value), Status(cStat, xMotivo)));
            if (nProt != null)
            {
                // CNPJ and CPF exclude each other, so their joined text is the one given.
                var nota = new NFeAutorizada
                {
                    Chave = chave, NFe = elemento.OuterXml, ProtNFe = protNFe.ToString(SaveOptions.DisableFormatting), Protocolo = nProt, Recibo = nRec, TpAmb = tpAmb,
                    Emitente = Valor(inf, "emit", "CNPJ") + Valor(inf, "emit", "CPF"), UF = Valor(inf, "emit", "enderEmit", "UF"),
                    Destinatario = Valor(inf, "dest", "CNPJ") + Valor(inf, "dest", "CPF"),
                    AutXML = inf.Elements(Ns + "autXML").Select(a => Valor(a, "CNPJ") + Valor(a, "CPF")).ToList(),
                };
                NFes[chave] = nota;
                AoAutorizar(nota);
            }
            return protNFe;
        }

        /// <summary>NFeRetAutorizacao4: consReciNFe → retConsReciNFe (104 with the batch's protNFe; 106 unknown receipt; 252).</summary>
        internal static string RetAutorizacao(string consReciNFe)
        {
            XElement pedido = Ler(consReciNFe);
            string tpAmb = Valor(pedido, "tpAmb"), nRec = Valor(pedido, "nRec");
            lock (trava)
            {
                lotes.TryGetValue(nRec, out Lote lote);
                int cStat = lote == null ? 106 : ConfereAmbiente(tpAmb, lote.TpAmb);
                return Mensagem("retConsReciNFe", "4.00", E("tpAmb", tpAmb), E("verAplic", VerAplic), E("nRec", nRec), Status(cStat == 0 ? 104 : cStat),
                    E("cUF", lote?.CUF), E("dhRecbto", lote?.DhRecbto), cStat == 0 ? lote.Protocolos : null);
            }
        }

        /// <summary>NFeConsultaProtocolo4: consSitNFe → retConsSitNFe (100 or 101 with protNFe, 101 also with the cancellation; 217, 236, 252).</summary>
        internal static string ConsultaProtocolo(string consSitNFe)
        {
            XElement pedido = Ler(consSitNFe);
            string tpAmb = Valor(pedido, "tpAmb"), chave = Valor(pedido, "chNFe");
            lock (trava)
            {
                NFes.TryGetValue(chave, out NFeAutorizada nota);
                int cStat = ConfereChave(chave);
                if (cStat == 0)
                    cStat = nota == null ? 217 : ConfereAmbiente(tpAmb, nota.TpAmb);
                if (cStat == 0)
                    cStat = nota.Situacao;
                else
                    nota = null;
                return Mensagem("retConsSitNFe", "4.00", E("tpAmb", tpAmb), E("verAplic", VerAplic), Status(cStat), E("cUF", chave.Length == 44 ? chave.Substring(0, 2) : null),
                    E("dhRecbto", DataHora(DateTime.Now)), E("chNFe", chave), nota == null ? null : XElement.Parse(nota.ProtNFe),
                    nota == null || nota.Cancelamento == "" ? null : XElement.Parse(nota.Cancelamento));
            }
        }

        /// <summary>NFeStatusServico4: consStatServ → retConsStatServ (107, or 215 for an unknown cUF). tMed: answers are at once, 1 s.</summary>
        internal static string StatusServico(string consStatServ)
        {
            XElement pedido = Ler(consStatServ);
            string cUF = Valor(pedido, "cUF");
            int cStat = ufs.ContainsValue(cUF) ? 107 : 215;
            return Mensagem("retConsStatServ", "4.00", E("tpAmb", Valor(pedido, "tpAmb")), E("verAplic", VerAplic), Status(cStat), E("cUF", cUF),
                E("dhRecbto", DataHora(DateTime.Now)), cStat == 107 ? E("tMed", 1) : null);
        }

        /// <summary>
        /// CadConsultaCadastro4: ConsCad → retConsCad. The registry is made of the emitters of the NF-e
        /// authorised (the latest NF-e gives the data): 111 with infCad (cSit 1 enabled, indCredNFe 1
        /// accredited, indCredCTe 4 not given), or 261 / 259 / 264 for an unknown IE / CNPJ / CPF in the UF.
        /// </summary>
        internal static string ConsultaCadastro(string consCad)
        {
            XElement infCons = Ler(consCad)?.Element(Ns + "infCons");
            XElement documento = infCons?.Elements().FirstOrDefault(e => new[] { "IE", "CNPJ", "CPF" }.Contains(e.Name.LocalName));
            string uf = Valor(infCons, "UF"), tipo = documento?.Name.LocalName ?? "CNPJ", numero = documento?.Value ?? "";
            XElement emit;
            lock (trava)
                emit = NFes.Values.Where(n => n.UF == uf).Select(n => XElement.Parse(n.NFe).Element(Ns + "infNFe").Element(Ns + "emit"))
                    .LastOrDefault(e => numero != "" && Valor(e, tipo) == numero);
            int cStat = emit != null ? 111 : tipo == "IE" ? 261 : tipo == "CPF" ? 264 : 259;
            XElement infCad = emit == null ? null : new XElement(Ns + "infCad", E("IE", Valor(emit, "IE")), E("CNPJ", Valor(emit, "CNPJ")), E("CPF", Valor(emit, "CPF")),
                E("UF", uf), E("cSit", 1), E("indCredNFe", 1), E("indCredCTe", 4), E("xNome", Valor(emit, "xNome")), E("xFant", Valor(emit, "xFant")),
                new XElement(Ns + "ender", emit.Element(Ns + "enderEmit")?.Elements().Where(e => !new[] { "UF", "cPais", "xPais", "fone" }.Contains(e.Name.LocalName))));
            return Mensagem("retConsCad", "2.00", new XElement(Ns + "infCons", E("verAplic", VerAplic), Status(cStat), E("UF", uf), E(tipo, numero),
                E("dhCons", DataHora(DateTime.Now)), E("cUF", CodigoUF(uf)), infCad));
        }

        /// <summary>
        /// NFeInutilizacao4: inutNFe (infInut signed) → retInutNFe: 102 with nProt; 215 (numbers not
        /// numeric or the range reversed), 297, 256 (overlaps a voided range), 241 (holds an authorised number).
        /// </summary>
        internal static string Inutilizacao(string inutNFe)
        {
            XmlDocument documento = Carregar(inutNFe);
            XElement inf = documento == null ? null : XElement.Parse(documento.DocumentElement.OuterXml).Element(Ns + "infInut");
            bool numeros = long.TryParse(Valor(inf, "nNFIni"), out long inicio) & long.TryParse(Valor(inf, "nNFFin"), out long fim) && inicio <= fim;
            int cStat = !numeros ? 215 : ConfereAssinatura(documento);
            var faixa = new Faixa
            {
                Prefixo = Valor(inf, "ano") + (Valor(inf, "CNPJ") + Valor(inf, "CPF")).PadLeft(14, '0') + Valor(inf, "mod") + Valor(inf, "serie").PadLeft(3, '0'),
                Inicio = inicio, Fim = fim,
            };
            string nProt = null;
            lock (trava)
            {
                if (cStat == 0 && inutilizadas.Any(f => f.Prefixo == faixa.Prefixo && f.Inicio <= fim && inicio <= f.Fim))
                    cStat = 256;
                if (cStat == 0 && NFes.Keys.Any(k => Prefixo(k) == faixa.Prefixo && inicio <= Numero(k) && Numero(k) <= fim))
                    cStat = 241;
                if (cStat == 0)
                {
                    cStat = 102;
                    nProt = NovoProtocolo(1, Valor(inf, "cUF"));
                    inutilizadas.Add(faixa);
                }
            }
            return Mensagem("retInutNFe", "4.00", new XElement(Ns + "infInut", nProt == null ? null : new XAttribute("Id", "ID" + nProt), E("tpAmb", Valor(inf, "tpAmb")),
                E("verAplic", VerAplic), Status(cStat), inf?.Elements().Where(e => !new[] { "tpAmb", "xServ", "xJust" }.Contains(e.Name.LocalName)),
                E("dhRecbto", DataHora(DateTime.Now)), E("nProt", nProt)));
        }
    }
}
