// Stand-in for the tax authority's event reception (NFeRecepcaoEvento4 and the national
// environment's RecepcaoEvento): envEvento → retEnvEvento with one retEvento per evento, and the
// events registered by access key.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace NFe_Util_2G
{
    internal static partial class Autorizador
    {
        /// <summary>An event the authority has registered (kept by access key in Eventos).</summary>
        internal sealed class EventoRegistrado
        {
            /// <summary>Id: the infEvento's ("ID" + tpEvento + key + sequence); Autor: CNPJ or CPF; ProcEventoNFe: evento + retEvento.</summary>
            internal string Chave, Id, TpEvento, NProt, DhRegEvento, Autor, ProcEventoNFe;
            internal int NSeqEvento;
        }

        internal static readonly Dictionary<string, List<EventoRegistrado>> Eventos = new Dictionary<string, List<EventoRegistrado>>();

        /// <summary>Called (under trava) for each event just registered; nota is null when the NF-e is unknown (136).</summary>
        static partial void AoRegistrarEvento(EventoRegistrado evento, NFeAutorizada nota);

        // Codes chosen for the events (the public texts; 650 is this stand-in's own choice).
        private static readonly Dictionary<int, string> motivosEvento = new Dictionary<int, string>
        {
            [128] = "Lote de Evento Processado", [135] = "Evento registrado e vinculado a NF-e", [136] = "Evento registrado, mas não vinculado a NF-e",
            [222] = "Rejeição: Protocolo de Autorização de Uso difere do cadastrado", [494] = "Rejeição: Chave de Acesso inexistente",
            [573] = "Rejeição: Duplicidade de Evento", [650] = "Rejeição: Evento a ser cancelado não localizado para a NF-e",
        };

        /// <summary>
        /// The rules of each event type, checked after the common ones: from the detEvento, the NF-e
        /// (null when unknown) and the events already registered for its key, 0 or the rejection.
        /// An event that cancels another names it by its protocol (nProtEvento) or its Id.
        /// </summary>
        private static readonly Dictionary<string, Func<XElement, NFeAutorizada, List<EventoRegistrado>, int>> regras =
            new Dictionary<string, Func<XElement, NFeAutorizada, List<EventoRegistrado>, int>>
        {
            ["110111"] = (det, nota, eventos) => Valor(det, "nProt") == nota?.Protocolo ? 0 : 222,
            ["111500"] = (det, nota, eventos) => Valor(det, "nProt") == nota?.Protocolo ? 0 : 222,
            ["111501"] = (det, nota, eventos) => Valor(det, "nProt") == nota?.Protocolo ? 0 : 222,
            ["110001"] = (det, nota, eventos) => Registrado(eventos, Valor(det, "tpEventoAut"), Valor(det, "nProtEvento")),
            ["110131"] = (det, nota, eventos) => Registrado(eventos, "110130", Valor(det, "nProtEvento")),
            ["110193"] = (det, nota, eventos) => Registrado(eventos, "110192", Valor(det, "nProtEvento")),
            ["110751"] = (det, nota, eventos) => Registrado(eventos, "110750", Valor(det, "nProtEvento")),
            ["111502"] = (det, nota, eventos) => Registrado(eventos, "111500", Valor(det, "nProt"), Valor(det, "idPedidoCancelado")),
            ["111503"] = (det, nota, eventos) => Registrado(eventos, "111501", Valor(det, "nProt"), Valor(det, "idPedidoCancelado")),
        };

        // 0 when an event of the type with that protocol (and Id, when given) is registered; 650 otherwise.
        private static int Registrado(List<EventoRegistrado> eventos, string tpEvento, string nProt, string id = null)
        {
            return eventos.Any(e => e.TpEvento == tpEvento && e.NProt == nProt && (id == null || e.Id == id)) ? 0 : 650;
        }

        private static object[] StatusEvento(int cStat)
        {
            return Status(cStat, motivosEvento.TryGetValue(cStat, out string texto) ? texto : null);
        }

        /// <summary>The procEventoNFe of an event: the evento as signed and its retEvento.</summary>
        internal static string ProcEventoNFe(string evento, XElement retEvento)
        {
            return "<procEventoNFe versao=\"" + (string)retEvento.Attribute("versao") + "\" xmlns=\"" + Ns.NamespaceName + "\">" + evento
                + retEvento.ToString(SaveOptions.DisableFormatting) + "</procEventoNFe>";
        }

        /// <summary>
        /// RecepcaoEvento: envEvento → retEnvEvento (128, or 215 without an evento). Each evento is
        /// checked in the order of the public rules: 215 (its Id differs from its fields), 297, 236,
        /// 494 (NF-e unknown; an event to the national environment, cOrgao 91, is then registered
        /// with 136), 252, 573 (type and sequence already registered), the type's rule; then 135.
        /// EPEC's retEvento lists the author's other EPEC still without an NF-e (chNFePend).
        /// </summary>
        internal static string RecepcaoEvento(string envEvento)
        {
            XmlDocument lote = Carregar(envEvento);
            List<XmlElement> eventos = lote?.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "evento").ToList() ?? new List<XmlElement>();
            string versao = lote?.DocumentElement.GetAttribute("versao"), idLote = lote?.DocumentElement["idLote", Ns.NamespaceName]?.InnerText;
            if (eventos.Count == 0)
                return Mensagem("retEnvEvento", versao, E("idLote", idLote), E("verAplic", VerAplic), Status(215));
            lock (trava)
            {
                List<XElement> retornos = eventos.Select(RegistrarEvento).ToList();
                XElement primeiro = retornos[0].Element(Ns + "infEvento");
                return Mensagem("retEnvEvento", versao, E("idLote", idLote), E("tpAmb", Valor(primeiro, "tpAmb")), E("verAplic", VerAplic),
                    E("cOrgao", Valor(primeiro, "cOrgao")), StatusEvento(128), retornos);
            }
        }

        // One evento of a batch (under trava): its checks, then its registration.
        private static XElement RegistrarEvento(XmlElement elemento)
        {
            var documento = new XmlDocument { PreserveWhitespace = true };
            documento.AppendChild(documento.ImportNode(elemento, true));
            XElement inf = XElement.Parse(elemento.OuterXml).Element(Ns + "infEvento"), det = inf?.Element(Ns + "detEvento");
            string chave = Valor(inf, "chNFe"), tpEvento = Valor(inf, "tpEvento"), tpAmb = Valor(inf, "tpAmb"), cOrgao = Valor(inf, "cOrgao");
            string autor = Valor(inf, "CNPJ") + Valor(inf, "CPF"), nProt = null, dh = DataHora(DateTime.Now);
            int.TryParse(Valor(inf, "nSeqEvento"), out int nSeq);
            NFes.TryGetValue(chave, out NFeAutorizada nota);
            if (!Eventos.TryGetValue(chave, out List<EventoRegistrado> registrados))
                registrados = new List<EventoRegistrado>();

            int cStat = (string)inf?.Attribute("Id") != "ID" + tpEvento + chave + nSeq.ToString("D2") || tpEvento.Length != 6 ? 215 : ConfereAssinatura(documento);
            if (cStat == 0)
                cStat = ConfereChave(chave);
            if (cStat == 0 && nota == null && cOrgao != "91")
                cStat = 494;
            if (cStat == 0 && nota != null)
                cStat = ConfereAmbiente(tpAmb, nota.TpAmb);
            if (cStat == 0 && registrados.Any(e => e.TpEvento == tpEvento && e.NSeqEvento == nSeq))
                cStat = 573;
            if (cStat == 0 && regras.TryGetValue(tpEvento, out var regra))
                cStat = regra(det, nota, registrados);
            if (cStat == 0)
            {
                cStat = nota == null ? 136 : 135;
                nProt = NovoProtocolo(cOrgao == "91" ? 2 : 1, cOrgao);
            }
            List<string> pendentes = tpEvento != "110140" || nProt == null ? new List<string>() : Eventos.Values.SelectMany(l => l)
                .Where(e => e.TpEvento == "110140" && e.Autor == autor && e.Chave != chave && !NFes.ContainsKey(e.Chave)).Select(e => e.Chave).ToList();
            var retEvento = new XElement(Ns + "retEvento", new XAttribute("versao", elemento.GetAttribute("versao")),
                new XElement(Ns + "infEvento", nProt == null ? null : new XAttribute("Id", "ID" + nProt), E("tpAmb", tpAmb), E("verAplic", VerAplic), E("cOrgao", cOrgao),
                    StatusEvento(cStat), E("chNFe", chave), E("tpEvento", tpEvento), E("xEvento", Valor(det, "descEvento")), E("nSeqEvento", Valor(inf, "nSeqEvento")),
                    E("dhRegEvento", dh), E("nProt", nProt), pendentes.Select(p => E("chNFePend", p))));
            if (nProt != null)
            {
                var evento = new EventoRegistrado
                {
                    Chave = chave, Id = (string)inf.Attribute("Id"), TpEvento = tpEvento, NSeqEvento = nSeq, NProt = nProt, DhRegEvento = dh, Autor = autor,
                    ProcEventoNFe = ProcEventoNFe(elemento.OuterXml, retEvento),
                };
                registrados.Add(evento);
                Eventos[chave] = registrados;
                if (tpEvento == "110111")
                {
                    nota.Situacao = 101;
                    nota.Cancelamento = evento.ProcEventoNFe;
                }
                AoRegistrarEvento(evento, nota);
            }
            return retEvento;
        }
    }
}
