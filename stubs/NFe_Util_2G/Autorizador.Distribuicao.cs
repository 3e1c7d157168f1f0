// Stand-in for the national environment's NFeDistribuicaoDFe service behind NFe_Util_2G: the
// distribution log of documents per interested party (CNPJ or CPF), each entry with the party's next
// NSU (15 digits), and distDFeInt -> retDistDFeInt (layout 1.01) handing the documents out as docZip
// (gzip, base64, with the NSU and schema attributes).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace NFe_Util_2G
{
    internal static partial class Autorizador
    {
        private sealed class DocumentoDistribuido { internal long NSU; internal string Chave, Schema, Xml; }

        private static readonly Dictionary<string, List<DocumentoDistribuido>> distribuicao = new Dictionary<string, List<DocumentoDistribuido>>();

        private static readonly Dictionary<int, string> motivosDistribuicao = new Dictionary<int, string>
        {
            [137] = "Nenhum documento localizado", [138] = "Documento localizado",
            [640] = "Rejeição: CNPJ/CPF do interessado não possui permissão para consultar esta NF-e",
        };

        // The nfeProc of the NF-e just authorised goes to its recipient and to each CNPJ/CPF of autXML.
        static partial void AoAutorizar(NFeAutorizada nota)
        {
            string nfeProc = "<nfeProc versao=\"4.00\" xmlns=\"" + Ns.NamespaceName + "\">" + nota.NFe + nota.ProtNFe + "</nfeProc>";
            Distribuir(nota.Chave, "procNFe_v4.00.xsd", nfeProc, new[] { nota.Destinatario }.Concat(nota.AutXML));
        }

        // The procEventoNFe of an event registered for a known NF-e goes to its emitter and recipient.
        static partial void AoRegistrarEvento(EventoRegistrado evento, NFeAutorizada nota)
        {
            if (nota != null)
                Distribuir(evento.Chave, "procEventoNFe_v1.00.xsd", evento.ProcEventoNFe, new[] { nota.Emitente, nota.Destinatario });
        }

        /// <summary>Logs documento (of the NF-e chave, schema e.g. "procEventoNFe_v1.00.xsd") once for each party given (CNPJ or CPF; "" skipped), with the party's next NSU.</summary>
        internal static void Distribuir(string chave, string schema, string documento, IEnumerable<string> partes)
        {
            lock (trava)
                foreach (string parte in partes.Where(p => !string.IsNullOrEmpty(p)).Distinct())
                {
                    if (!distribuicao.TryGetValue(parte, out List<DocumentoDistribuido> registro))
                        distribuicao[parte] = registro = new List<DocumentoDistribuido>();
                    registro.Add(new DocumentoDistribuido { NSU = registro.Count + 1, Chave = chave, Schema = schema, Xml = documento });
                }
        }

        /// <summary>
        /// NFeDistribuicaoDFe: distDFeInt -> retDistDFeInt. distNSU: up to 50 entries after ultNSU; consNSU:
        /// the entry of that NSU; consChNFe: the party's entries of that key. 138 documents found, 137 none;
        /// 215 no CNPJ/CPF of 14/11 digits or an NSU not of 15 digits; consChNFe also 236, 217 (key unknown)
        /// and 640 (the party has no document of that key). ultNSU: the last NSU handed out, or maxNSU (the
        /// party's last) when none. The log is the same for both environments.
        /// </summary>
        internal static string DistribuicaoDFe(string distDFeInt)
        {
            XElement pedido = Ler(distDFeInt);
            string parte = Valor(pedido, "CNPJ") + Valor(pedido, "CPF"), chave = Valor(pedido, "consChNFe", "chNFe");
            string nsu = Valor(pedido, "distNSU", "ultNSU") + Valor(pedido, "consNSU", "NSU");
            bool porChave = pedido?.Element(Ns + "consChNFe") != null, umNSU = pedido?.Element(Ns + "consNSU") != null;
            lock (trava)
            {
                List<DocumentoDistribuido> registro = distribuicao.TryGetValue(parte, out List<DocumentoDistribuido> r) ? r : new List<DocumentoDistribuido>();
                int cStat = parte.Length != 14 && parte.Length != 11 || !porChave && !Regex.IsMatch(nsu, @"^\d{15}$") ? 215 : porChave ? ConfereChave(chave) : 0;
                if (cStat == 0 && porChave && !NFes.ContainsKey(chave))
                    cStat = 217;
                long.TryParse(nsu, out long n);
                List<DocumentoDistribuido> documentos = cStat != 0 ? new List<DocumentoDistribuido>() : porChave ? registro.Where(d => d.Chave == chave).ToList()
                    : umNSU ? registro.Where(d => d.NSU == n).ToList() : registro.Where(d => d.NSU > n).Take(50).ToList();
                if (cStat == 0)
                    cStat = documentos.Count > 0 ? 138 : porChave ? 640 : 137;
                string maxNSU = registro.Count.ToString("D15");
                return Mensagem("retDistDFeInt", "1.01", E("tpAmb", Valor(pedido, "tpAmb")), E("verAplic", VerAplic),
                    Status(cStat, motivosDistribuicao.TryGetValue(cStat, out string xMotivo) ? xMotivo : null), E("dhResp", DataHora(DateTime.Now)),
                    E("ultNSU", documentos.Count > 0 ? documentos.Last().NSU.ToString("D15") : maxNSU), E("maxNSU", maxNSU),
                    documentos.Count == 0 ? null : new XElement(Ns + "loteDistDFeInt", documentos.Select(DocZip)));
            }
        }

        private static XElement DocZip(DocumentoDistribuido documento)
        {
            var memoria = new MemoryStream();
            byte[] conteudo = Encoding.UTF8.GetBytes(documento.Xml);
            using (var gzip = new GZipStream(memoria, CompressionMode.Compress))
                gzip.Write(conteudo, 0, conteudo.Length);
            return new XElement(Ns + "docZip", new XAttribute("NSU", documento.NSU.ToString("D15")), new XAttribute("schema", documento.Schema),
                Convert.ToBase64String(memoria.ToArray()));
        }
    }
}
